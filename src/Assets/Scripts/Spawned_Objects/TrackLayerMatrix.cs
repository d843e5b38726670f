using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Pooled need for one asset path. maxInstances is the largest need of any single layer, and
/// layerInstanceMap keeps each layer's own need under its layer path.
/// </summary>
public class AssetRequirement
{
    public string                      assetPath;
    public int                         maxInstances;
    public Dictionary<string, int>     layerInstanceMap = new Dictionary<string, int>();
}
/// <summary>
/// Pooled need for one spawned object type, kept the same way as AssetRequirement.
/// </summary>
public class TypeRequirement
{
    public Type                        type;
    public int                         maxInstances;
    public Dictionary<string, int>     layerInstanceMap = new Dictionary<string, int>();
}


/*
    Defines a set of layer managers and a mapping of which layers may be hosted on which tracks.
*/
[Serializable]
public class TrackLayerMatrix : MonoBehaviour
{
    Transform _layerInstanceGroup = null;
    /// <summary>
    /// Found or created on first access and then deactivated. Layer instances parented here stay
    /// inactive in the hierarchy.
    /// </summary>
    public Transform layerInstanceGroup
    {
        get
        {
            if (_layerInstanceGroup == null)
            {
                _layerInstanceGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "Layer Instances Group");
                _layerInstanceGroup.gameObject.SetActive(false);
            }

            return _layerInstanceGroup;
        }
    }
    
    [HideInInspector]
    public List<TrackLayerMeta>                                 layerMetas;
    Dictionary<string, TrackLayerMeta>                          layerMetaDict;
    public DecorationLevel                                      level;

    public List<AssetRequirement>                               assetReqs;
    public List<TypeRequirement>                                objReqs;

    /// <summary>
    /// Rejected tracks and why there were rejected
    /// </summary>
    [System.Flags]
    public enum SkippedReason
    {
        /// <summary>
        /// Flags combine with |, so one track or layer can carry several reasons at once.
        /// </summary>
        IgnoredInMatrix = 1,
        NotEnabledForAnyMatrixTrackSets = 2,

        ValidTracksArentInTrackSet = 4,

        NoCompatibleTracks = 8,
        NoSimilarTrackLengths = 16,
        NoEnabledLayerConfigs = 32,
        NoRequiredThemesUsed = 64,
        AllThemeContextsExcluded = 128,

        /// <summary>
        /// Kept in a high bit apart from the other flags. It is reported when a track has neither a
        /// cache nor a recorded rejection.
        /// </summary>
        Unknown = 1 << 30
    };

    /// <summary>
    /// Add throws if two metas share a layer path. TryGetMeta and HasMeta depend on this
    /// dictionary, so they only work after SetData has run.
    /// </summary>
    void GenerateDictionaries()
    {
        layerMetaDict = new Dictionary<string, TrackLayerMeta>();
        for (int i = 0; i < layerMetas.Count; ++i)
            layerMetaDict.Add(layerMetas[i].layerPath, layerMetas[i]);
    }
    public bool TryGetMeta(string pLayerPath, out TrackLayerMeta pMeta)
    {
        return layerMetaDict.TryGetValue(pLayerPath, out pMeta);
    }
    public bool HasMeta(string pLayerPath)
    {
        return layerMetaDict.ContainsKey(pLayerPath);
    }


    /// <summary>
    /// Mix layers with tracks, producing a set of compatible configurations.
    /// </summary>
    public void SetData(IList<Context> pAllPossibleThemeContexts, TrackLayerMatrixData pData, Dictionary<string, TrackNodePool> pTrackPool, DecorationLevel pDecorationLevel)
    {
        // Replaces any earlier metas. Only layers that end up with at least one cached track are
        // kept.
        layerMetas = new List<TrackLayerMeta>(pData.layers.Count);

        // Create instances of layers and make them compatible with tracks.
        for (int i = 0; i < pData.layers.Count; ++i)
        {
            TrackLayerMatrixData.LayerEntry layerEntry = pData.layers[i];

            // Retrieve the TrackLayer prefab and try to instantiate an instance of it.
            TrackLayer layerPrefab = ResMan.Instance.LoadObject<TrackLayer>(layerEntry.trackLayerPath);
            // A layer that fails to load is logged and gets no meta at all.
            if(layerPrefab == null)
            {
                UnityEngine.Debug.LogError("ResMan Unable to load TrackLayer: " + layerEntry.trackLayerPath + " from any of these themes: " + ResMan.Instance.currentContext + " in TrackLayerMatrixData:" + pData.name, pData.gameObject);
                continue;
            }

            // Validate
            try
            {
                // Validation failures are only logged. The layer is still instantiated and matched
                // against tracks.
                layerPrefab.RunValidation();
            }
            catch (ValidationException e)
            {
                Debug.LogException(e, e.sourceObject);
            }

            TrackLayer layerInstance = (GameObject.Instantiate(layerPrefab.gameObject) as GameObject).GetComponent<TrackLayer>();
            layerInstance.MirrorConfigs();    // HACK: Ensures that any mirrored configs are generated for every possible track.
            layerInstance.transform.parent = layerInstanceGroup;

            // Set up data needed for matching this layer to tracks in the layer pool.
            TrackLayerMeta meta = new TrackLayerMeta();
            // Each meta gets its own generator, seeded from Unity's random, so each layer's
            // configuration order is shuffled independently.
            meta.Initialise(layerEntry.trackLayerPath, layerInstance, pDecorationLevel, new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue)));

            // Determine why this layer can't be used.
            SkippedReason skippedReasons = (SkippedReason)0;
            

            // The flag is set only when every context excludes the layer. With an empty context
            // list the count is 0, which equals the list size, so the flag is set.
            if (layerPrefab.HasAnyThemeExclusions())
            {
                int numThemesWhereExcluded = 0;
                for (int t = 0; t < pAllPossibleThemeContexts.Count; ++t)
                {
                    bool isDisabled = layerPrefab.HasExcludedTheme(pAllPossibleThemeContexts[t]);

                    if (isDisabled)
                        ++numThemesWhereExcluded;
                }

                if (numThemesWhereExcluded == pAllPossibleThemeContexts.Count)
                    skippedReasons |= SkippedReason.AllThemeContextsExcluded;
            }

            // A layer with theme requirements is flagged when none of the contexts is required. An
            // empty context list also leaves the count at 0 and sets this flag.
            if (layerPrefab.HasAnyThemeRequirements())
            {
                int numThemesWhereUsed = 0;
                for (int t = 0; t < pAllPossibleThemeContexts.Count; ++t)
                {
                    bool requiresTheme = layerPrefab.HasRequiredTheme(pAllPossibleThemeContexts[t]);

                    if (requiresTheme)
                        ++numThemesWhereUsed;
                }

                if (numThemesWhereUsed == 0)
                    skippedReasons |= SkippedReason.NoRequiredThemesUsed;
            }

            if (layerEntry.ignoreLayer)
                skippedReasons |= SkippedReason.IgnoredInMatrix;

            // The remaining checks run only while no reason has been found. A flagged layer never
            // gets caches, so it is dropped below.
            if (skippedReasons == 0)
            {
                // Skip layers that have no enabled configurations
                skippedReasons |= SkippedReason.NoEnabledLayerConfigs;
                // The flag is set up front and cleared by the first configuration that is not
                // ignored.
                for (int j = 0; j < layerInstance.configurationCount; ++j)
                {
                    if (!layerInstance.GetConfiguration(j).ignore)
                    {
                        skippedReasons &= ~SkippedReason.NoEnabledLayerConfigs;
                        break;
                    }
                }

                if (skippedReasons == 0)
                {
                    // enabled is indexed by track set position, so its count must match
                    // pData.trackSets. The flag is cleared once any set is enabled.
                    skippedReasons |= SkippedReason.NotEnabledForAnyMatrixTrackSets;
                    for (int s = 0; s < pData.trackSets.Count; ++s)
                    {
                        // Skip layers that aren't enabled
                        if (!layerEntry.enabled[s])
                            continue;

                        skippedReasons &= ~SkippedReason.NotEnabledForAnyMatrixTrackSets; // Clear flag
                        TrackLayerMatrixData.TrackSetEntry trackSetEntry = pData.trackSets[s];

                        // Cache out data for every track this _could_ be mixed with for quick access later.
                        for (int t = 0; t < trackSetEntry.tracks.Count; ++t)
                        {
                            // Ignore tracks that aren't part of this layer matrix
                            // Covers rare but annoying situations where tracks are missing from sets.
                            TrackNodePool trackNodePool;
                            // Tracks named in a set but absent from the pool are recorded as
                            // rejected, and the loop moves on to the next track.
                            if (!pTrackPool.TryGetValue(trackSetEntry.tracks[t], out trackNodePool))
                            {
                                // HACK: This track doesn't appear to exist in this context.
                                skippedReasons |= SkippedReason.ValidTracksArentInTrackSet;
                                meta.AddRejectedTrack(trackSetEntry.tracks[t], skippedReasons);
                                continue;
                            }

                            skippedReasons &= ~SkippedReason.ValidTracksArentInTrackSet;
                            // The instance returned by Peek is used for the compatibility and
                            // length checks and is stored in the cache.
                            TrackNode trackNode = trackNodePool.Peek();

                            if (!meta.layerPrefab.IsTrackCompatible(trackNode.trackInstance))
                            {
                                // Incompatible layer and track!
                                meta.AddRejectedTrack(trackSetEntry.tracks[t], skippedReasons);
                                skippedReasons |= SkippedReason.NoCompatibleTracks;
                                continue;
                            }

                            skippedReasons &= ~SkippedReason.NoCompatibleTracks;

                            // Reject dynamic layers in tracks that are possibly incompatible (track is shorter than the layer)
                            DynamicTrack dynTrack = trackNode.trackInstance as DynamicTrack;
                            if (dynTrack != null && meta.layerPrefab.dynamicFillMode == DeformToSpline.Mode.OnceNoScale)
                            {
                                // Only applies to OnceNoScale layers on dynamic tracks. The
                                // allowed difference is 10% of the layer length: with
                                // dynamicLength 100, paths from 90 to 110 pass and 115 is
                                // rejected.
                                if (Mathf.Abs(dynTrack.dynamicPath.Length - meta.layerPrefab.dynamicLength) > meta.layerPrefab.dynamicLength * 0.1f)
                                {
                                    meta.AddRejectedTrack(trackSetEntry.tracks[t], skippedReasons);
                                    skippedReasons |= SkippedReason.NoSimilarTrackLengths;
                                    continue;
                                }
                            }

                            skippedReasons &= ~SkippedReason.NoSimilarTrackLengths; // Clear flag

                            // A track can appear in more than one enabled set. Only the first
                            // occurrence adds a cache, because AddTrack's Add throws on a
                            // duplicate path.
                            if (!meta.HasCacheForTrack(trackSetEntry.tracks[t]))
                            {
                                // Stand back and watch the magic happen!!!
                                meta.AddTrack(trackSetEntry.tracks[t], trackNodePool.trackPrefab, (trackNode.trackInstance as TrackBase));
                            }
                        }
                    }
                }
            }

            // Layers with no cached tracks are dropped, so the dictionary built next lists only
            // usable layers.
            if (meta.trackLayerCaches.Count != 0)
                layerMetas.Add(meta);
        }

        GenerateDictionaries();
    }

    /// <summary>
    /// Runs tag validation on all entries for a given theme
    /// </summary>
    /// <param name="pTheme"></param>
    public void ValidateForTheme(Context pTheme)
    {
        for (int i = 0; i < layerMetas.Count; ++i)
        {
            layerMetas[i].layerPrefab.ValidateForThemes(new Context[] { pTheme });
        }
    }


    /// <summary>
    /// Finds the layer meta for the given layer path, or null if there is none.
    /// </summary>
    /// <param name="pLayerPath"></param>
    /// <returns></returns>
    public TrackLayerMeta FindLayerEntry(string pLayerPath)
    {
        // Linear scan over layerMetas. Unlike TryGetMeta, it does not need the dictionary built by
        // SetData.
        for (int l = 0; l < layerMetas.Count; ++l)
        {
            if (layerMetas[l].layerPath == pLayerPath)
                return layerMetas[l];
        }

        return null;
    }


    /// <summary>
    /// Reset all layer meta counters so another run can occur
    /// </summary>
    public void ResetPoolRequirements()
    {
        for (int l = 0; l < layerMetas.Count; ++l)
        {
            layerMetas[l].ResetCounts();
        }
    }
    
    /// <summary>
    /// Asynchronously build asset counts for all local layers
    /// </summary>
    public IEnumerator BuildPoolRequirements(DecorationLevel pLevel, float pMaxViewableDistance, float pMaxObjectDistance, YieldTimer pYieldTimer, System.Action<float> pOnProgressReport = null)
    {
        // Runs as a coroutine. assetReqs and objReqs are replaced only after every layer is
        // processed, so until then they hold the previous run's lists.
        this.level = pLevel;

        var assetDict = new Dictionary<string, AssetRequirement>();
        var objDict = new Dictionary<Type, TypeRequirement>();

        for (int l = 0; l < layerMetas.Count; ++l)
        {
            TrackLayerMeta meta = layerMetas[l];

            // Asset are cached just blocker prefabs at this point
            meta.ConstructAssetCounts(pLevel, pMaxViewableDistance);

            // Object are anything that needs to be spawned by
            meta.ConstructObjectCounts(pLevel, pMaxObjectDistance);
            
            foreach (var pair in meta.assetCounts)
            {
                // case 1: We encounter an asset that was not seen in another layer, in which case we create an entry.
                // case 2: We encounter an asset that was seen in another layer, but that layer doesn't need as much of the asset as this one, in which case we increase the maximum requirement.
                // case 3: The requirement is lower than the maximum requirement generated by another layer.

                string assetPath = pair.Key;
                // A layer's need is its per-copy count times the copies it may have loaded at
                // once. For example, 3 instances per copy with maxLayerRepetition 4 gives 12.
                int requirement = pair.Value * meta.maxLayerRepetition;
                
                AssetRequirement assetReq;
                if (!assetDict.TryGetValue(assetPath, out assetReq))
                {
                    assetReq = new AssetRequirement();
                    assetReq.assetPath = assetPath;
                    assetDict.Add(assetPath, assetReq);
                }

                // Add throws if two metas share a layer path. maxInstances takes the largest
                // single layer's need: layers needing 12 and 5 give 12, not 17.
                assetReq.layerInstanceMap.Add(meta.layerPath, requirement);
                assetReq.maxInstances = Mathf.Max(assetReq.maxInstances, requirement);
            }

            foreach(var pair in meta.objectCounts)
            {
                Type requirementType = pair.Key;
                // Scaled by maxLayerRepetition the same way as asset counts.
                int requirement = pair.Value * meta.maxLayerRepetition;

                TypeRequirement typeReq;
                if(!objDict.TryGetValue(requirementType, out typeReq))
                {
                    typeReq = new TypeRequirement();
                    typeReq.type = requirementType;
                    objDict.Add(requirementType, typeReq);
                }

                typeReq.layerInstanceMap.Add(meta.layerPath, requirement);
                typeReq.maxInstances = Mathf.Max(typeReq.maxInstances, requirement);
            }

            // Reported before the count advances, so the last report is (n-1)/n and never reaches
            // 1.
            if (pOnProgressReport != null)
                pOnProgressReport(((float)l) / ((float)layerMetas.Count));

            // Spreads the work over frames once the timer's budget is spent.
            if (pYieldTimer.ShouldYield())
            {
                yield return null;
                pYieldTimer.ResumedFromYield();
            }
        }

        assetReqs = new List<AssetRequirement>(assetDict.Values);
        objReqs = new List<TypeRequirement>(objDict.Values);
    }


    /// <summary>
    /// Combine multiple pool requirement sets in a way that takes into the possibility that
    /// some instances may exist on screen at any given time.
    /// </summary>
    /// <param name="matrices"></param>
    /// <returns></returns>
    static public Dictionary<string, AssetRequirement> CombineAssetRequirements(IList<TrackLayerMatrix> matrices)
    {
        // Needs assetReqs from a finished BuildPoolRequirements on every matrix. Across matrices
        // the maxima are summed rather than maxed: 12 in one matrix and 5 in another give 17. The
        // combined entries leave layerInstanceMap empty.
        var assetDict = new Dictionary<string, AssetRequirement>();

        for (int a = 0; a < matrices.Count; ++a)
        {
            for (int i = 0; i < matrices[a].assetReqs.Count; ++i)
            {
                AssetRequirement req = matrices[a].assetReqs[i];

                AssetRequirement requirement;
                if (!assetDict.TryGetValue(req.assetPath, out requirement))
                {
                    requirement = new AssetRequirement();
                    requirement.assetPath = req.assetPath;
                    assetDict.Add(req.assetPath, requirement);
                }

                requirement.maxInstances += req.maxInstances;
            }
        }

        return assetDict;
    }
    static public Dictionary<Type, TypeRequirement> CombineTypeRequirements(IList<TrackLayerMatrix> matrices)
    {
        // Combined the same way as CombineAssetRequirements: per-type maxima are summed across
        // matrices.
        var objDict = new Dictionary<Type, TypeRequirement>();

        for (int a = 0; a < matrices.Count; ++a)
        {
            for (int i = 0; i < matrices[a].objReqs.Count; ++i)
            {
                TypeRequirement req = matrices[a].objReqs[i];

                TypeRequirement requirement;
                if (!objDict.TryGetValue(req.type, out requirement))
                {
                    requirement = new TypeRequirement();
                    requirement.type = req.type;
                    objDict.Add(req.type, requirement);
                }

                requirement.maxInstances += req.maxInstances;
            }
        }

        return objDict;
    }
}
