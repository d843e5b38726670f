using System;
using UnityEngine;

/// <summary>
/// Represents one single track that will be loaded into the stream generator. 
/// </summary>
[Serializable]
public class TrackQueueItem {
    public enum eLayerId
    {
        BaseMesh = 0,
        Decoration = 1,
        LaneItem = 2,
        BoostLayer = 3
    }
    /// <summary>
    /// The number of layer ids, 4, for sizing arrays per layer.
    /// </summary>
    public const int kLayerIdMax = (int)eLayerId.BoostLayer + 1;
    

    #region Meta Info
    /// <summary>
    /// Prefab of the track to spawn. The prefab contains track specific info.
    /// </summary>
    [Header("Name & Theme")]
    [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab")]
    public string trackPrefabPath;
    public ResourceMan.Context themeContext;
    public const float kSpeedNotSet = -1;

    /// <summary>
    /// Override speed set on the track prefab. Set to < 0 to ignore
    /// </summary>
    public float speed = kSpeedNotSet;

    /// <summary>
    /// Approximate length of the track. 
    /// This is used to estimate the track preseence in the generation phase. When taking track out of pool this is recalculated
    /// </summary>
	public float approxLength;
    #endregion

    #region Layers

    /// <summary>
    /// Base mesh layer meta path. Must always be specified at the moment.
    /// </summary>
    [Header("Layers")]
    [ResourceMan.ResManAsset("Prefabs/Track Layers/Base Meshes", ".prefab")]
    public string baseMesh;

    /// <summary>
    /// Decorations layer meta path. Optional.
    /// </summary>
    [ResourceMan.ResManAsset("Prefabs/Track Layers/Decorations", ".prefab")]
    public string decoration;

    /// <summary>
    /// BoostLayer meta path. Optional
    /// </summary>
    [ResourceMan.ResManAsset("Prefabs/Track Layers/BoostLayers", ".prefab")]
    public string boostLayer;

    /// <summary>
    /// LaneItemLayer meta path. Essential for collectables & general tracks
    /// </summary>
    [ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems", ".prefab")]
    public string laneitem;

    #endregion

	/// <summary>
	/// Reset all fields to NULL
	/// </summary>
	public void Clear() {
        baseMesh = decoration = boostLayer = laneitem = trackPrefabPath = null;
        themeContext = null;
        speed = kSpeedNotSet;
        // approxLength is also reset to -1.
        approxLength = kSpeedNotSet;
	}

    /// <summary>
    /// themeContext is copied by reference, so both items share it.
    /// </summary>
    public void CopyFrom (TrackQueueItem pItem) {
        themeContext = pItem.themeContext;

        speed = pItem.speed;
        approxLength = pItem.approxLength;
        trackPrefabPath = pItem.trackPrefabPath;

        baseMesh = pItem.baseMesh;
        decoration = pItem.decoration;
        boostLayer = pItem.boostLayer;
        laneitem = pItem.laneitem;
    }
}
