// Stand-in for NGUI's SpringPanel (outside code, not served): a spring that would move a scroll view; nothing moves.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();
}
