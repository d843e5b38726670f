using System;
using System.Linq;
using System.Collections.Generic;
using FullInspector;
using ResourceMan;
using UnityEngine;

[System.Serializable]
public class TrackLayerMeta
{
    [ResManAsset(ext = ".prefab")]
    public string                                       layerPath;
    public TrackLayer                                   layerPrefab;

    /// <summary>
    /// The largest iteration count of any cached track. It stays 0 until AddTrack runs, and then
    /// every requirement scaled by it is also 0.
    /// </summary>
    public int                                          maxLayerRepetition; // How many copies of a layer are loaded into memory at once.

    public DecorationLevel                              decorationLevel;
    public Dictionary<string, TrackLayerCache>          trackLayerCaches; // Track that this layer is cached against
    public Dictionary<string, TrackLayerMatrix.SkippedReason>     rejectedTrackReasons; // Track that this layer is cached against


    /// <summary>
    /// Cache of track data used to determine object counts.
    /// </summary>
    private ConfigCache[] configCaches;

    /// <summary>
    /// Requirements for asset counts per track.
    /// </summary>
    public Dictionary<string, int>                      assetCounts;

    /// <summary>
    /// Requirements for spawned objects counts.
    /// </summary>
    public Dictionary<Type, int>                        objectCounts; 

    #region Configuration Order

    private int[]                                       configOrder;
    private int                                         configOrderPos; // An index ticker to determine the next configuration to use.
    private System.Random                               random; // Random engine.

    #endregion

    /// <summary>
    /// configCaches has one entry per configuration, ignored ones included, so it can be indexed by
    /// configuration index. configOrder holds only the configurations that are not ignored.
    /// </summary>
    public void Initialise(string pLayerPath, TrackLayer pLayerPrefab, DecorationLevel pDecorationLevel, System.Random pRand)
    {
        decorationLevel = pDecorationLevel;
        trackLayerCaches = new Dictionary<string, TrackLayerCache>();
        rejectedTrackReasons = new Dictionary<string, TrackLayerMatrix.SkippedReason>();
        this.layerPath = pLayerPath;
        this.layerPrefab = pLayerPrefab;
        
        // Cache track object data so that it can be quickly retrieved per configuration
        configCaches = new ConfigCache[pLayerPrefab.configurationCount];

        var trackData = pLayerPrefab.GetAllTrackData(true);
        for (int r = 0; r < pLayerPrefab.configurationCount; ++r)
        {
            configCaches[r] = new ConfigCache();
            // Configuration r is selected through the mask 1 << r. For example, configuration 3
            // uses mask 8.
            configCaches[r].Set(layerPrefab, r, pDecorationLevel, trackData.Where((d) =>
            {
                // Only include datas that are active for this configuration
                return TrackLayer.IsTrackDataActive(d, 1 << r, pDecorationLevel);
            }).ToArray());
        }

        #region Configuration Order

        this.random = pRand;

        // Build list of all indices, removing ignored
        var configOrder = new List<int>();
        for (int c = 0; c < pLayerPrefab.configurationCount; ++c)
        {
            if (pLayerPrefab.GetConfiguration(c).ignore)
                continue;
            
            configOrder.Add(c);
        }

        // The position starts at 0 before the first shuffle, so ShuffleConfigOrder compares
        // against the first entry.
        this.configOrder = configOrder.ToArray();
        this.configOrderPos = 0;
        ShuffleConfigOrder();

        #endregion
    }

    public ConfigCache GetConfigCache(int pLayerConfigIdx)
    {
        return configCaches[pLayerConfigIdx];
    }

    /// <summary>
    /// Creates a new ordering of available configurations to use.
    /// </summary>
    public void ShuffleConfigOrder()
    {
        // Nothing to shuffle
        if (configOrder.Length <= 1)
            return;

        // Try not to allow the same config to appear twice in a row
        int currConfigIdx = configOrder[configOrderPos];
        
        // Shuffle the config order
        Random_Shuffle.Shuffle(random, configOrder);
        
        // Restart the dequeue so that we don't use the same config as before
        if (configOrder[configOrderPos] == currConfigIdx)
            DequeueConfigIdx();
    }

