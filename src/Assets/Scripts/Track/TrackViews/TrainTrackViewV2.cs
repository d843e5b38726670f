/*
 * Builds a train out of pooled carriage models, collision prefabs and optional pickups, and lays
 * the carriages one after another along the track splines behind a moving head position.
 * TakeModels fills fixed-size arrays indexed by carriage, with pickups held in parallel lists, and
 * ReturnModels empties them in the same order. UpdateModelPosition walks the splines from the
 * head, placing each carriage's front and rear trucks and then the body between them.
 * UpdateAssetsInRangeV2 resets a per-frame activation counter, so that SetModelsActive can turn
 * carriages on gradually before the base range update runs.
 */
using System.Collections.Generic;
using UnityEngine;


public class TrainTrackViewV2 : LaneWalkerTrackViewBaseV2
{
	/// <summary>
	/// The per-carriage arrays have this fixed size, so carriageCount must not exceed it.
	/// </summary>
	public const int kMaxCarriages = 20;

	AssetToken[] carriageModelTokens = new AssetToken[kMaxCarriages];
	AssetToken[] carriageCollisionTokens = new AssetToken[kMaxCarriages];

	/// <summary>
	/// pickupModelTokens and pickups are filled together, so the same index refers to the same
	/// pickup in both lists.
	/// </summary>
	List<AssetToken> pickupModelTokens = new List<AssetToken>(200);
	List<PickupBase> pickups = new List<PickupBase>(200);

	[SerializeField]
	private TrainCarriageModel[] carriageModels = new TrainCarriageModel[kMaxCarriages]; //< Just for debugging

	[SerializeField]
	private TrainCarriageCollision[] carriageCollision = new TrainCarriageCollision[kMaxCarriages]; //< Just for debugging

	// Carriages
	private float totalCarriageLength;

	public int carriageCount
	{
		// This reads the data, so it needs data to be set, and it does not reflect how many
		// carriages are actually held.
		get { return trainData.carriageData.Length; }
	}

	private TrainDataV2 trainData
	{
		get { return (TrainDataV2)this.data; }
	}

	[SerializeField]
	int carriagesActivatedThisFrame;
	/// <summary>
	/// The counter is reset at the start of each UpdateAssetsInRangeV2.
	/// </summary>
	const int kMaxCarriagesActivatedPerFrame = 1; //Works pretty well, elegantly spreads out the activations over a slightly larger time

	protected override void SetModelsActive(bool active)
	{
		// Without models the token arrays are empty and could not be read.
		if (this.HasModels == false)
			return;

		for (int i = 0; i < carriageCount; ++i)
		{
			// Only carriages whose state differs are touched. Deactivation is never limited. On
			// activation the carriage is switched on before the check: with the counter at 0, the
			// first mismatched carriage turns on and the counter becomes 1, then the next one
			// turns on and the loop breaks. Later carriages wait for a following call.
			if(carriageModelTokens[i].assetGameObject.activeSelf != active)
			{
				carriageModelTokens[i].assetGameObject.SetActive (active);
				carriageCollisionTokens[i].assetGameObject.SetActive (active);

				if (active)
				{
					if(carriagesActivatedThisFrame >= kMaxCarriagesActivatedPerFrame)
						break;
					++carriagesActivatedThisFrame;
				}
			}
		}
	}
    #region ILaneWalkerView
	protected override void UpdateModelPosition(UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1.0f)
	{
		Vector3 scale = new Vector3(1f,1f,pScaleZ);

		float curveDistance = pCurrentCurveDistance;
		TrackRefSpline curve = pCurrentCurve;

		// The total distance walked back from the head so far, used to look up the lane offset at
		// each truck.
		float highestZ = 0f;

		// Trains with a positive speed factor get their parts turned 180 degrees about the
		// vertical axis.
		Quaternion directionFlip = trainData.speedFactor > 0f ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;

		for(int i = 0; i < carriageCount; ++i)
		{
			TrainCarriageModel model = carriageModels[i];
			TrainCarriageCollision collider = carriageCollision[i];

			Vector3 frontOffset, rearOffset;
			Quaternion frontOrientOffset, rearOrientOffset;

			float halfTotalWheelspan;

			// (carriageLength - truckSpacing) / 2 is the overhang from the carriage end to a
			// truck. The first carriage walks one overhang from the head, while later ones walk
			// two, one per side of the gap between carriages, both taken from this carriage.
			// Example: a length of 20 and a spacing of 14 give an overhang of 3, so carriage 0
			// walks 3 and later carriages walk 6.
			if(i > 0)
				halfTotalWheelspan = (collider.carriageLength - model.truckSpacing) * 0.5f;
			else
				halfTotalWheelspan = 0;

			halfTotalWheelspan += (collider.carriageLength - model.truckSpacing) * 0.5f;

			halfTotalWheelspan *= pScaleZ;

			highestZ += halfTotalWheelspan;

            // The walk runs against the train's direction, and curve and curveDistance are carried
            // across iterations, so each carriage continues from the previous carriage's rear
            // truck, possibly on a following curve.
            float curDist = TrackSplineWalker.WalkSpline(curve, curveDistance, -trainData.direction * halfTotalWheelspan, out curve, out curveDistance);

			ICurvyBaked baked = curve.owner.owner.GetCachedSpline(curve);
			float frontTf = baked.DistanceToTF(curveDistance); 


			//The offset to make the attachment point the front of the carriage
			data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled - highestZ, out frontOffset, out frontOrientOffset);

			Quaternion frontOrientation = baked.GetOrientationFast(frontTf);
			Vector3 frontPos = baked.InterpolateFast(frontTf) + (frontOrientation * frontOffset);
			Quaternion globalFrontOrientation = baked.GetOrientationFast (frontTf) * frontOrientOffset * directionFlip;

			// With the example above and a scale of 1, highestZ goes 3, then 17 after the rear
			// truck, then 23 and 37 for carriage 1.
			float rearDistance = pScaleZ * model.truckSpacing;
			highestZ += rearDistance;

			TrackSplineWalker.WalkSpline(curve, curveDistance, -trainData.direction * rearDistance, out curve, out curveDistance);

			ICurvyBaked rearBaked = curve.owner.owner.GetCachedSpline(curve);
			float rearTf = rearBaked.DistanceToTF (curveDistance);

			data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled - highestZ, out rearOffset, out rearOrientOffset);

