/*
 * Builds a run of TrackQueueItem entries for one theme context by matching lane-item, base-mesh,
 * decoration and boost layers against track and layer category filters. EnqueueTracks first maps
 * which track paths have usable lane-item and base-mesh layers, merges those maps according to the
 * required layer types, then either walks a shuffled list of filtered lane-item layers or draws
 * random tracks, pushing entries until a length or count target is met. A second pass fills in
 * base mesh, decoration and boost layer paths for the pushed entries, once per distinct track
 * path. All passes reuse scratch lists and dictionaries held by the instance, so one call must
 * finish before another starts, and inUse is raised for the duration. When filtering leaves
 * nothing, CompileRejections turns the per-layer rejection flags recorded by PopulateMetaList into
 * a log report.
 */
using System.Collections.Generic;
using System.Text;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Every collection held below is sized once in the constructor and cleared at the start of the
/// step that uses it, so repeated EnqueueTracks calls reuse the same storage.
/// </summary>
public class QueueConstructor
{
    /// <summary>
    /// Bit flags for the layer kinds a track can be reached through; a stored value of LaneItems |
    /// BaseMeshes (3) means both kinds are available for a track path, and as a required-layers
    /// argument 0 means neither kind is demanded.
    /// </summary>
    [System.Flags]
    public enum LayerType
    {
        LaneItems = 1,
        BaseMeshes = 2
    }
    
    /// <summary>
    /// Mask tested bit by bit against the report flags below; Any sets every bit of the low 16, so
    /// all reports fire. IgnoreLaneItemsDuplicate is Any with the LaneItemsRepeated bit (4)
    /// cleared, i.e. 0xFFFB, which keeps the no-lane-items and no-tracks reports but silences the
    /// repeat report.
    /// </summary>
    [System.Flags]
    public enum ErrorReport
    {
        Any = 0xFFFF,
        IgnoreLaneItemsDuplicate = Any & ~LaneItemsRepeated,
        /// <summary>
        /// Same value as IgnoreLaneItemsDuplicate, so either name suppresses only the repeated
        /// lane-item report.
        /// </summary>
        IgnoreTimedLaneItemsDuplicateError = IgnoreLaneItemsDuplicate,
        NoLaneItemsAvailable = 1,
        NoTracksAvailable = 1 << 1,
        LaneItemsRepeated = 1 << 2
    }

    /// <summary>
    /// True while EnqueueTracks runs and lowered before each of its return statements, which shows
    /// whether this instance's shared scratch state is in use.
    /// </summary>
    public bool inUse
    {
        get; private set;
    }
    
    /// <summary>
    /// Reasons a layer meta was dropped by PopulateMetaList, OR'd together per meta, with 0 meaning
    /// accepted. CompileRejections prints the combined value, which the Flags attribute renders as
    /// a comma-separated list of names.
    /// </summary>
    [System.FlagsAttribute]
    private enum LayerRejection
    {
        LayerCategoryRequirementsNotMet = 1,
        LayerCategoryExcluded = 1 << 1,

        /// <summary>
        /// Set only when a track path restriction is given and the layer holds no cache for that
        /// path.
        /// </summary>
        NoCacheForSpecifiedTrackPath = 1 << 4,
        
        LayerPathDidNotMatchSpec = 1 << 5,
        
        /// <summary>
        /// Track-level flags are set only for metas that passed the layer and theme checks, from
        /// one scan over all of the meta's caches.
        /// </summary>
        TrackCategoryRequirementsNotMet = 1 << 6,
        TrackCategoriesExcluded = 1 << 7,
        TracksNotInAvailableList = 1 << 8,
        
        /// <summary>
        /// Theme flags are evaluated only for metas that passed every layer-level check, so a meta
        /// rejected earlier never carries them.
        /// </summary>
        ThemeExcluded = 1 << 9,
        NoRequiredTheme = 1 << 10,
    }
    
    /// <summary>
    /// Accepted metas from the latest PopulateMetaList call, later shuffled in place. Every
    /// filtering pass overwrites it, so its contents hold only until the next pass.
    /// </summary>
    private List<TrackLayerMeta> metaListScratch;
    /// <summary>
    /// One entry per input meta of the latest PopulateMetaList call, index-aligned with that input
    /// list rather than with metaListScratch; CompileRejections relies on that alignment.
    /// </summary>
    private List<LayerRejection> metaListRejectionScratch;
    
    /// <summary>
    /// Track path to the layer kinds usable for it after merging the two maps below by the required
    /// layer types; its keys are the tracks EnqueueTracks may choose.
    /// </summary>
    private Dictionary<string, LayerType> combinedTrackAvailability;
    /// <summary>
    /// Track paths reachable through at least one filtered lane-item layer, each mapped to
    /// LaneItems.
    /// </summary>
    private Dictionary<string, LayerType> laneitemTrackAvailability;
    /// <summary>
    /// Track paths reachable through at least one filtered base-mesh layer of the theme, each
    /// mapped to BaseMeshes.
    /// </summary>
    private Dictionary<string, LayerType> basemeshTrackAvailability;
    /// <summary>
    /// Rebuilt on each lane-item iteration from the current layer's caches whose key is in
    /// combinedTrackAvailability; the random track pick draws from it.
    /// </summary>
    private List<TrackLayerCache> trackLayerCacheAvailability;

