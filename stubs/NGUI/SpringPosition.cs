// Stand-in for NGUI's SpringPosition (outside code, not served): a spring that would move its object; nothing moves.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
}
