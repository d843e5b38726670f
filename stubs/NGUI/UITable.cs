// Stand-in for NGUI's UITable (outside code, not served): Reposition places the children by the size of their widgets, in rows of columns.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public bool repositionNow;
    public OnReposition onReposition;

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> lChildren = NGUITools.SortedChildren(transform, hideInactive);
        float lX = 0f;
        float lY = 0f;
        float lRowHeight = 0f;
        for (int i = 0; i < lChildren.Count; i++)
        {
            UIWidget lWidget = lChildren[i].GetComponentInChildren<UIWidget>();
            float lWidth = lWidget == null ? 0f : lWidget.width;
            float lHeight = lWidget == null ? 0f : lWidget.height;
            // Each child is sized by the first widget found in it, and x simply runs on; NGUI's
            // table uses each child's full bounds and aligns its columns.
            lChildren[i].localPosition = new Vector3(lX + padding.x + lWidth * 0.5f, -(lY + padding.y + lHeight * 0.5f), lChildren[i].localPosition.z);
            lX += lWidth + padding.x * 2f;
            lRowHeight = Mathf.Max(lRowHeight, lHeight + padding.y * 2f);
            if (columns > 0 && (i + 1) % columns == 0)
            {
                lX = 0f;
                lY += lRowHeight;
                lRowHeight = 0f;
            }
        }
        onReposition?.Invoke();
    }

    private void Update()
    {
        if (repositionNow)
        {
            Reposition();
        }
    }
}
