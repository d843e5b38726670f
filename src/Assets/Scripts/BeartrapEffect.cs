/*
 * Plays the beartrap animation on any trigger entry and rewinds it to its first frame each time
 * the pooled instance is taken. The return and track-view callbacks do nothing.
 */
using UnityEngine;

public class BeartrapEffect : MonoBehaviour, ITrackView, IAssetTokenMessages
{
	// Animation and Mesh For the Beartrap Effect
	[SerializeField]
	private Animation[] animEffect;

	void Awake ()
	{
		// This collects animations from the parent's hierarchy, inactive ones included; only the
		// first is ever used.
		animEffect = transform.parent.gameObject.GetComponentsInChildren<Animation>(true);

	}

	void OnTriggerEnter (Collider other)
	{
		this.animEffect[0].Play ("Base Stack");
	}

	public void OnTakenFromPool ()
	{
		this.animEffect[0].clip.SampleAnimation (this.animEffect[0].gameObject, 0.0f);
	}

	public void OnReturnToPool ()
	{
	}

	public void UpdateAssetsInRangeV2 (float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
	{
	}
	public void OnAppliedToTrackV2 (TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
	}
	public void OnRemovalFromTrackV2 ()
	{
	}

	Transform ITrackView.transform { get { return transform; } }
	GameObject ITrackView.gameObject { get { return gameObject; } }
}
