// Stand-in for NGUI's UIGrid (outside code, not served): Reposition places the children in cells, in rows of maxPerLine.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();

    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive = true;
    public bool repositionNow;
    public OnReposition onReposition;

    public Transform GetChild(int index)
    {
        List<Transform> lChildren = NGUITools.SortedChildren(transform, hideInactive);
        return index < lChildren.Count ? lChildren[index] : null;
    }

    public void Reposition()
    {
        repositionNow = false;
        List<Transform> lChildren = NGUITools.SortedChildren(transform, hideInactive);
        for (int i = 0; i < lChildren.Count; i++)
        {
            // Rows fill left to right, then downward, from the origin; NGUI's grid also follows
            // its arrangement and pivot settings.
            int lColumn = maxPerLine > 0 ? i % maxPerLine : i;
            int lRow = maxPerLine > 0 ? i / maxPerLine : 0;
            lChildren[i].localPosition = new Vector3(cellWidth * lColumn, -cellHeight * lRow, lChildren[i].localPosition.z);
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
