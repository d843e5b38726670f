// Stand-in for NGUI's TweenPosition (outside code, not served): tweens the local position.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public void SetStartToCurrentValue()
    {
        from = transform.localPosition;
    }

    protected override void Apply(float pFactor)
    {
        transform.localPosition = Vector3.Lerp(from, to, pFactor);
    }
}
