/*
 * Track object data with an atomicPlacementCheck flag; mirroring just defers to the base.
 */
using System;
using UnityEngine;

[Serializable]
public class DeformableObjData : TrackObjectData
{
	public bool atomicPlacementCheck;
	
	public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
    }
}
