/*
 * Base view for objects that move along track splines relative to the player. OnAppliedToTrackV2
 * walks back startDistance from the intersect point to find the start spline and distance. It then
 * takes models, places collision at the intersect point and the model at the start, and activates
 * them. While in range, UpdateAssetsInRangeV2 turns the player's distance past the activator into
 * distance travelled and walks the spline from the start. Derived classes fill in the model,
 * collision and gizmo hooks.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public partial class LaneWalkerTrackViewBaseV2 : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
	[Flags]
	public enum UpdateType
	{
		/// <summary>
		/// Model is the zero value, so it is what a value without the Collision bit reads as.
		/// </summary>
		Model = 0,
		Collision = 1
	}

	[SerializeField]
	protected LaneWalkerDataV2 data;

	[SerializeField]
	protected TrackRefSpline currentSpline;

	[SerializeField]
	protected TrackRefSpline startSpline;

	[SerializeField]
	private float startRemainder;

	[SerializeField]
	protected float currentSplineDistance;

	[SerializeField]
	protected float startSplineDistance;

	[SerializeField]
	protected float activatorDistance;

	[SerializeField]
	protected float totalDistance;

	[SerializeField]
	protected TrackRefSpline intersectSpline;

	[SerializeField]
	protected float intersectSplineDist;

	[SerializeField]
	protected float intersectSplineTf;

	[HideInInspector]
	public Transform _transform;

	[HideInInspector]
	public GameObject _gameObject;

	protected IThemedAssetPool globalAssetPool;

	protected ICurvyBaked spline;

	protected float trackLayerScale;

	protected TrackBase parentTrack;

	public ITrackObjectData iData => data;

	protected virtual void UpdateModels()
	{
	}

	protected virtual void UpdateCollision()
	{
	}

	protected virtual void OnDrawGizmos()
	{
		DrawLaneWalkerGizmos(selected: false);
	}

	protected virtual void OnDrawGizmosSelected()
	{
		DrawLaneWalkerGizmos(selected: true);
	}

	protected virtual void DrawLaneWalkerGizmos(bool selected)
	{
	}

	protected virtual void Awake()
	{
		_gameObject = gameObject;
		_transform = transform;
	}

	public virtual void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		globalAssetPool = pGlobalAssetPool;
		data = (LaneWalkerDataV2)pData;
		parentTrack = pTrack;
		trackLayerScale = pTrackLayerScale;
		// Reset so a reused view starts at the start point.
		totalDistance = 0f;
		intersectSpline = (TrackRefSpline)pTrack.FindSpline(data.splineName);
		ICurvyBaked cachedSpline = pTrack.GetCachedSpline(data.splineName);
		intersectSplineDist = pTrackLayerDistanceOffset + pTrackLayerScale * data.layerSplineDist;
		intersectSplineTf = cachedSpline.DistanceToTF(intersectSplineDist);
		_transform.position = cachedSpline.InterpolateFast(intersectSplineTf);
		_transform.rotation = cachedSpline.GetOrientationFast(intersectSplineTf);
		// Walks opposite to the movement direction by startDistance. The leftover distance the
		// walk could not cover is added onto the resulting spline distance.
		startRemainder = TrackSplineWalker.WalkSpline(intersectSpline, intersectSplineDist, data.speedDirection * -1f * data.startDistance, out currentSpline, out currentSplineDistance);
		currentSplineDistance += startRemainder;
		// The layer distance at which movement begins: the activator offset from the start,
		// shifted by startDistance against the movement direction.
		activatorDistance = data.CalculateActivatorOffsetFromStart() + data.startDistance * (0f - data.speedDirection);
		startSpline = currentSpline;
		// The start spline and distance are stored because every later update walks from them, not
		// from the current position.
		startSplineDistance = currentSplineDistance;
		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
		TakeModels();
		// Collision is placed at the intersect point with a scale relative to the player, while
		// the model is placed at the start point.
		UpdateModelPosition(UpdateType.Collision, data.startDistance, intersectSplineDist, intersectSpline, data.CalculateScaleZRelativeToMiderel());
		UpdateModelPosition(UpdateType.Model, totalDistance, currentSplineDistance, currentSpline);
		SetModelsActive(active: true);
	}

	public virtual void OnRemovalFromTrackV2()
	{
		ReturnModels();
		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);
		data = null;
		currentSpline = null;
		parentTrack = null;
	}

	public virtual void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		if (TrackLayer.IsInRange(data, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind))
		{
			// Distance past the activator, scaled by speedFactor. For example, activator 50,
			// player distance 60 and speedFactor 2 give 20 travelled.
			float pWorldDistanceTravelled = (0f - (activatorDistance - pDistViewToMiderel)) * data.speedFactor;
			totalDistance = data.speedDirection * pWorldDistanceTravelled;
			TrackSplineWalker.WalkSpline(startSpline, startSplineDistance, pWorldDistanceTravelled, out currentSpline, out currentSplineDistance);
		}
		// Out of range, the model is still repositioned using the last computed distance and
		// spline.
		UpdateModelPosition(UpdateType.Model, totalDistance, currentSplineDistance, currentSpline);
	}

	protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public virtual bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		// The current layer position: totalDistance relative to the start point, multiplied by the
		// movement direction.
		float distance = data.speedDirection * (0f - data.startDistance + totalDistance);
		return TrackLayer.IsInRange(distance, distance, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}
}
