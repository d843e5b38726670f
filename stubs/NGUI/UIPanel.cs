// Stand-in for NGUI's UIPanel (outside code, not served): holds its alpha, depth and clipping; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] private float m_Alpha = 1f;
    [SerializeField] private int m_Depth;
    [SerializeField] private UIDrawCall.Clipping m_Clipping;
    [SerializeField] private Vector2 m_ClipSoftness = new Vector2(4f, 4f);
    [SerializeField] private Vector2 m_ClipOffset;
    // The clipped area: centre in x, y and size in z, w.
    [SerializeField] private Vector4 m_ClipRegion = new Vector4(0f, 0f, 0f, 0f);

    public override float alpha
    {
        get { return m_Alpha; }
        set { m_Alpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return m_Depth; }
        set { m_Depth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return m_Clipping; }
        set { m_Clipping = value; }
    }

    public Vector2 clipSoftness
    {
        get { return m_ClipSoftness; }
        set { m_ClipSoftness = value; }
    }

    public Vector2 clipOffset
    {
        get { return m_ClipOffset; }
        set { m_ClipOffset = value; }
    }

    // Bottom left, top left, top right, bottom right of the clipped area.
    public Vector3[] localCorners
    {
        get
        {
            float lX = m_ClipOffset.x + m_ClipRegion.x;
            float lY = m_ClipOffset.y + m_ClipRegion.y;
            float lHalfWidth = m_ClipRegion.z * 0.5f;
            float lHalfHeight = m_ClipRegion.w * 0.5f;
            return new[]
            {
                new Vector3(lX - lHalfWidth, lY - lHalfHeight, 0f), new Vector3(lX - lHalfWidth, lY + lHalfHeight, 0f),
                new Vector3(lX + lHalfWidth, lY + lHalfHeight, 0f), new Vector3(lX + lHalfWidth, lY - lHalfHeight, 0f)
            };
        }
    }

    // Nothing is drawn: there is nothing to rebuild.
    public void Refresh()
    {
    }

    public void SetDirty()
    {
    }

    public void RebuildAllDrawCalls()
    {
    }

    public void Update()
    {
    }
}
