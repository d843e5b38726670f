// Stand-in for NGUI's UILabel (outside code, not served): a plain widget that holds its text, font and font size;
// its width follows the font size, as a label sized to its text does.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] private string m_Text;
    [SerializeField] private UIFont m_Font;
    [SerializeField] private int m_FontSize = 16;
    [SerializeField] private Color m_GradientBottom = Color.white;

    public string text
    {
        get { return m_Text; }
        set { m_Text = value; }
    }

    public UIFont bitmapFont
    {
        get { return m_Font; }
        set { m_Font = value; }
    }

    public int fontSize
    {
        get { return m_FontSize; }
        set
        {
            if (m_FontSize > 0 && value >= 0)
            {
                width = width * value / m_FontSize;
            }
            m_FontSize = value;
        }
    }

    public Color gradientBottom
    {
        get { return m_GradientBottom; }
        set { m_GradientBottom = value; }
    }
}
