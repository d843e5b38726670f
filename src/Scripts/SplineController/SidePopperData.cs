/*
 * Configures a side popper obstacle whose model slides along a set direction as the signed
 * distance to the miderel moves from -startDistance through to overrunDistance, with optional
 * shake. The distance-based GetSidePopperSplineOffset turns that distance into one animation value
 * from the easing curves, or from the linear GetAnimParam when a curve is empty. It then passes a
 * vector offset to the vector overload, which applies pipe bending or the flat spline offset.
 * Unlike the base track object, it is hidden during boost and destroyed at boost end. Its pool
 * needs count each carriage's model and collision prefab once.
 */
using System;
using System.Collections.Generic;
using static CurvySpline;
using UnityEngine;

public class SidePopperData : TrackObjectData
{
    [ModelCollisionPathsAttrib(true, "Prefabs/Obstacles/SidePoppers/", ".model.prefab", ".collision.prefab")]
    public ModelCollisionPaths[] carriages;

    public AnimationCurve animEasingIn;
    public AnimationCurve animEasingOut;
    
    public AnimationCurve shakeIn;
    public AnimationCurve shakeOut;
    
    public Vector3 direction = new Vector3(-1,0,0);
    public float startDistance = 20.0f;
    public float overrunDistance = 10.0f;
    
    [Range(0, 2)]
    public float speedFactor = 1.0f;

    public float shakePositionAmplituteMax = 0.2f;
    public Vector3 shakeRotationAmplituteMax = new Vector3(5,0,5);
    
    /// <summary>
    /// A speedFactor of zero counts as negative here.
    /// </summary>
    public float speedDirection
    {
        get
        {
            return speedFactor > 0 ? 1 : -1;
        }
    }
    
    /// <summary>
    /// Where the slide begins: startDistance units back against direction. For example, direction
    /// (-1,0,0) and startDistance 20 give (20,0,0).
    /// </summary>
    public Vector3 startOffset
    {
        get
        {
            return startDistance * -direction;
        }
    }

    public Vector3 endOffset
    {
        get
        {
            return direction * overrunDistance;
        }
    }

	public override bool visibleDuringBoost
    {
        get
        { 
	        return false; 
        }
    }

	public override bool destroyOnBoostEnd
    {
        get
        { 
	        return true; 
        }
    }
    /// <summary>
    /// Negative distances are the approach: frontTF runs from 0 at -startDistance to 1 at 0, and
    /// the in-curve is scaled by GetAnimInRatio so it covers only the first share of the travel.
    /// Non-negative distances use endTF over overrunDistance, and the out-curve continues from that
    /// share, so the two phases join into one 0-to-1 value.
    /// </summary>
    public virtual void GetSidePopperSplineOffset(float distanceFromMiderel, out Vector3 posOffset, out Quaternion rotOffset)
    {
        float animParam = GetAnimParam(distanceFromMiderel);

        float animClip;
        float shakeClip;
        
        if (distanceFromMiderel < 0) // Front
        {
            float frontTF = 1.0f - (-distanceFromMiderel / startDistance);

            if (animEasingIn != null && animEasingIn.length > 0)
            {
                animClip = GetAnimInRatio() * animEasingIn.Evaluate(frontTF);
            }
            else
            {
                animClip = animParam;
            }

            if (shakeIn != null && shakeIn.length > 0)
            {
                shakeClip = shakeIn.Evaluate(frontTF);
            }
            else
            {
                shakeClip = 0;
            }
        }
        else // End
        {
            float endTF = distanceFromMiderel / overrunDistance;

            if (animEasingOut != null && animEasingOut.length > 0)
            {
                animClip = GetAnimInRatio() + GetAnimOutRatio() * animEasingOut.Evaluate(endTF);
            }
            else
            {
                animClip = animParam;
            }
            
            if (shakeOut != null && shakeOut.length > 0)
            {
                shakeClip = shakeOut.Evaluate(endTF);
            }
            else
            {
                shakeClip = 0;
            }
        }
        
        // Overall aimation offset
        var animZOffset = direction * -startDistance;

        // An animClip of 0 puts the model at startOffset and 1 puts it at endOffset. For example,
        // startDistance 20, overrunDistance 10, direction (-1,0,0) and animClip 0.5 give (20,0,0)
        // + 0.5 * (-30,0,0) = (5,0,0).
        GetSidePopperSplineOffset(animZOffset + (animClip * direction * (startDistance + overrunDistance)), out posOffset, out rotOffset);
		
        // Shake uses UnityEngine.Random rather than a seeded source, so it changes on every call.
        // Its size scales with the shake curve's value.
        if (shakeClip > 0.0f)
        {
            posOffset += UnityEngine.Random.insideUnitSphere * shakeClip * shakePositionAmplituteMax;
            rotOffset = Quaternion.Euler(Vector3.Scale(UnityEngine.Random.insideUnitSphere, shakeRotationAmplituteMax * shakeClip)) * rotOffset;
        }
    }

