/*
 * Stores a grid of track sets against track layers, where each LayerEntry keeps one enabled flag
 * per TrackSetEntry, in the same order as trackSets. The track-set edit methods insert, remove or
 * swap the matching flag in every layer, so flag i always refers to trackSets[i], and
 * RunValidation throws when any layer's flag count differs from the track-set count.
 * FindLayerEntry builds a path-to-entry map on first use, and AddLayer clears that map so it is
 * rebuilt. GetTracksForLayer and GetTracksForAllLayers flatten the enabled sets into lists of
 * track paths.
 */
using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Matrix of TrackSets versus TrackLayers to define which layers are playable on which tracks.
/// </summary>
public class TrackLayerMatrixData : MonoBehaviour
    , ValidationUtility.IValidatable
{
    [Serializable]
    public class LayerEntry
    {
        [ResManAsset(folder = "Prefabs/Track Layers/", ext = ".prefab")]
        public string               trackLayerPath;
        /// <summary>
        /// When set, GetTracksForLayer returns an empty list for this layer whatever its enabled
        /// flags say.
        /// </summary>
        public bool                 ignoreLayer;
        /// <summary>
        /// Record for each track in the track set, indicating whether this layer is enabled for that track type.
        /// </summary>
        public List<bool>           enabled                     = new List<bool>();
    }

    [Serializable]
    public class TrackSetEntry
    {
        public string               name;
        [ResManAsset(folder = "Prefabs/Track Prefabs", ext = ".prefab")]
        public List<string>          tracks                     = new List<string>();
    }

    [HideInInspector]
    public List<TrackSetEntry>      trackSets                   = new List<TrackSetEntry>();

    [HideInInspector]
    public List<LayerEntry>         layers                      = new List<LayerEntry>();

    Dictionary<string, LayerEntry>  layersMap;
    

    public void AddTrackSet(TrackSetEntry pTrack)
    {
        // Appending is an insert at the end, so every layer also gets a new flag.
        InsertTrackSet(trackSets.Count, pTrack);
    }
    public void InsertTrackSet(int pIndex, TrackSetEntry pTrack)
    {
        trackSets.Insert(pIndex, pTrack);

        // The new set starts disabled for every existing layer, and later flags shift up one so
        // they stay aligned with their sets.
        for (int i = 0; i < layers.Count; ++i)
            layers[i].enabled.Insert(pIndex, false);
    }
    public void RemoveTrackSet(int pIndex)
    {
        trackSets.RemoveAt(pIndex);

        // Removing the same index from every layer keeps flags aligned; removing set 1 of 3 leaves
        // the flags of old sets 0 and 2 at indices 0 and 1.
        for (int i = 0; i < layers.Count; ++i)
            layers[i].enabled.RemoveAt(pIndex);
    }
    public void SwapTrackSet(int pIndexA, int pIndexB)
    {
        TrackSetEntry trackTemp = trackSets[pIndexA];
        trackSets[pIndexA] = trackSets[pIndexB];
        trackSets[pIndexB] = trackTemp;

        // Flags are swapped in step with the sets so each layer keeps its enabled state for the
        // same set.
        for (int i = 0; i < layers.Count; ++i)
        {
            LayerEntry entry = layers[i];
            bool enabledTemp = entry.enabled[pIndexA];
            entry.enabled[pIndexA] = entry.enabled[pIndexB];
            entry.enabled[pIndexB] = enabledTemp;
        }
    }

    
    public LayerEntry FindLayerEntry(string pTrackLayerPath)
    {
        if(layersMap == null)
        {
            layersMap = new Dictionary<string, LayerEntry>();
            // Dictionary.Add throws on a duplicate key, so each trackLayerPath must be unique for
            // the map to build.
            for(int i = 0; i < layers.Count; ++i)
                layersMap.Add(layers[i].trackLayerPath, layers[i]);
        }

        LayerEntry ret;
        return layersMap.TryGetValue(pTrackLayerPath, out ret) ? ret : null;
    }
    public void AddLayer(string pTrackLayerPath)
    {
        LayerEntry entry = new LayerEntry();
        entry.trackLayerPath = pTrackLayerPath;
        // The new layer gets one false flag per existing track set, so it starts enabled for none
        // of them.
        entry.enabled = new List<bool>(trackSets.Count);
        while (entry.enabled.Count < trackSets.Count)
            entry.enabled.Add(false);

        layers.Add(entry);
        // Clearing the map makes the next FindLayerEntry rebuild it with this entry included.
        layersMap = null;
    }
    public void RemoveLayer(LayerEntry entry)
    {
        layers.Remove(entry);
    }
    public List<string> GetTracksForLayer(string pLayerPath)
    {
        LayerEntry entry = FindLayerEntry(pLayerPath);
        var ret = new List<string>();

        if (entry.ignoreLayer)
            return ret;

        for (int t = 0; t < trackSets.Count; ++t)
        {
            TrackSetEntry setEntry = trackSets[t];
            if (!entry.enabled[t])
                continue;

            // Tracks are appended in set order; a track listed in two enabled sets appears twice.
            ret.AddRange(setEntry.tracks);
        }

        return ret;
    }
    public Dictionary<string, List<string>> GetTracksForAllLayers()
    {
        var ret = new Dictionary<string, List<string>>();
        for (int i = 0; i < layers.Count; ++i)
        {
            List<string> trackList = GetTracksForLayer(layers[i].trackLayerPath);
            ret.Add(layers[i].trackLayerPath, trackList);
        }

        return ret;
    }

    public void RunValidation()
    {
        ValidateEntryCount();
    }
    public void ValidateEntryCount()
    {
        if (this.layers == null)
            return;

        for (int i = 0; i < layers.Count; ++i)
        {
            // A count mismatch means the flags no longer line up with the sets, so the data is
            // rejected rather than read with shifted indices.
            if (layers[i].enabled.Count != trackSets.Count)
                throw new ValidationException("Track Set number(" + trackSets.Count + ") does not match Layer entry information (" + layers[i].enabled.Count + ")! Has SVN been merged? You will need to revert any merge, and re-apply your changes.", this.gameObject);
        }
    }
}
