// Stand-in for NGUI's UIDrawCall (outside code, not served): only its kinds of clipping; nothing is drawn.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        None = 0,
        SoftClip = 3
    }
}
