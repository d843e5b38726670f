// Stand-in for NGUI's TweenRotation (outside code, not served): tweens the local rotation, in Euler angles.
using UnityEngine;

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float pFactor)
    {
        transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, pFactor));
    }
}