    /// <summary>
    /// Used as a set of track paths whose base mesh, decoration and boost layers have already been
    /// assigned in the second pass; the int value is never read.
    /// </summary>
    private Dictionary<string, int> tracksAddedScratch;

    /// <summary>
    /// pMaxScratchSize only sets initial capacities, and the collections still grow if more metas
    /// or track paths arrive. The dictionaries get twice that capacity, e.g. 64 entries for a size
    /// of 32.
    /// </summary>
    public QueueConstructor(int pMaxScratchSize)
    {
        metaListScratch = new List<TrackLayerMeta>(pMaxScratchSize);
        metaListRejectionScratch = new List<LayerRejection>(pMaxScratchSize);
        
        trackLayerCacheAvailability = new List<TrackLayerCache>(pMaxScratchSize);

        combinedTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        laneitemTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        basemeshTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        tracksAddedScratch = new Dictionary<string, int>(pMaxScratchSize * 2);
    }

    /// <summary>
    /// Filters pMetaList into pScratch and appends exactly one rejection entry per input meta, in
    /// input order. Checks run in tiers: layer categories, path substring and track-cache
    /// restriction first; theme exclusion and requirement only if all of those pass; track
    /// categories and availability only if the theme passes. A meta is kept only when its
    /// accumulated flags are 0, and optional arguments left at their defaults disable their checks.
    /// </summary>
    private static void PopulateMetaList(ref List<TrackLayerMeta> pScratch, ref List<LayerRejection> pMetaListRejections, IList<TrackLayerMeta> pMetaList, Context pThemeContext, LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude, TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude, LayerType pLayersRequired = 0, IDictionary<string, LayerType> pTrackAvailability = null, string pRestrictToTrackPath = null, string pLayerPathContains = null)
    {
        pScratch.Clear();
        pMetaListRejections.Clear();

        int metaCount = pMetaList.Count;
        for (int i = 0; i < metaCount;i++)
        {
            pMetaListRejections.Add(0);
            TrackLayerMeta meta = pMetaList[i];

            // Layer categories must contain every required bit: with require A|B, a layer flagged
            // only A fails, while one flagged A|B|C passes.
            bool laneCategoryRequirementsMatch = true;
            if (pLayerCatsRequire != LayerCategory.None && (pLayerCatsRequire & meta.layerPrefab.categoryFlags) != pLayerCatsRequire)
            {
                laneCategoryRequirementsMatch = false;
                pMetaListRejections[i] |= LayerRejection.LayerCategoryRequirementsNotMet;
            }

            bool laneCategoryExcludeMatch = true;
            // Exclusion rejects on any shared bit, so a single excluded category is enough.
            if (pLayerCatsExclude != LayerCategory.None && (pLayerCatsExclude & meta.layerPrefab.categoryFlags) != 0)
            {
                laneCategoryExcludeMatch = false;
                pMetaListRejections[i] |= LayerRejection.LayerCategoryExcluded;
            }

            bool nameMatch = true;
            // Plain substring test on the layer path; null disables it, and an empty string
            // matches every path.
            if (pLayerPathContains != null && !meta.layerPath.Contains(pLayerPathContains))
            {
                nameMatch = false;
                pMetaListRejections[i] |= LayerRejection.LayerPathDidNotMatchSpec;
            }

            bool hasCacheForTrack = true;
            // Both null and empty skip this restriction; otherwise the meta must hold a cache for
            // that exact track path.
            if (!string.IsNullOrEmpty(pRestrictToTrackPath) && !meta.HasCacheForTrack(pRestrictToTrackPath))
            {
                hasCacheForTrack = false;
                pMetaListRejections[i] |= LayerRejection.NoCacheForSpecifiedTrackPath;
            }

            if (laneCategoryRequirementsMatch && laneCategoryExcludeMatch && nameMatch && hasCacheForTrack)
            {
                // Both theme tests run, so a meta can carry both theme flags at once.
                bool themeMatch = true;
                
                if (meta.layerPrefab.HasExcludedTheme(pThemeContext))
                {
                    themeMatch = false;
                    pMetaListRejections[i] |= LayerRejection.ThemeExcluded;
                }
                
                if (meta.layerPrefab.HasRequiredTheme(pThemeContext) == false)
                {
                    themeMatch = false;
                    pMetaListRejections[i] |= LayerRejection.NoRequiredTheme;
                }
                
                if (themeMatch)
                {
                    // These start false and become true as soon as any one cache satisfies them,
                    // so a meta passes a track test when at least one of its tracks does.
                    bool trackCategoryRequirementsMatch = false;
                    bool trackCategoryExcludeMatch = false;
                    bool trackAvailabilityHasRequiredLayer = false;

                    var layerCacheEnumerator = meta.trackLayerCaches.GetEnumerator();
                    while (layerCacheEnumerator.MoveNext())
                    {
                        var cache = layerCacheEnumerator.Current;
                        TrackCategory cacheTrackCategory = cache.Value.trackPrefab.categories;
                        string cacheTrackPath = cache.Value.trackPrefabPath;

                        // Unlike layer categories, a track meets the requirement when it shares
                        // any required bit: require A|B is met by a cache whose track is
                        // categorized only B.
                        if ((pTrackCatsRequire & cacheTrackCategory) != 0)
                        {
                            trackCategoryRequirementsMatch = true;
                        }

                        // A cache counts here when its track has none of the excluded categories;
                        // one such cache is enough even if the meta's other tracks are excluded.
                        if (pTrackCatsExclude != 0)
                        {
                            if ((pTrackCatsExclude & cacheTrackCategory) == 0)
                            {
                                trackCategoryExcludeMatch = true;
                            }
                        }

                        if (pTrackAvailability != null)
                        {
                            // The track must be in the availability map and its flags must share a
                            // bit with pLayersRequired: with LaneItems required, a track mapped
                            // only to BaseMeshes does not count.
                            if (pTrackAvailability.TryGetValue(cacheTrackPath, out LayerType foundLayerType))
                            {
                                if ((pLayersRequired & foundLayerType) != 0)
                                {
                                    trackAvailabilityHasRequiredLayer = true;
                                }
                            }
                        }
                    }
                    
                    // The scan results are applied only when the matching filter was supplied, so
                    // zero or null filter arguments never reject a meta.
                    if (pTrackCatsRequire != 0 && !trackCategoryRequirementsMatch)
                    {
                        pMetaListRejections[i] |= LayerRejection.TrackCategoryRequirementsNotMet;
                    }

                    if (pTrackCatsExclude != 0 && !trackCategoryExcludeMatch)
                    {
                        pMetaListRejections[i] |= LayerRejection.TrackCategoriesExcluded;
                    }

                    if (pTrackAvailability != null && pLayersRequired != 0 && !trackAvailabilityHasRequiredLayer)
                    {
                        pMetaListRejections[i] |= LayerRejection.TracksNotInAvailableList;
                    }

                    // Only metas with no flag from any tier reach the output list.
                    if (pMetaListRejections[i] == 0)
                    {
                        pScratch.Add(meta);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Adds to pTrackDict every track path reachable from a meta that passes the layer category and
    /// path filters, through a cache whose track passes the track category filters, OR-ing
    /// pFlagToSet into any value already stored. The dictionary is not cleared here, so callers
    /// clear it when a fresh map is wanted. Theme filters play no part at this stage;
    /// PopulateMetaList applies them later.
    /// </summary>
    private void ConstructTrackAvailabilityList(ref Dictionary<string, LayerType> pTrackDict, IList<TrackLayerMeta> pLayerMeta, LayerType pFlagToSet, LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude, TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude, string pLayerPathContains = null)
    {
        for (int i = 0; i < pLayerMeta.Count;i ++)
        {
            TrackLayerMeta meta = pLayerMeta[i];
            
            if (meta.layerPrefab.MeetsLayerRequirements(pLayerCatsRequire, pLayerCatsExclude))
            {
                if (pLayerPathContains == null || meta.layerPath.Contains(pLayerPathContains))
                {
                    var layerCacheEnumerator = meta.trackLayerCaches.GetEnumerator();
                    while (layerCacheEnumerator.MoveNext())
                    {
                        if (layerCacheEnumerator.Current.Value.trackPrefab.MeetsTrackRequirements(pTrackCatsRequire, pTrackCatsExclude))
                        {
                            string trackPath = layerCacheEnumerator.Current.Value.trackPrefabPath;
                            
                            // An existing entry keeps its bits: a path already mapped to LaneItems
                            // that is reached again with BaseMeshes becomes LaneItems | BaseMeshes
                            // (3).
                            if (pTrackDict.TryGetValue(trackPath, out LayerType existing) == false)
                            {
                                pTrackDict.Add(trackPath, pFlagToSet);
                            }
                            else
                            {
                                pTrackDict[trackPath] = existing | pFlagToSet;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unpacks the criteria object into the full overload, passing the length and count targets
    /// through unchanged, and returns that overload's total length.
    /// </summary>
    public float EnqueueTracks(ref TrackQueue pQueue, ref int pTracksAdded, System.Random pRandom, TrackBuilder pBuilder, Context pThemeContext, EndlessTrackCriteriaData pCriteriaData, float pQueueTargetLength = -1f, int pQueueTargetCount = -1)
    {
        return EnqueueTracks(ref pQueue, ref pTracksAdded, pRandom, pBuilder, pThemeContext, pQueueTargetLength, pQueueTargetCount, pCriteriaData.trackCatsRequire, pCriteriaData.trackCatsExclude, pCriteriaData.layersRequired, pCriteriaData.laneItemsRequire, pCriteriaData.laneItemsExclude, pCriteriaData.baseMeshesRequire, pCriteriaData.baseMeshesExclude, pCriteriaData.decorationsRequire, pCriteriaData.decorationsExclude, pCriteriaData.boostLayerRequire, pCriteriaData.boostLayerExclude, pCriteriaData.laneItemPathContains, pCriteriaData.baseMeshPathContains, pCriteriaData.errorReporting);
    }
    
    /// <summary>
    /// Appends entries to pQueue for one theme context, adds their count to pTracksAdded and
    /// returns their summed approximate length. A target of -1 means no limit; the fill stops at
    /// whichever given target is met first, or at a cap of about a thousand iterations. Returns 0
    /// with an error log when the theme has no built matrices, no track survives the availability
    /// merge, no lane-item layer survives filtering, or a required base mesh is missing for a
    /// chosen track.
    /// </summary>
    public float EnqueueTracks(ref TrackQueue pQueue, ref int pTracksAdded, System.Random pRandom, TrackBuilder pBuilder, Context pThemeContext, float pQueueTargetLength = -1f, int pQueueTargetCount = -1, TrackCategory pTrackCatsRequire = 0, TrackCategory pTrackCatsExclude = 0, LayerType pLayersRequired = 0, LayerCategory pLaneItemsRequire = LayerCategory.None, LayerCategory pLaneItemsExclude = LayerCategory.None, LayerCategory pBaseMeshesRequire = LayerCategory.None, LayerCategory pBaseMeshesExclude = LayerCategory.None, LayerCategory pDecorationsRequire = LayerCategory.None, LayerCategory pDecorationsExclude = LayerCategory.None, LayerCategory pBoostLayerRequire = LayerCategory.None, LayerCategory pBoostLayerExclude = LayerCategory.None, string pLaneItemPathContains = null, string pBaseMeshPathContains = null, ErrorReport pErrorReporting = ErrorReport.Any)
    {
        // Raised first so the flag covers the whole call; each early return below lowers it again.
        inUse = true;

        // Base meshes and decorations come from these theme-specific matrices, while lane items
        // and boost layers come from the builder's own matrices, so a missing theme entry ends the
        // call before any scratch state changes.
        if (!pBuilder.themedLayerMatrices.TryGetValue(pThemeContext, out TrackBuilder.ThemedLayerMatrices themedLayerMatrices))
        {
            Debug.LogError($"TrackBuilder needs theme context:{pThemeContext} building as builder.themedLayerMatrices does not have anything built/loaded");
            inUse = false;
            return 0f;
        }
        
        // Both maps are cleared on every call because ConstructTrackAvailabilityList only adds to
        // them.
        laneitemTrackAvailability.Clear();
        basemeshTrackAvailability.Clear();

        ConstructTrackAvailabilityList(ref laneitemTrackAvailability, pBuilder.laneItemMatrix.layerMetas, LayerType.LaneItems, pLaneItemsRequire, pLaneItemsExclude, pTrackCatsRequire, pTrackCatsExclude, pLaneItemPathContains);
        ConstructTrackAvailabilityList(ref basemeshTrackAvailability, themedLayerMatrices.baseMesh.layerMetas, LayerType.BaseMeshes, pBaseMeshesRequire, pBaseMeshesExclude, pTrackCatsRequire, pTrackCatsExclude, pBaseMeshPathContains);

        // Merges the two maps. Requiring BaseMeshes keeps only lane-item tracks that also have a
        // base mesh, and requiring LaneItems does the reverse, so requiring both gives the
        // intersection and requiring neither the union. Example: lane items reach T1 and T2, base
        // meshes reach T2 and T3; requiring both yields only T2 mapped to 3, requiring neither
        // yields T1=1, T2=3, T3=2.
        combinedTrackAvailability.Clear();
        {
            var laneTrackEnumerator = laneitemTrackAvailability.GetEnumerator();
            while (laneTrackEnumerator.MoveNext())
            {
                if ((pLayersRequired & LayerType.BaseMeshes) != 0 && !basemeshTrackAvailability.ContainsKey(laneTrackEnumerator.Current.Key))
                {
                    continue;
                }
                
                if (combinedTrackAvailability.ContainsKey(laneTrackEnumerator.Current.Key))
                {
                    combinedTrackAvailability[laneTrackEnumerator.Current.Key] = combinedTrackAvailability[laneTrackEnumerator.Current.Key] | LayerType.LaneItems;
                }
                else
                {
                    combinedTrackAvailability.Add(laneTrackEnumerator.Current.Key, LayerType.LaneItems);
                }
            }
        }
        {
            var basemeshTrackEnumerator = basemeshTrackAvailability.GetEnumerator();
            while (basemeshTrackEnumerator.MoveNext())
            {
                if ((pLayersRequired & LayerType.LaneItems) != 0 && !laneitemTrackAvailability.ContainsKey(basemeshTrackEnumerator.Current.Key))
                {
                    continue;
                }
                
                // Tracks already added by the lane-item loop gain the BaseMeshes bit here instead
                // of a second entry.
                if (combinedTrackAvailability.ContainsKey(basemeshTrackEnumerator.Current.Key))
                {
                    combinedTrackAvailability[basemeshTrackEnumerator.Current.Key] = combinedTrackAvailability[basemeshTrackEnumerator.Current.Key] | LayerType.BaseMeshes;
                }
                else
                {
                    combinedTrackAvailability.Add(basemeshTrackEnumerator.Current.Key, LayerType.BaseMeshes);
                }
            }
        }
        
        // An empty merge means no track can be chosen at all; the report lists every filter so the
        // failing combination can be traced.
        if (combinedTrackAvailability.Count == 0)
        {
            if ((pErrorReporting & ErrorReport.NoTracksAvailable) != 0)
            {                    
                string spec = "\n pThemeContext: " + pThemeContext +
                              "\n pTrackCatsRequire: " + pTrackCatsRequire.ToString() +
                              "\n pTrackCatsExclude: " + pTrackCatsExclude.ToString() + 
                              "\n\n pLayersRequired: " + pLayersRequired.ToString() + 
                              "\n\n pLaneItemsRequire: " + pLaneItemsRequire.ToString() +
                              "\n pLaneItemsExclude: " + pLaneItemsExclude.ToString() + 
                              "\n pBaseMeshesRequire: " + pBaseMeshesRequire.ToString() + 
                              "\n pBaseMeshesExclude: " + pBaseMeshesExclude.ToString() + 
                              "\n pDecorationsRequire: " + pDecorationsRequire.ToString() + 
                              "\n pDecorationsExclude: " + pDecorationsExclude.ToString() + 
                              "\n\n pLaneItemPathContains: " + pLaneItemPathContains + 
                              "\n pBaseMeshPathContains: " + pBaseMeshPathContains;
                
                Debug.LogError($"No track and layer combinations available for TrackQueue specifications. Check earlier output from TrackBuilder about layers that are skipped. Then check check desired track is in the TrackSet, and check the layers are available and enabled for tracks in the layermatrix objects used by the TrackBuilder. Check ThemeContext has basemesh layers built for compatible tracks. Requirements were:\n" + spec);
            }

            inUse = false;
            return 0f;
        }
        
        // tracksAdded counts entries pushed by this call only; the second pass uses it to locate
        // them at the tail of pQueue.
        int tracksAdded = 0;
        float lengthAdded = 0;
        // With lane items required the fill is driven by lane-item layers; otherwise tracks are
        // drawn straight from the merged map and the entries get no lane item.
        if ((pLayersRequired & LayerType.LaneItems) != 0)
        {            
            // Passing the merged map with pLayersRequired keeps only lane-item layers having at
            // least one track whose merged flags share a bit with the required types, on top of
            // the category, theme and path filters.
            PopulateMetaList(ref this.metaListScratch, ref this.metaListRejectionScratch, pBuilder.laneItemMatrix.layerMetas, pThemeContext, pLaneItemsRequire, pLaneItemsExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, combinedTrackAvailability, null, pLaneItemPathContains);
            
            // The rejection list from the call above is still aligned with
            // laneItemMatrix.layerMetas, which is why CompileRejections receives that same meta
            // list.
            if (this.metaListScratch.Count == 0)
            {
                if ((pErrorReporting & ErrorReport.NoLaneItemsAvailable) != 0)
                {
                    StringBuilder sb = new StringBuilder(1024);
                    sb.Append("\n pThemeContext: " + pThemeContext);
                    sb.Append("\n pQueueTargetLength: " + pQueueTargetLength.ToString());
                    sb.Append("\n pQueueTargetCount: " + pQueueTargetCount.ToString());
                    sb.Append("\n");
                    sb.Append("\n pTrackCatsRequire: " + pTrackCatsRequire.ToString());
                    sb.Append("\n pTrackCatsExclude: " + pTrackCatsExclude.ToString()); 
                    sb.Append("\n");
                    sb.Append("\n pLayersRequired: " + pLayersRequired.ToString());
                    sb.Append("\n");
                    sb.Append("\n pLaneItemsRequire: " + pLaneItemsRequire.ToString());
                    sb.Append("\n pLaneItemsExclude: " + pLaneItemsExclude.ToString()); 
                    sb.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire.ToString()); 
                    sb.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude.ToString()); 
                    sb.Append("\n pDecorationsRequire: " + pDecorationsRequire.ToString()); 
                    sb.Append("\n pDecorationsExclude: " + pDecorationsExclude.ToString()); 
                    sb.Append("\n pBoostLayerRequire: " + pBoostLayerRequire.ToString()); 
                    sb.Append("\n pBoostLayerExclude: " + pBoostLayerExclude.ToString()); 
                    sb.Append("\n");
                    sb.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
                    sb.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);
                    sb.Append("\n");
                    sb.Append("\n");
                    CompileRejections(ref sb, pBuilder.laneItemMatrix.layerMetas, metaListRejectionScratch);
                
                    Debug.LogError($"No LaneItem layer & Track combo matched requirements. Check it has been added to the layer matrices, also check the track categories, track set, and Layer categories. Requirements & Rejection reasons:\n" + sb);    
                }
                inUse = false;
                return 0f;
            }
            
            // Shuffled once; the walk below then cycles through the layers in this order, so each
            // accepted layer is used once before any repeats.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);

            // breakout caps the loop, pushCount is compared with the count target, and
            // curMetaListIndex starts at -1 so the first increment lands on 0.
            int breakout = 0;
            int pushCount = 0;
            int curMetaListIndex = -1;
            while (true)
            {
                // With both targets given, whichever is met first ends the fill; with neither
                // given, only the breakout cap stops it.
                if ((pQueueTargetLength != -1f && lengthAdded >= pQueueTargetLength) || (pQueueTargetCount != -1 && pushCount >= pQueueTargetCount))
                {
                    break;
                }
                // breakout is compared before it is incremented, so the loop body runs at most
                // 1001 times before this exits.
                if (breakout++ > 1000)
                {
                    Debug.LogError($"[TrackBuilder] Breakout:{breakout}");
                    break;
                }
                
                // Wrapping past the end means every accepted layer has been used once. Example:
                // three layers and a count target of 5 give indices 0, 1, 2, 0, 1, and the repeat
                // report fires once, before the fourth push.
                if (++curMetaListIndex >= metaListScratch.Count)
                {
                    curMetaListIndex = 0;
                    if ((pErrorReporting & ErrorReport.LaneItemsRepeated) != 0)
                    {
                        StringBuilder sb = new StringBuilder(1024);
                        sb.Append("\n pThemeContext: " + pThemeContext);
                        sb.Append("\n pQueueTargetLength: " + pQueueTargetLength.ToString());
                        sb.Append("\n pQueueTargetCount: " + pQueueTargetCount.ToString());
                        sb.Append("\n");
                        sb.Append("\n pTrackCatsRequire: " + pTrackCatsRequire.ToString());
                        sb.Append("\n pTrackCatsExclude: " + pTrackCatsExclude.ToString()); 
                        sb.Append("\n");
                        sb.Append("\n pLayersRequired: " + pLayersRequired.ToString());
                        sb.Append("\n");
                        sb.Append("\n pLaneItemsRequire: " + pLaneItemsRequire.ToString());
                        sb.Append("\n pLaneItemsExclude: " + pLaneItemsExclude.ToString()); 
                        sb.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire.ToString()); 
                        sb.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude.ToString()); 
                        sb.Append("\n pDecorationsRequire: " + pDecorationsRequire.ToString()); 
                        sb.Append("\n pDecorationsExclude: " + pDecorationsExclude.ToString()); 
                        sb.Append("\n");
                        sb.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
                        sb.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);
                        sb.Append("\n");
                        sb.Append("\n");
                        CompileRejections(ref sb, pBuilder.laneItemMatrix.layerMetas, metaListRejectionScratch);
                        Debug.LogError($"Track QueueConstructor had to repeat laneItem layers to fill length:{pQueueTargetLength.ToString()} meters or track count:{pQueueTargetCount.ToString()}. Found {metaListScratch.Count.ToString()} valid lane item layers & valid tracks using spec:\n"
                                       + sb);
                    }
                }
                
                // Candidates are this layer's caches whose key is a track path in the merged map;
                // one is drawn at random, so a layer reused on a later lap can land on a different
                // track.
                TrackLayerMeta meta = metaListScratch[curMetaListIndex];
                TrackLayerCache layerCacheSearch = null;
                trackLayerCacheAvailability.Clear();
                var layerCacheEnumerator = meta.trackLayerCaches.GetEnumerator();
                while (layerCacheEnumerator.MoveNext())
                {
                    if (combinedTrackAvailability.ContainsKey(layerCacheEnumerator.Current.Key))
                    {
                        trackLayerCacheAvailability.Add(layerCacheEnumerator.Current.Value);
                    }
                }
                if (trackLayerCacheAvailability.Count > 0)
                {
                    int layerCacheIndex = pRandom.NextInt(0, trackLayerCacheAvailability.Count);
                    layerCacheSearch = trackLayerCacheAvailability[layerCacheIndex];
                    
                    // The new tail entry gets the lane item, track, theme and length here; base
                    // mesh, decoration and boost layer are assigned in the second pass.
                    TrackQueueItem newItem = pQueue.PushBack();
                    tracksAdded ++;
                    newItem.laneitem = metaListScratch[curMetaListIndex].layerPath;
                    newItem.trackPrefabPath = layerCacheSearch.trackPrefabPath;
                    newItem.themeContext = pThemeContext;
                    newItem.approxLength = layerCacheSearch.trackLength;
                }
                else
                {
                    throw new System.Exception($"Expected a TrackLayer to have a valid track at this point in QueueConstruction query");
                }

                if (layerCacheSearch != null)
                {
                    // Lengths come from the cache's trackLength and are added in whole tracks, so
                    // the target can be overshot: a 100 m target with 30 m tracks stops at 120 m
                    // after four pushes.
                    lengthAdded += layerCacheSearch.trackLength;
                }
                pushCount++;
            }
        }
        else
        {
            // Without a lane-item requirement, tracks are drawn uniformly from the merged map's
            // keys with repeats allowed, and lengths come from the builder's pool for each track.
            int addedThisRound = 0;
            int breakout = 0;
            while (true)
            {
                if ((pQueueTargetLength != -1f && lengthAdded >= pQueueTargetLength) || (pQueueTargetCount != -1 && addedThisRound >= pQueueTargetCount))
                {
                    break;
                }
                if (breakout++ > 1000)
                {
                    Debug.LogError($"[TrackBuilder] Breakout:{breakout}");
                    break;
                }

                // System.Random.Next excludes the upper bound, so the index lies in 0..Count-1.
                int randomTrackIndex = pRandom.Next(0, combinedTrackAvailability.Count);

                // Dictionaries have no index access, so the enumerator is advanced to the chosen
                // position: index 0 stops after the first MoveNext, index 2 after the third.
                var trackEnumerator = combinedTrackAvailability.GetEnumerator();
                while (trackEnumerator.MoveNext() && randomTrackIndex > 0)
                {
                    randomTrackIndex--;
                } // now at random track
                
                string trackKey = trackEnumerator.Current.Key;

                // The pool's approxTrackLength supplies both the running length and the entry's
                // approxLength.
                pBuilder.TryGetPool(trackKey, out TrackNodePool trackPool);
                lengthAdded += trackPool.approxTrackLength;
                addedThisRound++;

                TrackQueueItem newItem = pQueue.PushBack();
                tracksAdded ++;
                newItem.themeContext = pThemeContext;
                newItem.trackPrefabPath = trackKey;
                newItem.approxLength = trackPool.approxTrackLength;
            }
        }
        
        // Second pass over the entries pushed by this call, which sit at the tail of pQueue: with
        // 10 entries after pushing 4, they are indices 6 to 9. Layers are resolved once per
        // distinct track path and then handed to every pushed entry on that track.
        this.tracksAddedScratch.Clear();
        
        for (int i = 0; i < tracksAdded;i++)
        {
            int queueIndex = pQueue.count - tracksAdded + i;

            string trackPathSearch = pQueue[queueIndex].trackPrefabPath;
            
            // Skips track paths already handled; a path is added to the set only at the end of its
            // iteration, after all three layer kinds are assigned.
            if (tracksAddedScratch.ContainsKey(trackPathSearch))
            {
                continue;
            }
            
            // go back through meta, find bmeshes matching track and theme
            PopulateMetaList(ref this.metaListScratch, ref this.metaListRejectionScratch, themedLayerMatrices.baseMesh.layerMetas, pThemeContext, pBaseMeshesRequire, pBaseMeshesExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPathSearch, pBaseMeshPathContains);
            
            // Base-mesh candidates come from the theme's matrix restricted to this track path; no
            // availability map is passed, so the merged map plays no part, but category, theme and
            // path filters still apply. The shuffle varies which base mesh each entry gets.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);
            
            int metaListIndex = 0;
            
            // Entries on this track take the shuffled base meshes in turn, wrapping to the start:
            // three entries with base meshes X and Y get X, Y, X.
            if (metaListScratch.Count > 0)
            {
                // assign round robin to fitting track entries
                for (int o = 0; o < tracksAdded;o++)
                {
                    int queueIndex2 = pQueue.count - tracksAdded + o;
                    TrackQueueItem trackEntryMod = pQueue[queueIndex2];
                    if (trackEntryMod.trackPrefabPath == trackPathSearch)
                    {
                        TrackLayerMeta basemeshList = metaListScratch[metaListIndex];
                        trackEntryMod.baseMesh = basemeshList.layerPath;
                        if (++metaListIndex >= metaListScratch.Count)
                        {
                            metaListIndex = 0;
                        }
                    }
                }
            }
            else if ((pLayersRequired & LayerType.BaseMeshes) == LayerType.BaseMeshes)
            {
                // No base mesh fits this track. This is an error only when base meshes are
                // required; otherwise the entries keep no base mesh and the pass moves on to
                // decorations.
                StringBuilder sb = new StringBuilder(1024);
                sb.Append("\n pThemeContext: " + pThemeContext);
                sb.Append("\n pQueueTargetLength: " + pQueueTargetLength.ToString());
                sb.Append("\n pQueueTargetCount: " + pQueueTargetCount.ToString());
                sb.Append("\n");
                sb.Append("\n pTrackCatsRequire: " + pTrackCatsRequire.ToString());
                sb.Append("\n pTrackCatsExclude: " + pTrackCatsExclude.ToString()); 
                sb.Append("\n");
                sb.Append("\n pLayersRequired: " + pLayersRequired.ToString());
                sb.Append("\n");
                sb.Append("\n pLaneItemsRequire: " + pLaneItemsRequire.ToString());
                sb.Append("\n pLaneItemsExclude: " + pLaneItemsExclude.ToString()); 
                sb.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire.ToString()); 
                sb.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude.ToString()); 
                sb.Append("\n pDecorationsRequire: " + pDecorationsRequire.ToString()); 
                sb.Append("\n pDecorationsExclude: " + pDecorationsExclude.ToString()); 
                sb.Append("\n pBoostLayerRequire: " + pBoostLayerRequire.ToString()); 
                sb.Append("\n pBoostLayerExclude: " + pBoostLayerExclude.ToString()); 
                sb.Append("\n");
                sb.Append("\n pLaneItemNameContains: " + pLaneItemPathContains);
                sb.Append("\n pRestrictToTrackPath: " + trackPathSearch);
                sb.Append("\n");
                sb.Append("\n");
                CompileRejections(ref sb, themedLayerMatrices.baseMesh.layerMetas, metaListRejectionScratch);
                Debug.LogError($"No {LayerType.BaseMeshes.ToString()} layer & Track combination fits requirements. Check track categories, track set, Layer categories, and layer matrix.:\n" + sb);
                // This return reports 0 length and leaves pTracksAdded unchanged, while entries
                // already pushed by this call stay in pQueue.
                inUse = false;
                return 0f;
            }
            
            
            // go back through meta, find decor matching track and theme
            PopulateMetaList(ref this.metaListScratch, ref this.metaListRejectionScratch, themedLayerMatrices.decorations.layerMetas, pThemeContext, pDecorationsRequire, pDecorationsExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPathSearch);
            
            // Decorations use the theme's decoration matrix with no path substring filter; when
            // none fit, entries on this track get no decoration and nothing is logged.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);
            
            metaListIndex = 0;
            
            if (metaListScratch.Count > 0)
            {
                // assign round robin to fitting track entries
                for (int o = 0; o < tracksAdded;o++)
                {
                    int queueIndex2 = pQueue.count - tracksAdded + o;
                    TrackQueueItem trackEntryMod = pQueue[queueIndex2];
                    if (trackEntryMod.trackPrefabPath == trackPathSearch)
                    {
                        TrackLayerMeta decorList = metaListScratch[metaListIndex];
                        trackEntryMod.decoration = decorList.layerPath;
                        if (++metaListIndex >= metaListScratch.Count)
                        {
                            metaListIndex = 0;
                        }
                    }
                }
            }
            
            // go back through meta, find boost layers matching track and theme
            PopulateMetaList(ref this.metaListScratch, ref this.metaListRejectionScratch, pBuilder.boostLayerMatrix.layerMetas, pThemeContext, pBoostLayerRequire, pBoostLayerExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPathSearch);
            
            // Boost layers come from the builder's boost matrix, filtered the same way; like
            // decorations they are optional, and unmatched tracks get none.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);
            
            metaListIndex = 0;
            
            if (metaListScratch.Count > 0)
            {
                // assign round robin to fitting track entries
                for (int o = 0; o < tracksAdded;o++)
                {
                    int queueIndex2 = pQueue.count - tracksAdded + o;
                    TrackQueueItem trackEntryMod = pQueue[queueIndex2];
                    if (trackEntryMod.trackPrefabPath == trackPathSearch)
                    {
                        TrackLayerMeta boostLayerList = metaListScratch[metaListIndex];
                        trackEntryMod.boostLayer = boostLayerList.layerPath;
                        if (++metaListIndex >= metaListScratch.Count)
                        {
                            metaListIndex = 0;
                        }
                    }
                }
            }

            // Marks the track as done so later entries on the same path are skipped; the check at
            // the top of the loop keeps Add from seeing a duplicate key.
            tracksAddedScratch.Add(trackPathSearch, 0);
        }
        
        inUse = false;
        
        // pTracksAdded accumulates across calls, while the returned length covers only this call.
        pTracksAdded += tracksAdded;

        return lengthAdded;
    }

    /// <summary>
    /// Appends two sections to pResults, accepted metas and then rejected ones with their flags,
    /// each headed by its count out of the total. pRejections must be index-aligned with pMeta and
    /// at least as long, which holds when both come from the same PopulateMetaList call. Separate
    /// buffers make all valid entries print before any rejected one, whatever the input order.
    /// </summary>
    private static void CompileRejections(ref StringBuilder pResults, List<TrackLayerMeta> pMeta, List<LayerRejection> pRejections)
    {
        StringBuilder sbValid = new StringBuilder(1024);
        StringBuilder sbInvalid = new StringBuilder(1024);

        int validCount = 0;
        int invalidCount = 0;

        for (int i = 0; i < pMeta.Count; i++)
        {
            StringBuilder sb;
            if (pRejections[i] == 0)
            {
                sb = sbValid;
                validCount++;
            }
            else
            {
                sb = sbInvalid;
                invalidCount++;
            }
            
            sb.Append("\n  " + pMeta[i].layerPath);
            if (pRejections[i] != 0)
            {
                // Pads paths to a 100-character column before the flags: a 30-character path gets
                // 70 spaces, and a path of 100 or more characters gets none, so the flags follow
                // it directly.
                int pad = 100 - pMeta[i].layerPath.Length;
                while (pad-- > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(pRejections[i]);
            }
        }

        // Headers read, for 3 accepted of 8, "Valid 3/8 :" and "Rejections5/8 :".
        pResults.AppendFormat("\n\nValid {0}/{1} :", validCount, pMeta.Count);
        pResults.Append(sbValid);
        
        pResults.AppendFormat("\n\nRejections{0}/{1} :", invalidCount, pMeta.Count);
        pResults.Append(sbInvalid);
    }
}
