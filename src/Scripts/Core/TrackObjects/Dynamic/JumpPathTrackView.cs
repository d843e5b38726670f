/*
 * Builds a jump path of pooled models along a track spline. It computes the local jump points
 * lazily on the first range update, using a projected speed. Each point then gets a model when it
 * comes within asset range, and the model is returned when the point leaves range. Boost jumps use
 * coin pickups graded by progress and put a chosen placeholder pickup on the last point.
 * modelTokens is indexed in step with localJumpPos. Visibility follows pickup behaviours, and
 * hiding is delayed by Invoke.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class JumpPathTrackView : MonoBehaviour, ITrackObjectTrackView, ITrackView
{
	public enum PlaceholderPickupState
	{
		PendingSelection,
		PickupChosen,
		NoPickup
	}

	public enum JumpPathState
	{
		Pending,
		Created
	}

	[SerializeField]
	private JumpPathData data;

	[SerializeField]
	private float trackLayerDistanceOffset;

	[SerializeField]
	private float trackLayerDistanceMax;

	[SerializeField]
	private float trackLayerScale;

	[SerializeField]
	private float trackSplineTf;

	/// <summary>
	/// Caps the points a path can hold models for; modelTokens is a fixed array of this length.
	/// </summary>
	private const int kMaxModels = 128;

	[HideInInspector]
	public Transform _transform;

	[HideInInspector]
	public GameObject _gameObject;

	private TrackBase parentTrack;

	private ICurvyBaked spline;

	private IThemedAssetPool globalAssetPool;

	/// <summary>
	/// Slot i holds the model for localJumpPos[i], or null when that point has no model loaded.
	/// </summary>
	private AssetToken[] modelTokens = new AssetToken[kMaxModels];

	private List<Vector3> localJumpPos = new List<Vector3>(kMaxModels);

	private List<Quaternion> localJumpRot = new List<Quaternion>(kMaxModels);

	private PlaceholderPickupState pickupState;

	private JumpPathState jumpPathState;

	private string placeholderPickup;

	public bool logged;

	public float projectedSpeed;

	public const float kDeactivateTime = 1f;

	public ITrackObjectData iData => data;

	protected virtual void Awake()
	{
		_transform = transform;
		_gameObject = gameObject;
	}

	public void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		parentTrack = pTrack;
		data = (JumpPathData)pData;
		spline = pTrack.GetCachedSpline(data.splineName);
		if (spline == null)
		{
			Debug.LogError(name + " could not find spline:'" + data.splineName + "' on track:" + pTrack.name, _gameObject);
			_gameObject.SetActive(false);
			return;
		}
		globalAssetPool = pGlobalAssetPool;
		trackLayerDistanceOffset = pTrackLayerDistanceOffset;
		trackLayerDistanceMax = pTrackLayerDistanceMax;
		trackLayerScale = pTrackLayerScale;
		float splineDistance = trackLayerDistanceOffset + trackLayerScale * data.layerSplineDist;
		trackSplineTf = spline.DistanceToTF(splineDistance);
		data.GetTotalSplineOffset(out var positionOffset, out var rotationOffset);
		Quaternion orientation = spline.GetOrientationFast(trackSplineTf);
		_transform.position = spline.InterpolateFast(trackSplineTf) + orientation * positionOffset;
		_transform.rotation = orientation * rotationOffset;
		data.AddPickupDelegateForBehaviours(OnPickupStateChanged);
		placeholderPickup = null;
		// With no candidate list, the fallback pickup is chosen immediately, or no pickup when the
		// fallback is empty. Otherwise selection waits until the jump end is near.
		if (data.placeholderPickups.Count == 0)
		{
			if (string.IsNullOrEmpty(data.fallbackPlaceholderPickup))
			{
				pickupState = PlaceholderPickupState.NoPickup;
			}
			else
			{
				pickupState = PlaceholderPickupState.PickupChosen;
				placeholderPickup = data.fallbackPlaceholderPickup;
			}
		}
		else
		{
			pickupState = PlaceholderPickupState.PendingSelection;
		}
		UpdatePickupBehvaiours();
		// Positions are left Pending so they are computed at the first range update, when the
		// player's speed can be projected.
		jumpPathState = JumpPathState.Pending;
		logged = false;
	}

	public void OnRemovalFromTrackV2()
	{
		// Cancels a pending delayed visibility update so it cannot fire after removal.
		CancelInvoke("UpdatePickupBehvaiours");
		if (jumpPathState == JumpPathState.Created)
		{
			for (int i = 0; i < localJumpPos.Count; i++)
			{
				if (modelTokens[i] != null)
				{
					ReturnModel(i);
				}
			}
			localJumpPos.Clear();
		}
		data.RemovePickupDelegateForBehaviours(OnPickupStateChanged);
		parentTrack = null;
		spline = null;
	}

	private static float maxDelta = float.MinValue;

	public void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
		// Sky jumps use the rocket boost speed, and other jumps use the endless speed evaluated at
		// this object's distance. The result is clamped to at least the minimum velocity.
		if (jumpPathState == JumpPathState.Pending)
		{
			MiderelController miderel = MiderelController.GetInstanceOrPrefab();
			if (data.jumpType == JumpPathData.eJumpType.SkyJump)
			{
				projectedSpeed = MiderelController.GetInstanceOrPrefab().m_RocketBoostSpeed;
			}
			else
			{
				projectedSpeed = SingletonMonoBehaviour<GameController>.Instance.endlessController.EvaluateSpeedAtDistance(miderel.Distance - pDistViewToMiderel);
			}
			data.CalcLocalJumpPositions(ref localJumpPos, ref localJumpRot, Mathf.Max(miderel.m_MinVelocity, projectedSpeed));
			jumpPathState = JumpPathState.Created;
		}
		if (jumpPathState == JumpPathState.Pending)
		{
			return;
		}
		if (pickupState == PlaceholderPickupState.PendingSelection)
		{
			// Distance from the player to the jump end. Selection happens once this lies inside
			// the window from minus the placeholder selection range up to the ahead range.
			float distanceToJumpEnd = pDistViewToMiderel - localJumpPos[localJumpPos.Count - 1].z;
			if (distanceToJumpEnd > 0f - SingletonMonoBehaviour<PickupManager>.Instance.PlaceholderPickupSelectionRange && distanceToJumpEnd < pAssetRangeAhead)
			{
				int selectedIndex = SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.SelectAndPlaceInTrack(SingletonMonoBehaviour<MiderelController>.Instance.Distance - distanceToJumpEnd, data.placeholderPickups, true);
				// A result of -2 means no pickup. A result of -1 uses the fallback, or no pickup
				// if the fallback is empty. A result of 0 or more indexes placeholderPickups.
				if (selectedIndex == -2 || (selectedIndex == -1 && string.IsNullOrEmpty(data.fallbackPlaceholderPickup)))
				{
					pickupState = PlaceholderPickupState.NoPickup;
				}
				else
				{
					if (selectedIndex >= 0)
					{
						placeholderPickup = data.placeholderPickups[selectedIndex];
					}
					else
					{
						placeholderPickup = data.fallbackPlaceholderPickup;
					}
					pickupState = PlaceholderPickupState.PickupChosen;
				}
			}
		}
		if (data.jumpType == JumpPathData.eJumpType.BoostJump && pickupState == PlaceholderPickupState.PickupChosen)
		{
			// On boost jumps the last point holds the chosen placeholder pickup and is kept
			// without spline rotation.
			int lastIndex = localJumpPos.Count - 1;
			bool lastInRange = TrackLayer.IsInRange(localJumpPos[lastIndex].z, localJumpPos[lastIndex].z, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);
			if (lastInRange != (modelTokens[lastIndex] != null))
			{
				if (lastInRange)
				{
					TakeModel(placeholderPickup, lastIndex, useSplineRot: false);
				}
				else
				{
					ReturnModel(lastIndex);
				}
			}
		}
		int coinJumpUpgrade = -1;
		// Boost jumps leave the last two points out of this loop. The last point is handled above,
		// and the second-to-last gets no model here.
		int modelCount = ((data.jumpType != JumpPathData.eJumpType.BoostJump) ? localJumpPos.Count : (localJumpPos.Count - 2));
		for (int i = 0; i < modelCount; i++)
		{
			bool inRange = TrackLayer.IsInRange(localJumpPos[i].z, localJumpPos[i].z, trackLayerScale, pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);
			if (inRange != (modelTokens[i] != null))
			{
				if (inRange)
				{
					if (data.jumpType == JumpPathData.eJumpType.BoostJump)
					{
						// Progress runs from 0 to 1 along the coins. With modelCount 5, point 2
						// gives 2/4 = 0.5.
						float progress = (float)i / ((float)modelCount - 0f - 1f);
						if (coinJumpUpgrade == -1)
						{
							coinJumpUpgrade = PickupManager.GetInstanceOrPrefab().GetPickupUpgrade(ePickups.CoinJump);
						}
						string coinJumpPickup = PickupManager.GetInstanceOrPrefab().GetCoinJumpPickup(coinJumpUpgrade, progress);
						TakeModel(coinJumpPickup, i, useSplineRot: true);
					}
					else
					{
						TakeModel(data.modelPrefabPath, i, useSplineRot: true);
					}
				}
				else
				{
					ReturnModel(i);
				}
			}
		}
	}

	private void TakeModel(string modelPath, int i, bool useSplineRot)
	{
		// For example, offset 100, scale 2, layerSplineDist 10 and local z 5 give 100 + 2 × 15 =
		// 130. If the result is outside 0..trackLayerDistanceMax, nothing is taken and the slot
		// stays null, so a later update tries again.
		float distance = trackLayerDistanceOffset + trackLayerScale * (data.layerSplineDist + localJumpPos[i].z);
		if (distance < 0f || distance > trackLayerDistanceMax)
		{
			return;
		}
		if (!globalAssetPool.TryTake(modelPath, out var token))
		{
			Debug.LogError("ModelPath load failed:" + modelPath, gameObject);
			return;
		}
		token.assetTransform.parent = _transform;
		float tf = spline.DistanceToTF(distance);
		Quaternion orientation = spline.GetOrientationFast(tf);
		Vector3 position = spline.InterpolateFast(tf);
		// Forward offset is already folded into the spline distance, so only lateral x and y are
		// added here.
		token.assetTransform.position = position + orientation * new Vector3(data.splineOffsetPos.x + localJumpPos[i].x, data.splineOffsetPos.y + localJumpPos[i].y, 0f);
		if (useSplineRot)
		{
			token.assetTransform.rotation = orientation * Quaternion.Euler(data.splineOffsetRot) * localJumpRot[i];
		}
		else
		{
			token.assetTransform.rotation = orientation * Quaternion.Euler(data.splineOffsetRot);
		}
		token.assetGameObject.SetActive(true);
		modelTokens[i] = token;
	}

	private void ReturnModel(int idx)
	{
		modelTokens[idx].Return();
		modelTokens[idx] = null;
	}

	public virtual void OnPickupStateChanged(ePickups pPickup, bool pNewState)
	{
		// Acts only when the desired visibility differs from the current one. Showing happens at
		// once, while hiding is deferred by one second through Invoke.
		if ((data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show) != gameObject.activeSelf)
		{
			if (gameObject.activeSelf)
			{
				Invoke("UpdatePickupBehvaiours", 1f);
				return;
			}
			gameObject.SetActive(true);
		}
	}

	private void UpdatePickupBehvaiours()
	{
		gameObject.SetActive(data.EvaluateBehaviours(parentTrack) == eTrackObjectBehaviour.Show);
	}

	public bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
	{
		return TrackLayer.IsInRange(data, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
	}
}
