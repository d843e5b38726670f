// Stand-in for NGUI's UIWidget (outside code, not served): a plain widget that holds its colour, alpha, depth and size.
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private int m_Depth;
    [SerializeField] private int m_Width = 100;
    [SerializeField] private int m_Height = 100;

    public Color color
    {
        get { return m_Color; }
        set { m_Color = value; }
    }

    public override float alpha
    {
        get { return m_Color.a; }
        set { m_Color.a = value; }
    }

    public int depth
    {
        get { return m_Depth; }
        set { m_Depth = value; }
    }

    public int width
    {
        get { return m_Width; }
        set { m_Width = value; }
    }

    public int height
    {
        get { return m_Height; }
        set { m_Height = value; }
    }

    // The widget's rectangle, centred on its transform, in the space of relativeParent.
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3 lCorner = new Vector3(m_Width * 0.5f, m_Height * 0.5f, 0f);
        Bounds lBounds = new Bounds(relativeParent.InverseTransformPoint(transform.TransformPoint(-lCorner)), Vector3.zero);
        lBounds.Encapsulate(relativeParent.InverseTransformPoint(transform.TransformPoint(lCorner)));
        return lBounds;
    }

    public void ParentHasChanged()
    {
    }
}
