/*
 * Describes a jump along which pickups are laid out, and turns the jump arc simulated by
 * MiderelController into pickup positions and rotations. CalcLocalJumpPositions samples the arc
 * and shifts it so that the origin fraction lies before the object's point. It then walks the
 * arc's segments, placing an odd number of evenly spaced items between startTf and a capped endTf.
 * CalcSplineJumpPositions calls it and wraps each point onto a baked spline.
 * AddAssetPoolRequirements sizes the pool with the same CalcItemCount rule. The jump type selects
 * the pooling range, sky mode, boost visibility and which prefab paths are required.
 */
using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

[Serializable]
public class JumpPathData : TrackObjectData
{
	/// <summary>
	/// Values index kMaxJumpLengths, so the member order must match that array's entries.
	/// </summary>
	public enum eJumpType { Standard = 0, BoostJump = 1, SkyJump = 2 };

	/// <summary>
	/// Per-type jump length indexed by (int)_jumpType: Standard 50, BoostJump 250, SkyJump 100,
	/// matching the three kMax...JumpLength constants below; only the non-sky pooling ranges read
	/// it.
	/// </summary>
	public static float[] kMaxJumpLengths = { 50, 250f, 100f };
	/// <summary>
	/// Hard cap on endTf during placement, so with endTf at 1 the last 5% of the travelled distance
	/// stays empty.
	/// </summary>
	public const float kMaxEndTf = 0.95f;
	/// <summary>
	/// Largest turn between consecutive pickup rotations that is kept when orientatePickups is on;
	/// larger turns reuse the previous rotation.
	/// </summary>
	public const float kMaxAngleDegrees = 80f;
	public const int kPlaceholderEndReserve = 2;
	public const int kPlaceholderEndPos = 0;
	/// <summary>
	/// Subtracted from the start distance of boost jumps in CalcLocalJumpPositions, shifting the
	/// whole item run backwards.
	/// </summary>
	public const float kBoostJumpColliderLength = 0;
	public const float kMaxBoostJumpLength = 250;
	public const float kMaxStandardJumpLength = 50;
	public const float kMaxSkyJumpLength = 100;

	/// <summary>
	/// Added to each item's local x and sampled by segment index over a 0 to 1 range across the
	/// arc; null skips the lateral offset.
	/// </summary>
	public AnimationCurve offsetCurveX;

	/// <summary>
	/// When true, each item faces along the arc (including offsetCurveX) instead of taking the
	/// identity rotation.
	/// </summary>
	public bool orientatePickups = false;

	[SerializeField]
	eJumpType _jumpType;
	public eJumpType jumpType { get { return _jumpType; } }

	[Range(0, 1)]
	public float origin = 0.5f;
	/// <summary>
	/// Target distance between items; CalcItemCount divides the jump length by it.
	/// </summary>
	public float itemSpacing = 2;
	[Range(0, 1)]
	public float endTf = 1;

	[Range(0, 1)]
	public float startTf;

	[ResManAsset("Prefabs/Pickups/", ".prefab")]
	public List<string> placeholderPickups = new List<string>();

	[ResManAsset("Prefabs/Pickups/", ".prefab")]
	public string fallbackPlaceholderPickup;

	public override void MirrorAboutSpline()
	{
		base.MirrorAboutSpline();

		// Only the lateral offset curve is flipped here; the height and length of the arc are
		// untouched by this override.
		offsetCurveX = offsetCurveX.MirrorY();
	}
    
    /// <summary>
    /// Only sky jumps report SkyComplete; the other two types stay on the floor.
    /// </summary>
    public override eTrackObjectSkyMode skyMode { get { return (jumpType == eJumpType.SkyJump) ? eTrackObjectSkyMode.SkyComplete : eTrackObjectSkyMode.Floor; } }