			Quaternion rearOrientation = rearBaked.GetOrientationFast (rearTf);
			Vector3 rearPos = rearBaked.InterpolateFast(rearTf) + (rearOrientation * rearOffset);
			Quaternion globalRearOrientation = rearBaked.GetOrientationFast (rearTf) * rearOrientOffset * directionFlip;

			// The body sits halfway between the two trucks, and its rotation is halfway between
			// theirs.
			Vector3 renderPos = Vector3.Lerp (frontPos, rearPos, 0.5f);
			Quaternion renderOrient = Quaternion.Slerp (globalFrontOrientation, globalRearOrientation, 0.5f);

			if((pUpdate & UpdateType.Model) == 0)
			{
				model.frontTruck.position = frontPos;
				model.frontTruck.rotation = globalFrontOrientation;
				model.frontTruck.localScale = scale;

				model.backTruck.position = rearPos;
				model.backTruck.rotation = globalRearOrientation;
				model.backTruck.localScale = scale;

				model.carriageMeshes.position = renderPos;
				model.carriageMeshes.rotation = renderOrient;
				model.carriageMeshes.localScale = scale;

				model.OnViewUpdate ();
			}

			// Collision follows the body position, not the individual trucks.
			if((pUpdate & UpdateType.Collision) == UpdateType.Collision)
			{
				collider._transform.position = renderPos;
				collider._transform.rotation = renderOrient;
				collider._transform.localScale = scale;
			}
		}
	}

    #endregion

	#region TrackViewOverrides
	protected override void Awake()
	{
		base.Awake ();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos ();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected ();
	}
	#endregion

	#region ITrackView

	public override bool HasModels
	{
		get
		{
			// Only the first slot is checked. ReturnModels nulls every slot, so this reads false
			// after a return.
			return carriageModels [0] != null;
		}
	}

	public override void TakeModels()
	{
		AssetToken carriageCollisionToken;
		AssetToken carriageModelToken;
		AssetToken pickupModelToken;

		// Pickups are only taken when this call returns false.
		bool disablePickups = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled (ePickups.Rocket);

		var pickupManager = PickupManager.GetInstanceOrPrefab();
		// The height passed to the pickup offset is taken from the manager instance or its prefab.
		float pickupHeight = pickupManager.m_PickupYOffset;

		for(int i = 0; i < carriageCount; ++i)
		{
			TrainDataV2.Carriage carriage = trainData.carriageData [i];
			globalAssetPool.Take (carriage.carriageModel, out carriageModelToken);
			// Both pooled parts start at the view's origin and are moved by UpdateModelPosition.
			carriageModelToken.assetTransform.parent = _transform;
			carriageModelToken.assetTransform.localPosition = Vector3.zero;
			carriageModelToken.assetTransform.localRotation = Quaternion.identity;
			carriageModelToken.assetTransform.localScale = Vector3.one;
			carriageModelTokens [i] = carriageModelToken;
			carriageModels[i] = carriageModelToken.GetCachedComponent<TrainCarriageModel>();


			globalAssetPool.Take (carriage.carriageCollision, out carriageCollisionToken);
			carriageCollisionToken.assetTransform.parent = _transform;
			carriageCollisionToken.assetTransform.localPosition = Vector3.zero;
			carriageCollisionToken.assetTransform.localRotation = Quaternion.identity;
			carriageCollisionToken.assetTransform.localScale = Vector3.one;
			carriageCollisionTokens [i] = carriageCollisionToken;
			carriageCollision [i] = carriageCollisionToken.GetCachedComponent<TrainCarriageCollision> ();

			if(!carriageCollision[i])
				Debug.LogError("Expected train carriage collision to contain a TrainCarriageCollision object", this.data.gameObject);

            if (!carriageCollision[i].preserveColliderNames)
                carriageCollision[i].SetGrindGroup(data.contiguousGroup);

			// Each carriage can carry pickupCount copies of its pickup prefab, spaced using the
			// carriage's pickup length.
			if(disablePickups == false && !string.IsNullOrEmpty(carriage.pickupModel))
			{
				for (int ii = 0; ii < carriage.pickupCount; ++ii)
				{
					globalAssetPool.Take (carriage.pickupModel, out pickupModelToken);
					PickupBase pickupScript = pickupModelToken.GetCachedComponent<PickupBase>();
					// Marked non-static while it rides a carriage, and set back to static in
					// ReturnModels.
					pickupScript.m_Static = false;

					Vector3 pickupOffset = carriage.GetPickupOffset(ii, carriageCollision[i].carriagePickupLength, pickupHeight);
					// The pickup is parented to the carriage body so it moves with it, and its
					// world position is set after the parenting.
					pickupModelToken.assetTransform.parent = carriageModels[i].carriageMeshes;
					pickupModelToken.assetTransform.position = carriageModels[i].GetPickupPosFromOffset(carriageCollision[i], pickupOffset);

					pickupModelToken.assetTransform.localRotation = Quaternion.identity;
					pickupModelToken.assetGameObject.SetActive (true);

					pickups.Add (pickupScript);
					pickupModelTokens.Add (pickupModelToken);
				}

			}

		}

		 // Computed from the collision components just taken. HasAssetsInRange uses it to know the
		 // train's extent.
		 this.totalCarriageLength = TrainDataV2.GetTotalTrainLength (this.carriageCollision);
	}

	public override void ReturnModels()
	{
		// The lists are walked from the end, so RemoveAt never shifts an index that has not been
		// visited yet.
		int i = pickupModelTokens.Count;
		while(--i >= 0)
		{
			pickups[i].m_Static = true; //Put it back

			pickups.RemoveAt(i);
			pickupModelTokens[i].Return ();
			pickupModelTokens.RemoveAt(i);
		}

		// Loops over the data's carriage count, so it expects every carriage to have been taken.
		for(int carriage = 0; carriage < this.trainData.carriageData.Length; ++carriage)
		{
			carriageCollisionTokens [carriage].Return ();
			carriageCollisionTokens [carriage] = null;
			carriageCollision [carriage] = null;

			carriageModelTokens [carriage].Return ();
			carriageModelTokens [carriage] = null;
			carriageModels [carriage] = null;
		}

		// A zero length makes HasAssetsInRange treat the train as a single point until models are
		// taken again.
		this.totalCarriageLength = 0f;
	}

	public override bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		// The train spans from startDistance to startDistance + totalCarriageLength, measured
		// against totalDistance. Example: start 10, length 30, totalDistance 50. A positive speed
		// gives 50 - 40 = 10 to 50 - 10 = 40. A negative speed gives 10 - 50 = -40 to 40 - 50 =
		// -10.
		float distBetweenStartAndEnd = data.startDistance;
		float distBetweenEndAndEnd = data.startDistance + totalCarriageLength;
		float start, end;

		if (data.speedFactor < 0)
		{
			start = -1f * (-distBetweenStartAndEnd + totalDistance);
			end = -1f * (-distBetweenEndAndEnd + totalDistance);
		}
		else
		{
			start = +1f * (-distBetweenEndAndEnd + totalDistance);
			end = +1f * (-distBetweenStartAndEnd + totalDistance);
		}

		return TrackLayer.IsInRange(start, end, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}

	public override void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		base.OnAppliedToTrackV2 (pTrack, pGlobalAssetPool, pLayerCache, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);

		// This indexes carriageModels directly, so every slot up to carriageCount must already be
		// filled when the base application returns.
		for(int i = 0; i < carriageCount; ++i)
		{
			//positions are now locked, force correct positions
			carriageModels [i].OnPlacedInTrack (i);
		}
	}

	public override void OnRemovalFromTrackV2()
	{
		base.OnRemovalFromTrackV2 ();
	}

	public override void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		// The reset comes first, so each range update gets a fresh activation allowance.
		carriagesActivatedThisFrame = 0;

		SetModelsActive (true);

		//Must not cull carriages before updating them
		base.UpdateAssetsInRangeV2 (pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);


	}
	#endregion
}
