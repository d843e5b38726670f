using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class LaneWalkerDataV2 : TrackObjectData {
    public float speedFactor = -0.8f;
    public float startDistance = 50;
    public float overrun = 0.0f;

    public bool hideWhenFinished = true;
    public bool hideBeforeStart = true;

    [HideInInspector]
    public AnimationCurve splineOffsetCurveX = new AnimationCurve();
    [HideInInspector]
    public AnimationCurve splineOffsetCurveY = new AnimationCurve();
	public static Vector3 kDefaultActivatorSize = TriggerObjectData.kDefaultTriggerSize;

	public const int kLaneWalkerAssetMultiplier = 3;

	public float speedDirection { get { return ((speedFactor < 0) ? -1 : 1); } }
    public float startOffset { get { return startDistance*speedDirection*-1; } }
    public float maxDistance
    {
        get
        {
            //when speed factor is negative, val has to be supplied from Miderel caller...
            //this subtracts for start but adds for max
            if ( speedFactor < 0 )
                return -CalculateActivatorOffsetFromStart()  + startDistance + overrun;
            else
                return (startDistance+overrun);
        }
    }
    public float CalculateScaleZRelativeToMiderel() { return (1.0f / (1.0f - speedFactor)); }

    public override float poolingRangeMin { get { if (speedFactor < 0) return CalculateActivatorOffsetFromStart() - overrun; else { if (speedFactor < 1) return CalculateActivatorOffsetFromStart(); else return startDistance * -1; } } set { } }
    public override float poolingRangeMax{ get { if (speedFactor < 0) return startDistance; else return overrun; } set { } }
    public override bool visibleDuringBoost { get { return true; } }
    public override bool destroyOnBoostEnd { get { return false; } }

    public void GetLaneWalkerTotalSplineOffset(float distanceTravelled, out Vector3 posOffset, out Quaternion rotOffset)
    {
        //how far we are along the animation curve
        float travelFactor = distanceTravelled - startDistance;

        if ( usePipeBend )
        {
            //we offset horizontally using pipe code
            GetPipeOffset( splineOffsetPos.x + splineOffsetCurveX.Evaluate( travelFactor ), out posOffset, out rotOffset );
            //we then also offset vertically

            posOffset = posOffset + (rotOffset * new Vector3( 0, splineOffsetPos.y + splineOffsetCurveY.Evaluate( travelFactor), 0 ));
            rotOffset = rotOffset * Quaternion.Euler( splineOffsetRot );
        }
        else
        {
            //extra node has a issue when positive heel moves are used with anim curve we hard cap it to the max dist
            //runners are excluded because they never have a max dist
            Vector2 posF;
            Quaternion rotF;
            TrackSplineWalker.GetCurvePosRot( splineOffsetCurveX, splineOffsetCurveY, travelFactor, maxDistance, (speedFactor > 0), out posF, out rotF );

            posOffset = (Vector3)(splineOffsetPos + posF);
            rotOffset = Quaternion.Euler( splineOffsetRot ) * rotF;
        }
    }

    public override void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
    {
        //anim curve is 0-based really so just use that here
        GetLaneWalkerTotalSplineOffset(0, out posOffset, out rotOffset);
    }

    public float CalculateActivatorOffsetFromStart()
    {
        return CalculateActivatorOffsetFromStart( speedFactor, startDistance );
    }

    public static float CalculateActivatorOffsetFromStart( float pSpeedFactor, float pStartDistance )
    {
        float f = (pSpeedFactor < 0 ? -pStartDistance : pStartDistance);
        return 1.0f / (1 / ((pSpeedFactor - 1) * f) + 1 / f);
    }

    public static float CalculateIntersectionOffsetFromStart( float pActivatorDistFromStart, float pSpeedFactor )
    {
        //t = distance to reach constant speed
        //t(1-s) = dist -- then to get activate we use negative t (opposite direction to walk)
        //-t(1-s) = act
        //act = -dist / (1-s)
        //t (start):
        //dist * s - dist = dist + -t(1-s)
        //t = dist / (s-1) + dist
        return (pActivatorDistFromStart / (pSpeedFactor - 1) + pActivatorDistFromStart);
    }

	public void DrawGizmoSplineOffsetCurve(ICurvyBaked spline, Matrix4x4 transform)
	{
		int segmentCount = (int)(maxDistance / 0.3f);
		for (int i = 1; i <= segmentCount; i++)
		{
			float fromDist = maxDistance * ((float)(i - 1) / segmentCount);
			float toDist = maxDistance * ((float)i / segmentCount);

			float speedModifier = (speedFactor > 0 ? 1 : -1);
			float fromDistActual = layerSplineDist + (speedModifier * fromDist) + startOffset;
			float toDistActual = layerSplineDist + (speedModifier * toDist) + startOffset;

			float fromTf = spline.DistanceToTF(fromDistActual);
			float toTf = spline.DistanceToTF(toDistActual);

			Vector3 splineFromOffset, splineToOffset;
			Quaternion splineFromRot, splineToRot;

			GetLaneWalkerTotalSplineOffset(fromDist, out splineFromOffset, out splineFromRot);
			GetLaneWalkerTotalSplineOffset(toDist, out splineToOffset, out splineToRot);

			Quaternion fromOrient = spline.GetOrientationFast(fromTf);
			Quaternion toOrient = spline.GetOrientationFast(toTf);
			Vector3 fromPos = spline.InterpolateFast(fromTf) + (fromOrient * splineFromOffset);
			Vector3 toPos = spline.InterpolateFast(toTf) + (toOrient * splineToOffset);

			Gizmos.DrawLine(transform.MultiplyPoint(fromPos), transform.MultiplyPoint(toPos));
		}
	}

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();

        splineOffsetCurveX = splineOffsetCurveX.MirrorY();
    }

    public override void AddAssetPoolRequirements( ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance )
    {
		if ( !string.IsNullOrEmpty(modelPrefabPath) )
		{
			if (pAssetCounts.ContainsKey( modelPrefabPath ))
			{
				pAssetCounts[modelPrefabPath] += kLaneWalkerAssetMultiplier;
			}
			else
			{
				pAssetCounts.Add( modelPrefabPath, kLaneWalkerAssetMultiplier );
			}
		}

		if ( !string.IsNullOrEmpty( collisionPrefabPath ) )
		{
			if ( pAssetCounts.ContainsKey( collisionPrefabPath ) )
			{
				pAssetCounts[collisionPrefabPath] += kLaneWalkerAssetMultiplier;
			}
			else
			{
				pAssetCounts.Add( collisionPrefabPath, kLaneWalkerAssetMultiplier );
			}
		}
	}
}