    /// <summary>
    /// The model faces along direction, or uses identity when direction is zero. With pipe bending,
    /// only x goes through the pipe curve and y is applied along the bent frame's up axis.
    /// Otherwise the offsets are added directly in the spline frame.
    /// </summary>
    public virtual void GetSidePopperSplineOffset(Vector3 offset, out Vector3 posOffset, out Quaternion rotOffset)
    {
        var assetOrt = direction.sqrMagnitude == 0 ? Quaternion.identity : Quaternion.LookRotation(direction);
        
        if (usePipeBend)
        {
            GetPipeOffset(splineOffsetPos.x + offset.x, out posOffset, out rotOffset);
            rotOffset = rotOffset * assetOrt;
            
            posOffset = posOffset + rotOffset * new Vector3(0.0f, splineOffsetPos.y + offset.y, 0.0f);
            rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
        }
        else
        {
            posOffset = (Vector3)splineOffsetPos + offset;
            rotOffset = assetOrt * Quaternion.Euler(splineOffsetRot);
        }
    }

    /// <summary>
    /// Linear fallback: with startDistance 20, overrunDistance 10 and speedFactor 1, distance -20
    /// gives 0, distance 0 gives 2/3, and distance 10 gives 1. It returns 0 when the two distances
    /// sum to zero.
    /// </summary>
    public float GetAnimParam(float pDistViewToMiderel)
    {
        if (startDistance + overrunDistance == 0)
        {
            return 0.0f;
        }
        else
        {
            return 1 - ((-pDistViewToMiderel * speedFactor + overrunDistance) / (startDistance + overrunDistance));
        }
    }

    /// <summary>
    /// Share of the whole travel that belongs to the approach phase. For example, 20 and 10 give
    /// 2/3.
    /// </summary>
    public float GetAnimInRatio()
    {
        return startDistance / (startDistance + overrunDistance);
    }

    public float GetAnimOutRatio()
    {
        return overrunDistance / (startDistance + overrunDistance);
    }


    /// <summary>
    /// Divides by speedFactor, so a startDistance of 20 at speed 2 gives 10.
    /// </summary>
    public float GetActivatorDistance()
    {
        return startDistance / speedFactor;
    }

    public float GetOverrunMiderelDistance()
    {
        return overrunDistance / speedFactor;
    }
	
	/// <summary>
	/// Also flips direction.x so the slide itself mirrors along with the base offsets and paths.
	/// </summary>
	public override void MirrorAboutSpline()
	{
		base.MirrorAboutSpline();
		direction.x *= -1.0f;
	}
	
	
	/// <summary>
	/// Does not call the base, so the single model and collision paths are not counted. Each
	/// carriage adds one entry for each non-empty path.
	/// </summary>
	public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		for (int n = 0; n < carriages.Length; n++)
		{
			if (!string.IsNullOrEmpty(carriages[n].model))
			{
				AddAssetRequirement(ref pAssetCounts, carriages[n].model, 1);
			}
			if (!string.IsNullOrEmpty(carriages[n].collision))
			{
				AddAssetRequirement(ref pAssetCounts, carriages[n].collision, 1);
			}
		}
	}

	/// <summary>
	/// Rejects a direction shorter than 0.01, since the slide and the LookRotation facing both
	/// depend on it.
	/// </summary>
	public override void RunValidation()
	{
		base.RunValidation();
		if (direction.magnitude < 0.01F)
			throw new ValidationException("SidePopperData.Direction is not set! It must be non zero", gameObject, null);
	}
}
