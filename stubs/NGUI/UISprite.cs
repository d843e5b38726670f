// Stand-in for NGUI's UISprite (outside code, not served): a plain widget that holds its atlas and sprite name.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas m_Atlas;
    [SerializeField] private string m_SpriteName;

    public UIAtlas atlas
    {
        get { return m_Atlas; }
        set { m_Atlas = value; }
    }

    public string spriteName
    {
        get { return m_SpriteName; }
        set { m_SpriteName = value; }
    }
}
