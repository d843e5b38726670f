// Stand-in for NGUI's TweenColor (outside code, not served): tweens the colour of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void Apply(float pFactor)
    {
        UIWidget lWidget = GetComponent<UIWidget>();
        if (lWidget != null)
        {
            lWidget.color = Color.Lerp(from, to, pFactor);
        }
    }
}
