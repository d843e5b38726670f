/*
 * Shows one pickup model at a fixed spline point and picks that model only when the object first
 * comes near, through the shared placeholder pickup manager. OnAppliedToTrackV2 places the root,
 * including the data's spline offset, and sets the state to Unselected, or to None if the spline
 * is missing. The first update inside the selection window records the choice in state and
 * chosenPickupIdx. Later updates take the chosen or fallback model from the asset pool while in
 * view range and return it outside.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PlaceholderPickupTrackView : MonoBehaviour, ITrackObjectTrackView
{
	#region Interface
	public ITrackObjectData iData
	{
		get { return data; }
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}
	#endregion

	#region Variables

	/// <summary>
	/// Unselected waits for a choice. PickupChosen uses validPickupModels[chosenPickupIdx],
	/// FallbackChosen uses fallbackPickupModel, and None shows nothing.
	/// </summary>
	private enum EState
	{
		Unselected,
		PickupChosen,
		FallbackChosen,
		None
	}

	private PlaceholderPickupData		data;

	private float						trackSplineDist;
	private float						trackSplineDistMax;
	private float						trackSplineTf;
	private TrackLayerCache				trackLayerCache;
	private IThemedAssetPool			globalAssetPool;
	private AssetToken					modelToken;

	private ICurvyBaked					spline;

	private float						trackLayerScale;

	private int							chosenPickupIdx;

	private TrackBase					parentTrack;

	[HideInInspector]
	public Transform					_transform;
	[HideInInspector]
	public GameObject					_gameObject;

	private EState						state;


	#endregion

	#region General Methods

	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
	}

	public void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData,
		float pTrackLayerDistanceOffset, 
		float pTrackLayerDistanceMax, 
		float pTrackLayerScale)
	{
		// Set data 
		parentTrack = pTrack;
		globalAssetPool = pGlobalAssetPool;
		trackLayerCache = pLayerCache;
		data = (PlaceholderPickupData)pData;
		spline = pTrack.GetCachedSpline(data.splineName);

		if (spline == null)
		{
			if (String.IsNullOrEmpty(data.splineName))
			{
				Debug.LogError(name + " does not have a spline specified", gameObject);
			}
			else
			{
				Debug.LogError(name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, gameObject);
			}
			// State None skips selection, and the take branch in UpdateAssetsInRangeV2 then
			// returns without a model.
			state = EState.None;
			return;
		}

		trackLayerScale = pTrackLayerScale;
		// Example: offset 10, scale 2, layerSplineDist 5 gives a spline distance of 20.
		trackSplineDist = pTrackLayerDistanceOffset + (pTrackLayerScale * data.layerSplineDist);
		trackSplineTf = spline.DistanceToTF(trackSplineDist);

		Vector3 lSplineOffsetPosition;
		Quaternion lSplineOffsetRotation;
		data.GetTotalSplineOffset(out lSplineOffsetPosition, out lSplineOffsetRotation);

		Quaternion lSplineRotation = spline.GetOrientationFast(trackSplineTf);
		// The root carries the full spline offset, so models are later attached at a zero local
		// transform.
		_transform.position = spline.InterpolateFast(trackSplineTf) + lSplineRotation * lSplineOffsetPosition;
		_transform.rotation = lSplineRotation * lSplineOffsetRotation;

		chosenPickupIdx = -1;
		state = EState.Unselected;

		if (!String.IsNullOrEmpty(data.collisionPrefabPath))
		{
			Debug.LogError("Did not expect to have separate collision objects. It is not supported", gameObject);
		}

		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	protected virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public void OnRemovalFromTrackV2()
	{
		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);

		if (modelToken != null)
		{
			ReturnModel();
		}
			
		chosenPickupIdx = -1;
		data = null;
		spline = null;
		trackLayerCache = null;
		globalAssetPool = null;
	}

	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		if (state == EState.Unselected)
		{
			// Selection happens once the view distance lies strictly between minus the selection
			// range and the ahead range.
			if (pDistViewToMiderel > -PickupManager.Instance.PlaceholderPickupSelectionRange && pDistViewToMiderel < pAssetRangeAhead)
			{
				if (PlaceholderPickupMgr.Instance != null)
					chosenPickupIdx = PlaceholderPickupMgr.Instance.SelectAndPlaceInTrack(MiderelController.Instance.Distance - pDistViewToMiderel, data.validPickupModels, false);
				else
					throw new Exception("FATAL ERROR: Placeholder pickup mgr doesn't exist");
				
				// The manager's result is read as follows: -2 means show nothing, -1 means use the
				// fallback, and any other value is an index into validPickupModels.
				if (chosenPickupIdx == -2)
				{
					state = EState.None;
				}
				else if (chosenPickupIdx == -1)
				{
					state = EState.FallbackChosen;
				}
				else
				{
					state = EState.PickupChosen;
				}
			}
		}

		if (state != EState.Unselected)
		{
			bool lHasAssets = TrackLayer.IsInRange(data, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);
			// Acts only when the range result and the held token disagree.
			if (lHasAssets != (modelToken != null))
			{
				if (lHasAssets)
				{
					if (state == EState.PickupChosen)
					{
						globalAssetPool.Take(data.validPickupModels[chosenPickupIdx], out modelToken);
					}
					else if(!String.IsNullOrEmpty(data.fallbackPickupModel) && state != EState.None)
					{
						globalAssetPool.Take(data.fallbackPickupModel, out modelToken);
					}
					else
					{
						// No token is taken here, so each later in-range update comes back to this
						// branch and returns again.
						return;
					}

					modelToken.assetTransform.parent = _transform;
					modelToken.assetTransform.localPosition = Vector3.zero;
					modelToken.assetTransform.localRotation = Quaternion.identity;
					modelToken.assetTransform.localScale = Vector3.one;
					modelToken.assetGameObject.SetActive(true);
				}
				else
				{
					ReturnModel();
				}
			}
		}
	}

	protected virtual void ReturnModel()
	{
		// Callers must make sure a token is held.
		modelToken.Return();
		modelToken = null;
	}

	#endregion
}
