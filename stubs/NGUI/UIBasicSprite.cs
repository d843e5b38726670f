// Stand-in for NGUI's UIBasicSprite (outside code, not served): a widget that holds its flip and fill amount.
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both
    }

    [SerializeField] private Flip m_Flip;
    [SerializeField] private float m_FillAmount = 1f;

    public Flip flip
    {
        get { return m_Flip; }
        set { m_Flip = value; }
    }

    public float fillAmount
    {
        get { return m_FillAmount; }
        set { m_FillAmount = Mathf.Clamp01(value); }
    }
}