    /// <summary>
    /// Returns a random layer configuration. Returns -1 if no configurations are configured.
    /// By default this oscillates through the available configurations, so that successive calls return different configuration.
    /// </summary>
    /// <returns></returns>
    int DequeueConfigIdx()
    {
        // No configurations
        if (configOrder.Length == 0)
        {
            // An empty order returns -1 and leaves the position unchanged.
            return -1;
        }

        // Returns the entry at the current position, then advances and wraps. With 3 entries the
        // positions go 0, 1, 2, 0. ShuffleConfigOrder uses this to step past a repeat.
        int val = configOrderPos;
        configOrderPos = (configOrderPos + 1) % configOrder.Length; // Make sure to wrap at the configuration count.
        return configOrder[val];
    }

    /// <summary>
    /// Advances before reading, so the search starts after the current position. Each entry is
    /// tried once: with 3 entries at position 1, it checks positions 2, 0, then 1. Returns -1 when
    /// no configuration's speed range fits.
    /// </summary>
    public int DequeueConfigIdx(float pSpeed)
    {
        // Nothing to dequeue
        if(configOrder.Length == 0)
        {
            Debug.LogError(String.Format("[TrackBuilder] Expected layers to contain at least one configuration. Layer: {0}", layerPath), layerPrefab.gameObject);
            return -1;
        }

        // Try to dequeue a config that suits the current speed
        for (int n = 0; n < configOrder.Length; ++n)
        {
            configOrderPos = (configOrderPos + 1) % configOrder.Length; // Make sure to wrap at the configuration count.
            int configIdx = configOrder[configOrderPos];
            
            // Does the speed fit into this selected config?
            if (layerPrefab.GetConfiguration(configIdx).IsSpeedInRange(pSpeed))
                return configIdx;
        }

        Debug.LogError(String.Format("[TrackBuilder] Expected layers to contain a configuration for all speeds. Speed:{0} Layer: {1}", pSpeed, layerPath), layerPrefab.gameObject);
        return -1;
    }



    /// <summary>
    /// Resets the asset and object counts
    /// </summary>
    public void ResetCounts()
    {
        // Clear fields but don't delete them
        if (assetCounts != null)
            assetCounts.Clear();

        if (objectCounts != null)
            objectCounts.Clear();
    }

    /// <summary>
    /// Add throws on a duplicate track path, so callers check HasCacheForTrack first. Repetition
    /// only ever grows.
    /// </summary>
    public void AddTrack(string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance)
    {
        TrackLayerCache cache = new TrackLayerCache(layerPath, layerPrefab, pTrackPath, pTrackPrefab, pTrackInstance);
        trackLayerCaches.Add(pTrackPath, cache);
        this.maxLayerRepetition = Mathf.Max(maxLayerRepetition, cache.iterations);
    }
    /// <summary>
    /// New reasons are ORed into any already recorded for the track, so a track rejected in several
    /// sets keeps all of its reasons.
    /// </summary>
    public void AddRejectedTrack(string pTrackPath, TrackLayerMatrix.SkippedReason pReasons)
    {
        // Set new or modify existing
        if(rejectedTrackReasons.ContainsKey(pTrackPath))
        {
            rejectedTrackReasons[pTrackPath] |= pReasons;
        }
        else
        {
            rejectedTrackReasons.Add(pTrackPath, pReasons);
        }
    }

    /// <summary>
    /// Gets the track layer cache between this specific layer and a track
    /// </summary>
    /// <param name="pTrackPath"></param>
    /// <returns></returns>
    public bool TryGetTrackLayerCache(string pTrackPath, out TrackLayerCache pLayerCache, out TrackLayerMatrix.SkippedReason pPossibleFailiureReason)
    {
        // Found!
        if (trackLayerCaches.TryGetValue(pTrackPath, out pLayerCache))
        {
            // A found cache always reports no failure reason.
            pPossibleFailiureReason = 0;
            return true;
        }

        // Not found. Possibly failure reasons
        if(!rejectedTrackReasons.TryGetValue(pTrackPath, out pPossibleFailiureReason))
        {
            // The track was neither cached nor rejected, for example because it was never in an
            // enabled set.
            pPossibleFailiureReason = TrackLayerMatrix.SkippedReason.Unknown;
        }

        return false;
    }

