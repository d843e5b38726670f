// Stand-in for NGUI's UITexture (outside code, not served): a plain widget that holds its texture.
using UnityEngine;

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}
