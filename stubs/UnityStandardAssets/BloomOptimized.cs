// Stand-in for UnityStandardAssets.ImageEffects.BloomOptimized (Unity Standard Assets): a camera effect that holds its settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
        public float threshold;
        public float intensity;
    }
}
