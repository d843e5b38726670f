// Stand-in for NGUI's TweenAlpha (outside code, not served): tweens the alpha of the widget or panel on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Apply(float pFactor)
    {
        UIRect lRect = GetComponent<UIRect>();
        if (lRect != null)
        {
            lRect.alpha = Mathf.Lerp(from, to, pFactor);
        }
    }
}
