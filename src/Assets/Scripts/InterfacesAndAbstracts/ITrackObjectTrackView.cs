#region

using UnityEngine;

#endregion

/// <summary>
///     Methods specific to any track view instances that are spawned for a TrackObject Layer
/// </summary>
public interface ITrackObjectTrackView : ITrackView
{
    /// <summary>
    /// Lifecycle: OnAppliedToTrackV2 when spawned onto a track node, then UpdateAssetsInRangeV2 and
    /// HasAssetsInRange while alive, and OnRemovalFromTrackV2 before the instance goes back to a
    /// pool. iData exposes the track object data for the current use.
    /// </summary>
    ITrackObjectData iData { get; }

    /// <summary>
    ///     Called when this instance is spawned and attached on to a track node view.
    /// </summary>
    void OnAppliedToTrackV2(TrackBase pTrack, IThemedAssetPool pGlobalAssetPool, TrackLayerCache pLayerCache,
        ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax,
        float pTrackLayerScale);

    /// <summary>
    ///     Called when this instance has disposed/will be returned to a pool.
    /// </summary>
    void OnRemovalFromTrackV2();

    /// <summary>
    /// Update which assets to keep alive/despawn based on the view distance to this track view.
    /// </summary>
    /// <param name="pDistViewToMiderel">The distance to the player</param>
    /// <param name="pAssetRangeAhead">Ahead of the player to keep track items alive</param>
    /// <param name="pAssetRangeBehind">Behind the player to keep track items alive</param>
    void UpdateAssetsInRangeV2(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind);

    /// <summary>
    /// Check if any of this track views items are in the given range to spawn assets.
    /// </summary>
    bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType);
}
