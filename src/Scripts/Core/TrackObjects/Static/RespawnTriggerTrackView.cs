/*
 * Gives a respawn trigger typed access to its RespawnTriggerData, and gives its respawn point as
 * the world position of the cached transform.
 */
using UnityEngine;

public class RespawnTriggerTrackView : TriggerObjectTrackView
{
	#region Variables
	public RespawnTriggerData data
	{
		get { return (RespawnTriggerData)base.data; }
	}
	#endregion

	#region General Methods

	/// <summary>
	/// Hides the base property and returns the same object through the typed accessor.
	/// </summary>
	public new ITrackObjectData iData
	{
		get { return data;}
	}

	public override void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
	{
		base.OnAppliedToTrackV2(pTrack, pGlobalAssetPool, pLayerCache, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);
	}

	public Vector3 GetRespawnPoint()
	{
		return _transform.position;
	}
	#endregion
}
