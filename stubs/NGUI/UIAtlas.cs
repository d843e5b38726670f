// Stand-in for NGUI's UIAtlas (outside code, not served): a sprite atlas, not drawn.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
