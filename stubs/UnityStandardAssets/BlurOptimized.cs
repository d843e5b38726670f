// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized (Unity Standard Assets): a camera effect that is only switched on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
    }
}
