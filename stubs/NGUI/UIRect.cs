// Stand-in for NGUI's UIRect (outside code, not served): the base of widgets and panels, with alpha and anchors that it holds.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        internal void Set(Transform pTarget, float pRelative, int pAbsolute)
        {
            target = pTarget;
            relative = pRelative;
            absolute = pAbsolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public abstract float alpha { get; set; }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go, 0, 0, 0, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform lTarget = go == null ? null : go.transform;
        leftAnchor.Set(lTarget, 0f, left);
        bottomAnchor.Set(lTarget, 0f, bottom);
        rightAnchor.Set(lTarget, 1f, right);
        topAnchor.Set(lTarget, 1f, top);
    }

    // Nothing is laid out against the anchors: nothing is drawn.
    public void UpdateAnchors()
    {
    }
}