    /// <summary>
    /// Sky jumps size the range from rocket boost speed times sky coin jump duration, the others
    /// from kMaxJumpLengths; a standard jump with origin 0.5 gives -25 here and 25 from
    /// poolingRangeMax, and the setter discards assigned values.
    /// </summary>
    public override float poolingRangeMin { get { if (jumpType == eJumpType.SkyJump) return -origin * MiderelController.GetInstanceOrPrefab().m_RocketBoostSpeed * MiderelController.GetInstanceOrPrefab().m_SkyCoinsJumpDuration; else return -origin * kMaxJumpLengths[(int)_jumpType]; } set { } }
    public override float poolingRangeMax { get { if (jumpType == eJumpType.SkyJump) return (1 - origin) * MiderelController.GetInstanceOrPrefab().m_RocketBoostSpeed * MiderelController.GetInstanceOrPrefab().m_SkyCoinsJumpDuration; else return (1 - origin) * kMaxJumpLengths[(int)_jumpType]; } set { } }
    /// <summary>
    /// Only sky jumps stay visible during boost, and no jump type is destroyed when boost ends.
    /// </summary>
    public override bool visibleDuringBoost { get { return jumpType == eJumpType.SkyJump; } }
    public override bool destroyOnBoostEnd { get { return false; } }

    /// <summary>
    /// Turns a jump length into an item count that is always odd, so there is a middle item: 48
    /// with spacing 2 rounds to 24 and becomes 25, 50 gives 25 as is, and 0 becomes 1.
    /// </summary>
    public int CalcItemCount(float pJumpLength)
    {
        int itemCount = Mathf.RoundToInt(pJumpLength/itemSpacing);
        if ((itemCount & 0x1) != 1) // bit-wise and with 0000 0001 (1) checks if item count is odd; if result ( >0 ) is odd; if 0, count is even, and we'll make it odd otherwise our placeholder pickups won't line up properly
        {
            ++itemCount;
        }

        return itemCount;
    }

    public override void AddAssetPoolRequirements( ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance )
    {
        // Pool sizing samples the arc at m_MaxVelocity, while placement samples at the caller's
        // velocity; both derive their count through CalcItemCount.
        MiderelController miderelRef = MiderelController.GetInstanceOrPrefab();
        float jumpDist;
        float duration;
        List<Vector3> localPositions = miderelRef.CalculateApproxLocalJumpPositions( miderelRef.m_JumpCurveSampleTimestep, miderelRef.m_MaxVelocity, this.jumpType, true, out duration );
        jumpDist = localPositions[localPositions.Count - 1].z; // actual jump length using end of jump positions
        int itemCount = CalcItemCount(jumpDist);

        // Boost jumps fill the pool from every coin jump upgrade's pickup paths instead of
        // modelPrefabPath, which matches RunValidation requiring modelPrefabPath only for the
        // other two types.
        if (this.jumpType == eJumpType.BoostJump)
        {
            PickupManager pickupMngr = PickupManager.GetInstanceOrPrefab();
            // Deduplicates paths shared by several upgrades so each one gets itemCount once, not
            // once per upgrade.
            List<string> uniquePaths = new List<string>();
            // check all possible coin types, we'll need to pool them all
            for (int i = 0; i < pickupMngr.m_CoinJumpUpgrades.Length; i++)
            {
                PickupManager.CoinJumpUpgrade upgrade = pickupMngr.m_CoinJumpUpgrades[i];
                for (int j = 0; j < upgrade.m_Pickups.Length; j++)
                {
                    if (!uniquePaths.Contains(upgrade.m_Pickups[j].m_PickupPath))
                        uniquePaths.Add(upgrade.m_Pickups[j].m_PickupPath);                    
                }
            }

            for (int i = 0; i < uniquePaths.Count; i++)
            {
                JumpPathData.AddRequirement(ref pAssetCounts, uniquePaths[i], itemCount);
            }
        }
        else
        {
            // Standard and sky jumps pool itemCount copies of their single model.
            AddRequirement(ref pAssetCounts, modelPrefabPath, itemCount);
        }

        // Placeholders add one each, on top of the arc items.
        if ( placeholderPickups != null )
        {
            for (int i = 0; i < placeholderPickups.Count; i++ )
            {
                AddRequirement( ref pAssetCounts, placeholderPickups[i], 1 );
            }
        }

        if ( !string.IsNullOrEmpty( fallbackPlaceholderPickup ) )
        {
            AddRequirement( ref pAssetCounts, fallbackPlaceholderPickup, 1 );
        }
    }

    /// <summary>
    /// Adds valueDelta to the count for key, creating the entry on first use.
    /// </summary>
    public static void AddRequirement( ref Dictionary<string, int> pAssetCounts, string key, int valueDelta = 1 )
    {
        if ( pAssetCounts.ContainsKey( key ) )
        {
            pAssetCounts[key] += valueDelta;
        }
        else
        {
            pAssetCounts.Add( key, valueDelta );
        }
    }

