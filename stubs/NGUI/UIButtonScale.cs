// Stand-in for NGUI's UIButtonScale (outside code, not served): the press effect of a button, not drawn.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
}
