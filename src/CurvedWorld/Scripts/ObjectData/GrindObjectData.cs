/*
 * Obsolete track object data that always reports destroyOnBoostEnd as true and adds an
 * isTrickStartRail flag.
 */
using System;

[Serializable]
[Obsolete]
public class GrindObjectData : TrackObjectData
{
    public override bool destroyOnBoostEnd { get { return true; } }
    public bool isTrickStartRail;

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
    }
}
