// Stand-in for NGUI's NGUIMath (outside code, not served): with one UI space and no cameras, overlaying is taking the position.
using UnityEngine;

public static class NGUIMath
{
    public static void OverlayPosition(Transform trans, Transform target)
    {
        trans.position = target.position;
    }
}
