// Stand-in for NGUI's TweenScale (outside code, not served): tweens the local scale.
using UnityEngine;

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Apply(float pFactor)
    {
        transform.localScale = Vector3.Lerp(from, to, pFactor);
    }
}
