using UnityEngine;
using FullInspector;
using ResourceMan;

/// <summary>
/// Contains data for the TrackBuilder.
/// </summary>
public class TrackBuilderData : MonoBehaviour
    , ValidationUtility.IValidatable
{
    
    /// <summary>
    /// All possible tracks that can be played.
    /// </summary>
    public TrackSet                 trackSet;
    /// <summary>
    /// Each path names a layer matrix prefab; the attribute limits it to the ".layermatrix.prefab"
    /// extension.
    /// </summary>
    [ResManAsset(ext = ".layermatrix.prefab")]
    public string                   laneitemMatrixPath;
    [ResManAsset(ext = ".layermatrix.prefab")]
    public string                   boostLayerMatrixPath;
    [ResManAsset(ext = ".layermatrix.prefab")]
    public string                   baseMeshMatrixPath;
    [ResManAsset(ext = ".layermatrix.prefab")]
    public string                   decorationMatrixPath;

    /// <summary>
    /// Expects trackSet to be assigned. Throws on the first entry whose prefab path is null or
    /// empty and reports that entry's index, so entries after it are not checked.
    /// </summary>
    public void RunValidation()
    {
        // Ensure no Track entries are empty
        for (int i = 0; i < trackSet.entries.Count; ++i)
        {
            if (string.IsNullOrEmpty(trackSet.entries[i].trackPrefabPath))
                throw new ValidationException("Empty Track Prefab in set:" + trackSet.name + " entry:" + i, trackSet.gameObject);
        }
    }

    /// <summary>
    /// Distance ahead of the player that new tracks should be spawned.
    /// </summary>
    public int                      trackNodesAhead                = 2;

    /// <summary>
    /// The number of tracks behind or forward of the player that should be kept as references
    /// </summary>
    public int                      trackNodesBehind               = 1;
}
