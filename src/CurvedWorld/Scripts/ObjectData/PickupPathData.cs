using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class PickupPathData : TrackObjectData
{
    public const float MinSpacing = 0.1f;

	[HideInInspector]
	public AnimationCurve splineOffsetCurveX = new AnimationCurve();
	[HideInInspector]
	public AnimationCurve splineOffsetCurveY = new AnimationCurve();

	public float zoneLength = 10;
    public float spacing = 4.0f;
    public bool skyPickup = false;

    public int GetPickupCount( float pZoneLength )
    {
        return 1 + (int)(pZoneLength / spacing);
    }
    
    public override float poolingRangeMin { get { return 0; } set { } }
    public override float poolingRangeMax { get { return zoneLength; } set { } }
    public override bool visibleDuringBoost { get { return skyPickup; } }
	public override bool destroyOnBoostEnd { get { return false; } }
    public override eTrackObjectSkyMode skyMode { get { return (skyPickup) ? eTrackObjectSkyMode.SkyPartial : eTrackObjectSkyMode.Floor; } }

    public override void AddAssetPoolRequirements( ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance )
    {
        if (pAssetCounts.ContainsKey( modelPrefabPath ))
        {
            pAssetCounts[modelPrefabPath] += GetPickupCount( zoneLength );
        }
        else
        {
            pAssetCounts.Add( modelPrefabPath, GetPickupCount( zoneLength ) );
        }
    }

    public virtual void GetPickupSplineOffset(float zoneDistance, out Vector3 posOffset, out Quaternion rotOffset)
    {
        //the curve represent X relative to the start of the zone
        //as well as verticality represented by 0.5f as our "real" height
        Vector2 pos = splineOffsetPos;
        if ( splineOffsetCurveX != null )
        {
            pos.x += splineOffsetCurveX.Evaluate( zoneDistance );
        }
        if ( splineOffsetCurveY != null )
        {
            pos.y += splineOffsetCurveY.Evaluate( zoneDistance );
        }

        if ( skyPickup )
        {
            pos.y += MiderelController.GetInstanceOrPrefab().m_SkyCoins_Height;
        }
        else
        {
            pos.y += PickupManager.GetInstanceOrPrefab().m_PickupYOffset;
        }

        if (usePipeBend)
        {
            //get position and direction purely based on horizontal offset into spline
            GetPipeOffset( pos.x, out posOffset, out rotOffset );

            //add vertical position based on current rotation -- this yields and undulating pickup offset regardless of spline rise / fall
            posOffset = posOffset + (rotOffset * new Vector3( 0, pos.y, 0 ));
            rotOffset = rotOffset * Quaternion.Euler( splineOffsetRot );
        }
        else
        {
            posOffset = pos;
            rotOffset = Quaternion.Euler( splineOffsetRot );
        }
    }

    public override void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
    {
        posOffset = Vector3.zero;
        rotOffset = Quaternion.identity;
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();

        splineOffsetCurveX = splineOffsetCurveX.MirrorY();
    }
}
