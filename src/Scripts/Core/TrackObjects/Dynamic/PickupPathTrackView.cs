/*
 * Places a row of pickup models along a named track spline and keeps only those near the view
 * spawned. OnAppliedToTrackV2 must run first: it finds the spline, works out how many pickups fit
 * (at most 128), stores the layer offset and scale, moves the root onto the spline and subscribes
 * to pickup state changes. UpdateAssetsInRangeV2 then takes a model from the shared asset pool for
 * each slot that comes into range and returns it once it leaves. A non-null modelTokens[i] marks
 * slot i as spawned, and activeModels counts those slots.
 */
using System.Diagnostics;
using System.Linq;
using FullInspector;
using UnityEngine;
using UnityEngine.Assertions;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class PickupPathTrackView : MonoBehaviour, ITrackObjectTrackView
{
	#region Variables

	[HideInInspector]
	public Transform _transform;
	[HideInInspector]
	public GameObject _gameObject;

	private IThemedAssetPool globalAssetPool;

	[SerializeField]
	public PickupPathData data;

	[SerializeField]
	private float	trackLayerScale;
	[SerializeField]
	private float	trackLayerDistanceOffset;
	[SerializeField]
	private float	trackLayerDistanceMax;
	
	private ICurvyBaked spline;
	private TrackBase parentTrack;

	public const int kMaxModels = 128;

	private AssetToken[] modelTokens = new AssetToken[kMaxModels];
	private bool[] modelBoostEnabled = new bool[kMaxModels];

	private int modelCount;
	private int activeModels;

	#endregion

	#region Interface

	public ITrackObjectData iData
	{
		get { return data;}
	}

	/// <summary>
	/// Both arguments are ignored; any pickup change re-evaluates the data's behaviours and shows
	/// or hides the whole object.
	/// </summary>
	private void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}
	
	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}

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
		globalAssetPool = pGlobalAssetPool;
		parentTrack = pTrack;
		data = (PickupPathData)pData;
		spline = pTrack.GetCachedSpline(data.splineName);
		if (spline == null)
		{
			Debug.LogError(name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, _gameObject);
			// With a count of zero, the update and removal loops do nothing.
			modelCount = 0;
			return;
		}

		// Limits the zone to the spline length left after the layer offset, in unscaled units.
		// Example: spline 100, offset 20, scale 2 gives (100 - 20) / 2 = 40, so a zoneLength of 50
		// is cut to 40.
		float lZoneLength = Mathf.Min(data.zoneLength, (spline.Length - pTrackLayerDistanceOffset) / pTrackLayerScale);

		modelCount = data.GetPickupCount(lZoneLength);
		// The token and boost arrays hold kMaxModels slots, so the count is clamped to that size.
		if (modelCount >= kMaxModels)
		{
			Debug.LogError("[TrackBuilder] Maximum model count exceeeded. This should be corrected in the template.", _gameObject);
			modelCount = kMaxModels;
		}

		for (int i = 0; i < modelCount; ++i)
		{
			modelBoostEnabled[i] = true;
		}

		trackLayerDistanceOffset = pTrackLayerDistanceOffset;
		trackLayerDistanceMax = pTrackLayerDistanceMax;
		trackLayerScale = pTrackLayerScale;

		// Puts the root at the spline point for layerSplineDist times the layer scale.
		_transform.position = spline.InterpolateFast(spline.DistanceToTF(data.layerSplineDist * pTrackLayerScale));

		// The handler must be removed again in OnRemovalFromTrackV2, or a removed view would keep
		// receiving pickup changes.
		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		_gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public void OnRemovalFromTrackV2()
	{
		// Return Models
		for (int i = 0; i < modelCount; ++i)
		{
			if (modelTokens[i] != null)
			{
				ReturnModel(i);
			}
		}
		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);

		data = null;
		parentTrack = null;
		spline = null;
	}

	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		// Unscaled miderel distance at this object's start. Pickup i lies lForward further along.
		float lMiderelDistance = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled - pDistViewToMiderel;
		for (int i = 0; i < modelCount; ++i)
		{
			// Pickup i sits i * spacing along the path, e.g. spacing 3 puts pickup 4 at 12. Ahead
			// and behind extents are equal because each pickup is a single point.
			float lForward = i * data.spacing;
			float lBehind = lForward;

			// Will any of our models be in range?
			bool lIsInRange = TrackLayer.IsInRange(lForward, lBehind, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind, TrackLayer.RangeType.Partial);

			// A sky pickup that is in range is still only kept while sky coins are shown and its
			// distance lies between the boost start and the start plus the extended boost length.
			if (lIsInRange && data.skyPickup) // Sky Pickup => Only spawn while sky coins are shown and the pickup lies within the extended boost range
			{
				float lPickupDistance = lMiderelDistance + lForward;
				if (SingletonMonoBehaviour<BoostPickupController>.Instance.shouldShowSkyCoins && 
				    SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled <= lPickupDistance && 
				    lPickupDistance <= SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled + SingletonMonoBehaviour<BoostPickupController>.Instance.boostLengthExtended)
				{
					lIsInRange = true;
				}
				else
				{
					lIsInRange = false;
				}
			}

			// Acts only when the range result and the held token disagree, so a model is never
			// taken twice or returned when absent.
			if (lIsInRange != (modelTokens[i] != null))
			{
				if (lIsInRange)
				{
					AssetToken lToken;
					globalAssetPool.Take(data.modelPrefabPath, out lToken);

					Vector3 lSplineOffsetPosition;
					Quaternion lSplineOffsetRotation;
					// Get the spline distance offset with the distance between our pickups
					data.GetPickupSplineOffset(lForward, out lSplineOffsetPosition, out lSplineOffsetRotation);

					// Where should we put the model?
					float lSplineTf = spline.DistanceToTF(trackLayerDistanceOffset + (trackLayerScale * (data.layerSplineDist + lForward)));

					// The spline distance was offset + scale * (layerSplineDist + lForward).
					// Example: offset 10, scale 2, layerSplineDist 5, lForward 12 gives 10 + 2 *
					// 17 = 44.
					Quaternion lSplineRotation = spline.GetOrientationFast(lSplineTf);

					lToken.assetTransform.parent = _transform;
					lToken.assetTransform.position = spline.InterpolateFast(lSplineTf) + lSplineRotation * lSplineOffsetPosition;
					lToken.assetTransform.rotation = lSplineRotation * lSplineOffsetRotation;
					lToken.assetGameObject.SetActive(true);

					modelTokens[i] = lToken;
					++activeModels;
				}
				else
				{
					ReturnModel(i);
				}
			}
		}
	}

	private void ReturnAllModels()
	{
		// Nothing held, so the scan is skipped. The loop also stops as soon as the last held token
		// is returned.
		if(activeModels == 0)
		{
			return;
		}

		for(int i=0; i < modelCount; ++i)
		{
			if(modelTokens[i] != null)
			{
				ReturnModel(i);
				if(activeModels == 0)
				{
					return;
				}
			}
		}
	}

	private void ReturnModel(int idx)
	{
		// Callers must check that the slot holds a token, since Return is called on it without a
		// check.
		modelTokens[idx].Return();
		modelTokens[idx] = null;
		--activeModels;
	}

	#endregion
}
