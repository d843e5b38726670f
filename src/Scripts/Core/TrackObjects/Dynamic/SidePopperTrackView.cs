using FullInspector;
using UnityEngine;
using Debug = UnityEngine.Debug;

using Random = UnityEngine.Random;
using System.Diagnostics;
using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class SidePopperTrackView : TrackObjectTrackView
{
	#region Enums & Structs
	//-----------------------------------------------------------------------------------------------
	// State
	//-----------------------------------------------------------------------------------------------
	public enum State
	{
		Waiting,
		Active,
		Deactivated
	}

	[System.FlagsAttribute]
	private enum UpdateMode
	{
		Models		  = 1 << 0,
		Collision = 1 << 1
	}
	#endregion


	#region Variables

	private const int kMaxCarriages = 20;

	[SerializeField]
	private SidePopperData data { get { return (SidePopperData)base.data; } }

	private AssetToken[] carriageModelTokens = new AssetToken[kMaxCarriages];
	private AssetToken[] carriageCollisionTokens = new AssetToken[kMaxCarriages];

	[SerializeField]
	private SidePopperCollision[] carriageCollision = new SidePopperCollision[kMaxCarriages];
	[SerializeField]
	private SidePopperModel[] carriageModels = new SidePopperModel[kMaxCarriages];


	[SerializeField]
	private float				debugLastDistanceToMiderel = 0.0f;

	#endregion

	#region General Methods

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	protected override void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	public override void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData,
		float pTrackLayerDistanceOffset, 
		float pTrackLayerDistanceMax, 
		float pTrackLayerScale)
	{
		base.OnAppliedToTrackV2(pTrack, pGlobalAssetPool, pLayerCache, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);

		debugLastDistanceToMiderel = float.MinValue;
	}

	public override void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		base.UpdateAssetsInRangeV2(pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);
		
		debugLastDistanceToMiderel = pDistViewToMiderel;

		pDistViewToMiderel += 0.5f * (data.poolingRangeMax - data.poolingRangeMin);

		if (hasModels)
		{
			if (data.startDistance + data.overrunDistance == 0)
			{
				Debug.LogError("SidePopper data is invalid. StartDistance + OverrunDistance cannot be zero", data.gameObject);
				return;
			}

			UpdateCarriages(pDistViewToMiderel, UpdateMode.Models);
		}
	}

	public override bool hasModels { get { return carriageCollision[0] != null; } }

	protected override void TakeModel()
	{
		for (int i = 0; i < data.carriages.Length; i++)
		{
			ModelCollisionPaths lCarriageModelPath = data.carriages[i];

			AssetToken lModelToken, lCollisionToken;

			globalAssetPool.Take(lCarriageModelPath.model, out lModelToken);
			globalAssetPool.Take(lCarriageModelPath.collision, out lCollisionToken);

			lCollisionToken.assetTransform.parent = lModelToken.assetTransform.parent = _transform;
			lModelToken.assetTransform.localPosition = Vector3.zero;
			lModelToken.assetTransform.localRotation = Quaternion.identity;
			lCollisionToken.assetTransform.localScale = lModelToken.assetTransform.localScale = Vector3.one;

			carriageCollision[i] = lCollisionToken.GetCachedComponent<SidePopperCollision>();
			carriageCollisionTokens[i] = lCollisionToken;
			carriageModelTokens[i] = lModelToken;
			carriageModels[i] = lModelToken.GetCachedComponent<SidePopperModel>();

			lModelToken.assetGameObject.SetActive(true);
		}

		UpdateCarriages(0, UpdateMode.Collision);
	}

	private void UpdateCarriages(float distanceFromMiderel, UpdateMode mode)
	{
		if (mode == 0) return;

		Vector3 lSplineOffsetPosition;
		Quaternion lSplineOffsetRotation;
		data.GetSidePopperSplineOffset(distanceFromMiderel, out lSplineOffsetPosition, out lSplineOffsetRotation);

		Vector3 lSplinePosition = spline.InterpolateFast(trackSplineTf);
		Quaternion lSplineRotation = spline.GetOrientationFast(trackSplineTf);

		float lPositionOffset = 0;
		for (int i = 0; i < data.carriages.Length; ++i)
		{
			if (i > 0)
			{
				lPositionOffset -= 0.5f * (carriageCollision[i - 1].length + carriageCollision[i].length);
			}

			Vector3 lCarriageOffset = data.direction * lPositionOffset;
			if ((mode & UpdateMode.Models) == UpdateMode.Models)
			{
				carriageModelTokens[i].assetTransform.position = lSplinePosition + lSplineRotation * (lSplineOffsetPosition + lCarriageOffset);
				carriageModelTokens[i].assetTransform.rotation = lSplineRotation * lSplineOffsetRotation;
				carriageModels[i].UpdateWheels();
			}

			if ((mode & UpdateMode.Collision) == UpdateMode.Collision)
			{
				carriageCollisionTokens[i].assetTransform.position = lSplinePosition + lSplineRotation * (lSplineOffsetPosition + lCarriageOffset);
				carriageCollisionTokens[i].assetTransform.rotation = lSplineRotation * lSplineOffsetRotation;

				carriageCollisionTokens[i].assetGameObject.SetActive(true);
			}
		}
	}

	protected override void ReturnModel()
	{
		if (!hasModels) return;
		for (int i = 0; i < data.carriages.Length; i++)
		{
			carriageModelTokens[i].Return();
			carriageModelTokens[i] = null;

			carriageCollisionTokens[i].Return();
			carriageCollisionTokens[i] = null;
			
			carriageModels[i] = null;
			carriageCollision[i] = null;
		}
	}
	#endregion
}
