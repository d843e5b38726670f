// Stand-in for NGUI's UITexture (outside code, not served): a plain widget that holds its texture and UV rectangle.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture m_Texture;
    [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

    public Texture mainTexture
    {
        get { return m_Texture; }
        set { m_Texture = value; }
    }

    public Rect uvRect
    {
        get { return m_UVRect; }
        set { m_UVRect = value; }
    }
}
