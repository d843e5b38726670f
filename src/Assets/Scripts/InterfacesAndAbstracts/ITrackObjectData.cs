#region

using System;
using UnityEngine;

#endregion

/// <summary>
///     Base interface for all Track Object common settings (base type) like chance/pooling.
/// </summary>
public interface ITrackObjectData
{
    /// <summary>
    /// Name of TrackObject view GameObject
    /// </summary>
    string name { get; set; }

    /// <summary>
    /// View instance of this item.
    /// </summary>
    GameObject gameObject { get; }

    /// <summary>
    /// Instance of our model of this track object.
    /// </summary>
    Transform transform { get; }

    /// <summary>
    /// How many configurations are represented - 0 or 1-3
    /// </summary>
    int activeConfigs { get; set; }

    /// <summary>
    /// Which quality levels are represented.
    /// </summary>
    DecorationLevelFlags activeQualityFlags { get; set; }

    /// <summary>
    /// Spawn chance from 0 - 1 for 0-100% chance of spawning
    /// </summary>
    float chance { get; }

    /// <summary>
    /// The name of the contiguous group this track object is connected to, typically used in logical combos.
    /// </summary>
    string contiguousGroup { get; set; }

    /// <summary>
    /// The name of the spline track should should spawn onto.
    /// </summary>
    string splineName { get; }

    /// <summary>
    /// The distance along the spline from zero to where the root of the track object should be.
    /// </summary>
    float layerSplineDist { get; }

    /// <summary>
    /// How far off-spline does this item start to spawn, working backwards from camera view distance.
    /// </summary>
    float poolingRangeMin { get; }

    /// <summary>
    /// How far off-spline does this item end spawning, working backwards from camera view distance.
    /// </summary>
    float poolingRangeMax { get; }

    /// <summary>
    /// How the sky is to be remodelled when close to this track object
    /// </summary>
    eTrackObjectSkyMode skyMode { get; }

    /// <summary>
    /// should the track object remain visible during boost?
    /// </summary>
    bool visibleDuringBoost { get; }

    /// <summary>
    /// Delete this track object on Boost end
    /// </summary>
    bool destroyOnBoostEnd { get; }

    /// <summary>
    /// should the track object be destroyed once it despawns?
    /// </summary>
    bool indestructable { get; }

    /// <summary>
    /// Adds the asset prefab (as the key) and access count for the number of instances of it in this trackview object to
    /// the given dictionary
    /// </summary>
    /// <param name="pAssetCounts">pAssetCounts.</param>
    /// <param name="pMaxViewableDistance">Track Layer Distance.</param>
    void AddAssetPoolRequirements(ref System.Collections.Generic.Dictionary<string, int> pAssetCounts,
        float pMaxViewableDistance);

    /// <summary>
    /// Note: `pObjectCounts` may contain pre-existing activity counts. Do NOT reset its values! 
    /// 
    /// This is a mechanism to give you the opportunity to add activity counts for the data in question.
    /// In cases where there can be no duplicates (like with our fixed location managed objects) all you need to do is
    /// pass one in for each location.
    /// `pObjectCounts` will also be passed to any nested objects. You can add to it but you need to expect pre-existing values.
    /// </summary>
    /// <param name="pObjectCounts">pObjectCounts.</param>
    /// <param name="pTrackCaches">pTrackCaches.</param>
    void AddObjectTypeRequirements(ref System.Collections.Generic.Dictionary<Type, int> pObjectCounts,
        System.Collections.Generic.Dictionary<String, TrackLayerCache> pTrackCaches);

    /// <summary>
    /// Mirrors the about spline
    /// </summary>
    void MirrorAboutSpline();
}
