/*
 * Places a deformable object on a straight track spline and loads its pooled model and optional
 * collision prefab only while it is within asset range. OnAppliedToTrackV2 positions the transform
 * and registers for pickup changes. UpdateAssetsInRangeV2 then calls TakeModel or ReturnModel
 * whenever range and hasModel disagree. OnRemovalFromTrackV2 returns any held assets and
 * unregisters the pickup delegate. Curved splines are rejected with NotImplementedException.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class DeformableObjTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
	public DeformableObjData data;

	private ICurvyBaked spline;

	[SerializeField]
	private float trackLayerDistanceOffset;

	[SerializeField]
	private float trackLayerScale;

	private IThemedAssetPool globalAssetPool;

	private AssetToken modelToken;

	private DeformableObjModel model;

	private AssetToken collisionToken;

	private TrackBase parentTrack;

	[HideInInspector]
	public Transform _transform;

	[HideInInspector]
	public GameObject _gameObject;

	public ITrackObjectData iData => data;

	public void OnLayerBuilt(TrackBase pReferenceTrack, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
	}

	/// <summary>
	/// A model token is the marker for loaded assets; the collision token is taken and returned
	/// together with it.
	/// </summary>
	public bool hasModel => modelToken != null;

	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
	}

	protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		// Visibility follows the data's behaviour rules each time any pickup's state changes.
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		parentTrack = pTrack;
		// The cast throws InvalidCastException if the factory paired this view with a different
		// data type.
		data = (DeformableObjData)pData;
		_gameObject.name = data.name;
		spline = pTrack.GetCachedSpline(data.splineName);
		// Without the spline, the object is hidden and the method returns before the pickup
		// delegate is registered.
		if (spline == null)
		{
			Debug.LogError(name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, _gameObject);
			_gameObject.SetActive(false);
			return;
		}
		globalAssetPool = pGlobalAssetPool;
		trackLayerDistanceOffset = pTrackLayerDistanceOffset;
		trackLayerScale = pTrackLayerScale;
		// Converts layer distance to track distance. For example, offset 100, scale 2 and
		// layerSplineDist 10 give spline distance 120.
		float splineDistance = trackLayerDistanceOffset + trackLayerScale * data.layerSplineDist;
		float splineTf = spline.DistanceToTF(splineDistance);
		data.GetTotalSplineOffset(out var positionOffset, out var rotationOffset);
		Quaternion orientation = spline.GetOrientationFast(splineTf);
		_transform.position = spline.InterpolateFast(splineTf) + orientation * positionOffset;
		_transform.rotation = orientation * rotationOffset;
		// The transform is already placed when this throws, but the pickup delegate is never
		// added.
		if (!spline.IsStraightLine)
		{
			throw new NotImplementedException("Deformable objects aren't yet supported on curved track");
		}
		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public void OnRemovalFromTrackV2()
	{
		if (hasModel)
		{
			ReturnModel();
		}
		spline = null;
		globalAssetPool = null;
		parentTrack = null;
		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);
	}

	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		bool inRange = TrackLayer.IsInRange(data, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);
		// Nothing to do when the loaded state already matches the range.
		if (inRange == hasModel)
		{
			return;
		}
		if (inRange)
		{
			TakeModel();
		}
		else
		{
			ReturnModel();
		}
	}

	private void TakeModel()
	{
		if (spline.IsStraightLine)
		{
			globalAssetPool.Take(data.modelPrefabPath, out modelToken);
			model = modelToken.GetCachedComponent<DeformableObjModel>();
			modelToken.assetTransform.parent = _transform;
			modelToken.assetTransform.localPosition = Vector3.zero;
			modelToken.assetTransform.localRotation = Quaternion.identity;
			// Only the depth axis is stretched by the layer scale, to match the spacing used for
			// positioning.
			modelToken.assetTransform.localScale = new Vector3(1f, 1f, trackLayerScale);
			if (!string.IsNullOrEmpty(data.collisionPrefabPath))
			{
				globalAssetPool.Take(data.collisionPrefabPath, out collisionToken);
				collisionToken.assetTransform.parent = _transform;
				collisionToken.assetTransform.localPosition = Vector3.zero;
				collisionToken.assetTransform.localRotation = Quaternion.identity;
				collisionToken.assetTransform.localScale = new Vector3(1f, 1f, trackLayerScale);
			}
			// Called after both assets are parented and scaled.
			model.ChangeMesh();
		}
		else
		{
			_transform.rotation = Quaternion.identity;
			throw new NotImplementedException();
		}
		modelToken.assetGameObject.SetActive(true);
		if (collisionToken != null)
		{
			collisionToken.assetGameObject.SetActive(true);
		}
	}

	private void ReturnModel()
	{
		// Collision is optional, so it is returned only if it was taken; the model token is
		// expected to exist here.
		if (collisionToken != null)
		{
			collisionToken.Return();
			collisionToken = null;
		}
		modelToken.Return();
		modelToken = null;
		model = null;
	}

	protected virtual void OnDrawGizmos()
	{
		DrawGizmos(pSelected: false);
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DrawGizmos(pSelected: true);
	}

	protected virtual void DrawGizmos(bool pSelected)
	{
		if (!TrackSystemHelper.hideTrackGizmos)
		{
			TrackObjectTrackView.DrawGizmoBase(pSelected, this);
		}
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}
}