    /// <summary>
    /// Replaces the dictionary with the result built from the current track caches. ResetCounts
    /// clears the dictionary this replaced.
    /// </summary>
    public void ConstructAssetCounts(DecorationLevel pLevel, float pMaxViewableDistance)
    {
        this.assetCounts = layerPrefab.ConstructAssetCounts(pLevel, trackLayerCaches, pMaxViewableDistance);
    }
    public void ConstructObjectCounts(DecorationLevel level, float pMaxObjectDistance)
    {
        this.objectCounts = layerPrefab.ConstructObjectCounts(level, trackLayerCaches, pMaxObjectDistance);
    }

    /// <summary>
    /// Has this layer been configured to be applied to this track class?
    /// </summary>
    /// <param name="pTrackPath"></param>
    /// <returns></returns>
    public bool HasCacheForTrack(string pTrackPath)
    {
        return trackLayerCaches.ContainsKey(pTrackPath);
    }


    /// <summary>
    /// Does this layer have any possibilities given the track categories that it supports and the
    /// track categories that are available?
    /// </summary>
    /// <param name="pTrackCatsRequire"></param>
    /// <param name="pTrackCatsExclude"></param>
    /// <returns></returns>
    public bool HasTracks(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude)
    {
        // A zero mask turns that filter off. Returns true if any cached track has at least one
        // required category and no excluded one. For example, with require A|B and exclude C, a
        // track tagged B passes but a track tagged B|C does not.
        bool hasTracks = false;
        foreach (var pair in trackLayerCaches)
        {
            TrackCategory trackCats = pair.Value.trackPrefab.categories;
            if ((pTrackCatsRequire == 0 || (trackCats & pTrackCatsRequire) != 0) &&
                (pTrackCatsExclude == 0 || (trackCats & pTrackCatsExclude) == 0))
            {
                hasTracks = true;
            }
        }

        return hasTracks;
    }

    #region Configuration Caching

    public class ConfigCache
    {
        public int                      configIdx { get; private set; } /// The layer configuration that these objects are associated with.
        public int                      configFlag { get { return 1 << configIdx; } } /// The layer configuration that these objects are associated with.
        public ITrackObjectData[]       orderedTrackObjectData { get; private set; } // Track objects that are valid for this particular track, in the order that they'd appear on the TrackLayer.
        public Dictionary<string, int[]> contiguousGroupIdxs { get; private set; } // Contains indices into orderedTrackObjectData per contiguous group.

        public void Set(TrackLayer pPrefab, int pConfigIdx, DecorationLevel pDecorationLevel, ITrackObjectData[] pOrderedTrackObjectData)
        {
            this.configIdx = pConfigIdx;

            this.orderedTrackObjectData = pOrderedTrackObjectData;

            // Store a record of the indices in the object array that correspond to each contiguous group
            contiguousGroupIdxs = new Dictionary<string, int[]>();
            // The first object of each group triggers a full scan that collects the group's
            // indices in order. For objects in groups X, Y, X, group X gets {0, 2}. Later members
            // are skipped because the key already exists.
            for (int o = 0; o < orderedTrackObjectData.Length; ++o)
            {
                ITrackObjectData obj = orderedTrackObjectData[o];
                
                // Ignore if object isn't in a contiguous group or if we've already set this up
                if (string.IsNullOrEmpty(obj.contiguousGroup) || contiguousGroupIdxs.ContainsKey(obj.contiguousGroup))
                    continue;

                var idxList = new List<int>();
                for (int i = 0; i < orderedTrackObjectData.Length; ++i)
                {
                    if (orderedTrackObjectData[i].contiguousGroup == obj.contiguousGroup)
                        idxList.Add(i);
                }
                contiguousGroupIdxs.Add(obj.contiguousGroup, idxList.ToArray());
            }
        }


        /// <summary>
        /// Retrieve sibling data per contiguous group if data is marked as contiguous
        /// </summary>
        public int[] GetDataIndexesForGroup(string pGroup)
        {
            // Returns null for a group name that was never recorded.
            int[] idxs;
            return contiguousGroupIdxs.TryGetValue(pGroup, out idxs) ? idxs : null;
        }
    }

    #endregion
}