    /// <summary>
    /// Builds the local arc with CalcLocalJumpPositions, then places each point on a baked spline
    /// at distance pSplineOffsetDist + pSplineScale * (layerSplineDist + local z); for example
    /// offset 0, scale 1, layerSplineDist 100 and z -10 give 90.
    /// </summary>
    public void CalcSplineJumpPositions( ref List<Vector3> pOutPositions, ref List<Quaternion> pOutRotations, float pForwardsVelocity, ICurvyBaked pSpline, float pSplineOffsetDist, float pSplineMaxDist, float pSplineScale )
    {
        CalcLocalJumpPositions( ref pOutPositions, ref pOutRotations, pForwardsVelocity );

        for ( int i = 0; i < pOutPositions.Count; ++i )
        {
            float dist = pSplineOffsetDist + pSplineScale * (layerSplineDist + pOutPositions[i].z);
            // Points whose distance falls outside [0, pSplineMaxDist) keep their local values
            // instead of being removed, so both lists keep their length.
            if ( dist >= 0 && dist < pSplineMaxDist )
            {
                float tf = pSpline.DistanceToTF( dist );
                Quaternion splineRot = pSpline.GetOrientationFast( tf );
                Vector3 splinePos = pSpline.InterpolateFast( tf );

                // Local x and y are added to splineOffsetPos and rotated into the spline frame;
                // local z was already used for the distance lookup, so it is zeroed here.
                pOutPositions[i] = splinePos + (splineRot * new Vector3( splineOffsetPos.x + pOutPositions[i].x, splineOffsetPos.y + pOutPositions[i].y, 0 ));
                // Rotations combine in this order: spline frame, then the object's offset
                // rotation, then the item's own arc rotation.
                pOutRotations[i] = splineRot * Quaternion.Euler( splineOffsetRot ) * pOutRotations[i];
            }
        }
    }

