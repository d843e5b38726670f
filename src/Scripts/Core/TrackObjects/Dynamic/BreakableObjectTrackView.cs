/*
 * Drives a breakable track object between an intact and a broken look. When the base class takes
 * pooled assets, TakeModel caches the model and collision components and subscribes to the
 * collision event. The first hit switches the shared state field to Broken, toggles the visuals,
 * and plays any sound or particles. ReturnModel unsubscribes before the assets go back to the
 * pool.
 */
using UnityEngine;

public class BreakableObjectTrackView : TrackObjectTrackView
{
	public enum eState
	{
		Original = 0,
		Broken = 1
	}

	public const float kSFXVolume = 1f;

	[SerializeField]
	private eState state;

	[SerializeField]
	private BreakableObjectModel breakableModel;

	[SerializeField]
	private BreakableObjectCollision breakableCollision;

	public ITrackObjectData iData { get; set; }

	public override void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		base.OnAppliedToTrackV2(pTrack, pGlobalAssetPool, pLayerCache, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);
		// Kept so callers of the view can reach the data it was applied with.
		iData = pData;
		// Every application to a track starts unbroken, so a reused view does not keep a broken
		// state from an earlier placement.
		state = eState.Original;
		UpdateActive(state);
	}

	protected override void TakeModel()
	{
		base.TakeModel();
		breakableModel = modelToken.GetCachedComponent<BreakableObjectModel>();
		breakableCollision = collisionToken.GetCachedComponent<BreakableObjectCollision>();
		breakableCollision.OnBreakableCollision += OnBreakableCollision;
		// Reapplies the current state to freshly taken assets, so an object broken before its
		// model was returned comes back still broken.
		UpdateActive(state);
	}

	protected override void ReturnModel()
	{
		// Unsubscribes before the base returns the tokens, so a pooled collision object cannot
		// call back into this view after reuse.
		breakableCollision.OnBreakableCollision -= OnBreakableCollision;
		breakableCollision = null;
		breakableModel = null;
		base.ReturnModel();
	}

	private void OnBreakableCollision(BreakableObjectCollision pSender)
	{
		// Only the first collision breaks the object; later hits while already Broken do nothing.
		if (state == eState.Original)
		{
			state = eState.Broken;
			UpdateActive(state);
			if (breakableModel.sfx != null && SingletonMonoBehaviour<AudioPoolManager>.Instance != null)
			{
				SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(breakableModel.sfx, 1f, false, 1f);
			}
			if (!string.IsNullOrEmpty(breakableModel.particlesName))
			{
				SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayParticlesOnMiderel(breakableModel.particlesName);
			}
		}
	}

	public void UpdateActive(eState activeState)
	{
		if (collisionToken != null)
		{
			// Disabling collision once broken stops further hits from the same object.
			collisionToken.assetGameObject.SetActive(activeState == eState.Original);
		}
		if (breakableModel != null)
		{
			breakableModel.original.SetActive(state == eState.Original);
			if (breakableModel.broken != null)
			{
				breakableModel.broken.SetActive(state == eState.Broken);
			}
		}
	}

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
}