    /// <summary>
    /// Clears both lists and fills them in lockstep, one position and one rotation per placed item,
    /// from the arc sampled at pForwardsVelocity; both lists stay empty when fewer than two items
    /// fit.
    /// </summary>
    public void CalcLocalJumpPositions( ref List<Vector3> pOutPositions, ref List<Quaternion> pOutOrientations, float pForwardsVelocity )
    {
        pOutPositions.Clear();
        pOutOrientations.Clear();

        MiderelController miderelRef = MiderelController.GetInstanceOrPrefab();
        float heightOffs;
        // Sky jumps lift items by the sky coin height, the other types by the regular pickup Y
        // offset.
        if (jumpType == eJumpType.SkyJump)
            heightOffs = miderelRef.m_SkyCoins_Height;
        else
            heightOffs = PickupManager.GetInstanceOrPrefab().m_PickupYOffset;
        float jumpDist;
        float duration;
        List<Vector3> localPositions = MiderelController.GetInstanceOrPrefab().CalculateApproxLocalJumpPositions( miderelRef.m_JumpCurveSampleTimestep, pForwardsVelocity, jumpType, true, out duration );
        jumpDist = localPositions[localPositions.Count - 1].z; // actual jump length
        // Shifts the arc back so its origin fraction lies before the object: jumpDist 40 with
        // origin 0.5 starts at -20.
        float startDist = -jumpDist*origin;
        if (jumpType == eJumpType.BoostJump)
            startDist -= kBoostJumpColliderLength;
        float jumpDistTravelled = 0;

        //springboard dist travelled in relative units starting from 0.5 -- this allows us to determine which spline segment we're on
        List<float> distSegments = new List<float>(localPositions.Count - 1);
        for( int p = 0; p < localPositions.Count; p++ ) 
        {
            localPositions[p] = new Vector3( 0, localPositions[p].y + heightOffs, localPositions[p].z + startDist ); //if we don't do this, the extra Z ending points returned from CalculateApproxLocalJumpPositions will screw up the local offset calcs below
            if( p < localPositions.Count - 1 )
            {
                // Segment lengths use z only, so item spacing is measured along the track rather
                // than along the curved arc.
                distSegments.Add(localPositions[p + 1].z - localPositions[p].z);
                jumpDistTravelled += distSegments[p];
            }
        }

        int itemCount = CalcItemCount( jumpDist );
        // CalcItemCount is odd and at least 1, so this only rejects a single item, which would
        // make the spacing below divide by zero.
        if ( itemCount < 2 )
        {
            return;
        }

        pOutPositions.Capacity = Mathf.Max( itemCount, pOutPositions.Capacity );
        pOutOrientations.Capacity = Mathf.Max( itemCount, pOutOrientations.Capacity );

        //calculate spacing based on how far jump will travel
        float finalSpacing = jumpDistTravelled / (itemCount-1);// -1 since we place one at position all of the time
        // segmentDist is the next item's distance from the arc start and segmentStart is where the
        // current segment begins; their difference locates the item inside the segment, e.g. 40
        // travelled with 21 items gives a spacing of 2.
        float segmentDist = 0;
        float segmentStart = 0;

        // With the default endTf of 1 this becomes 0.95.
        float localEndTf = (endTf > kMaxEndTf ? kMaxEndTf : endTf);

        for( int seg = 0; seg < distSegments.Count; ++seg )
        {
            // Places every item that falls inside this segment; the epsilon keeps an item landing
            // on the segment end in this segment, with sf about 1.
            while( segmentDist - segmentStart < distSegments[seg] + 0.001f )//epsilon for floating point errors
            {
                // Fraction along this segment, used to interpolate between its two sample points.
                float sf = (segmentDist - segmentStart) / distSegments[seg];

                // we check cap during loop to ensure it's always snapped to exactly max tf and not placing one beyond it
                if ( segmentDist >= jumpDistTravelled * startTf && segmentDist <= jumpDistTravelled * localEndTf + 0.001f )
                {
                    Vector3 segmentDir = (localPositions[seg + 1] - localPositions[seg]);
                    Vector3 segmentOffset = localPositions[seg] + segmentDir * sf;

                    if ( offsetCurveX != null )
                    {
                        // The curve is keyed by segment index over the segment count minus one, so
                        // it is constant within a segment; with 11 segments, segment 5 reads the
                        // curve at 0.5.
                        segmentOffset.x += offsetCurveX.Evaluate( ((float)seg) / (distSegments.Count - 1) );
                    }

                    if( orientatePickups )
                    {
                        Vector3 testDir = localPositions[seg] + segmentDir * (sf + 0.1f); // test the curve orientation slightly up the segment
                        if ( offsetCurveX != null )
                        {
                            testDir.x += offsetCurveX.Evaluate( ((float)seg + 0.1f) / (distSegments.Count - 1) );
                        }

                        // Direction from the item to a point 0.1 further along the segment,
                        // including the curve offset at that point.
                        testDir = testDir - segmentOffset;

                        // A near-zero direction cannot feed LookRotation, so identity is used
                        // instead.
                        if (testDir.sqrMagnitude < 0.001f)
                            pOutOrientations.Add(Quaternion.identity);
                        else
                        {
                            Quaternion newQ = Quaternion.LookRotation(testDir);

                            // Position and rotation counts always match, so a placed position
                            // means a previous rotation exists.
                            if (pOutPositions.Count > 0)
                            {
                                //Prevent flipping frame by frame from close rotations
                                Quaternion diffQ = Quaternion.Inverse(pOutOrientations[pOutOrientations.Count - 1]) * newQ;
                                // diffQ.w is the cosine of half the turn from the previous
                                // rotation; the limit 1 - 80/360 is about 0.778, so a turn of
                                // roughly 78 degrees or more keeps the previous rotation.
                                float angleLimit = 1f - kMaxAngleDegrees / 360f;
                                if (diffQ.w > -angleLimit && diffQ.w < angleLimit)
                                    newQ = pOutOrientations[pOutOrientations.Count - 1];
                            }

                            pOutOrientations.Add(newQ);
                        }
                    }
                    else
                    {
                        pOutOrientations.Add(Quaternion.identity);
                    }

                    pOutPositions.Add(segmentOffset);
                }

                // Advances to the next item whether or not this one lay inside the startTf to
                // endTf window, so clipped items leave gaps instead of shifting the rest.
                segmentDist += finalSpacing;
            }

            segmentStart += distSegments[seg];
        }
    }

    public override void RunValidation()
    {
        // Check for the validity of all fields on this component
        base.RunValidation();

        // Check for null model path for standard jump
        if ( jumpType == eJumpType.Standard || jumpType == eJumpType.SkyJump )
        {
            // Boost jumps are exempt because their pool uses coin upgrade pickup paths, not
            // modelPrefabPath.
            if ( string.IsNullOrEmpty( modelPrefabPath ) )
            {
                throw new ValidationException( "Jump Path model prefab path has not been set!", gameObject );
            }
        }
    }
}
