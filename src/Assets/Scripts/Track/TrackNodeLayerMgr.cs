/*
 * Streams the objects of one layer onto one track node. For each repeat of the layer along the
 * track, and for each object data entry, it keeps a view slot, takes a pooled view when that
 * slot's distance comes into range and returns it when it leaves. SetLayer must run first, after
 * parentNode is set, because it fetches the track-layer cache and sizes maxLayerViews;
 * UpdateViewAssetsInRange is then called repeatedly. DestroyViewsInRange marks entries destroyed
 * so they stay hidden until ResetViewStates, the TrackOptimiser singleton throttles how many views
 * appear or vanish per frame, and ClearLayer returns every view.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TrackNodeLayerMgr : MonoBehaviour {

    /// <summary>
    /// Bit flags per view slot: zero means live, and Destroyed keeps a slot from being filled again
    /// until the states are reset.
    /// </summary>
    [System.Flags]
    public enum ViewState {
        Destroyed = 2
    }

    /// <summary>
    /// Chooses which data flags DestroyViewsInRange checks before it removes an object.
    /// </summary>
    public enum DestroyType {
        UnderBoost,
        BoostLandingPoint,
        SkateboardCollision
    }

    public const int kMaxData = 128;
    public const int kMaxViews = 1024;

    /// <summary>
    /// The three arrays are parallel and indexed by viewId = iterationIdx * dataCount + dataIdx, so
    /// dataCount times iterations must stay at or below kMaxViews or indexing throws.
    /// </summary>
    public AssetToken[] viewTokens = new AssetToken[kMaxViews];
    public ITrackObjectTrackView[] views = new ITrackObjectTrackView[kMaxViews];
    public ViewState[] viewStates = new ViewState[kMaxViews];

    public TrackNode parentNode;
    public TrackLayerMeta layerMeta;
    /// <summary>
    /// Cached information about packing and iterations required 
    /// for this track-layer combination
    /// </summary>
    public TrackLayerCache layerTrackCache;
    /// <summary>
    /// Slots in use: the data count of the chosen config times the layer's iterations, e.g. 10
    /// entries repeated 3 times gives 30.
    /// </summary>
    public int maxLayerViews{get; private set;}
    /// <summary>
    /// Slots currently holding a view; raised when a view is taken from a pool and lowered in
    /// RemoveView.
    /// </summary>
    public int activeViewCount {get; private set;}

    /// <summary>
    /// If < 0 then we're using the base config
    /// </summary>
    public int layerConfigIdx;
    public ResourceMan.Context themeContext;


    [HideInInspector]
    public new Transform transform;

    [HideInInspector]
    public new GameObject gameObject;

    /// <summary>
    /// Caches the base transform and game object into the fields that hide them, so later reads
    /// skip the base property getters.
    /// </summary>
    void Awake() {
        transform = base.transform;
        gameObject = base.gameObject;
    }

    /// <summary>
    /// A pConfigIdx of -1 selects the base config. An out-of-range index or a missing track-layer
    /// cache is only logged, and the method still goes on to compute maxLayerViews.
    /// </summary>
    public void SetLayer(TrackLayerMeta pLayerMeta, ResourceMan.Context pThemeContext, int pConfigIdx = -1) {
        layerMeta = pLayerMeta;
        themeContext = pThemeContext;
        layerConfigIdx = pConfigIdx;

        if (layerConfigIdx != -1 && layerConfigIdx >= pLayerMeta.layerPrefab.configurationCount) {
            Debug.LogError(string.Format("Provided Layer Config:{0} is out of range of Layer's configuration count:{1} Layer:{2}", layerConfigIdx, pLayerMeta.layerPrefab.configurationCount, pLayerMeta.layerPath), gameObject);
        }

        // The cache lookup reads parentNode.trackPrefabPath, so parentNode must be assigned before
        // this call.
        TrackLayerMatrix.SkippedReason reason;
        if (!layerMeta.TryGetTrackLayerCache(parentNode.trackPrefabPath, out layerTrackCache, out reason)) {
            string reasonText;
            if (reason == TrackLayerMatrix.SkippedReason.Unknown)
                reasonText = " Unknown. Layer & Track combination hasn't been specified in LayerMatrix, OR Track/Layer combination has been excluded, check log for warnings and errors on startup.";
            else
                reasonText = "Reason: " + reason.ToString() + " Check there are valid Track & Layer combinations in the Track Layer matrix";

            Debug.LogError(string.Format("Cannot set layer to track - {0} \n TrackPrefab: {1} \n Layer: {2} \n ThemeContext: {3}", reasonText, parentNode.trackPrefabPath, layerMeta.layerPath, pThemeContext));
        }

        // For example, a config with 12 entries on a cache with 4 iterations gives 48 slots.
        maxLayerViews = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData.Length * layerTrackCache.iterations;
    }

    /// <summary>
    /// Views are returned before maxLayerViews is zeroed, because ReturnAllViewObjects and
    /// ResetViewStates only loop up to maxLayerViews.
    /// </summary>
    public void ClearLayer() {
        ReturnAllViewObjects();
        ResetViewStates();

        activeViewCount = 0;
        maxLayerViews = 0;

        themeContext = null;
        layerMeta = null;
        themeContext = null;
    }

    /// <summary>
    /// Clears the flags of the used slots only, which lets destroyed objects be spawned again.
    /// </summary>
    public void ResetViewStates() {
        for (int i = 0; i < maxLayerViews; i++) {
            viewStates[i] = default(ViewState);
        }
    }


    /// <summary>
    /// Calls to both overloads are dropped from the build unless the DEBUG_DESTROYITEMS symbol is
    /// defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_DESTROYITEMS")]
    public void DebugLogDestroytems(string msg, UnityEngine.Object source) {
        Debug.Log(msg, source);
    }

    /// <summary>
    /// Logs against the live view's object, or against the data's object when the slot has no view.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_DESTROYITEMS")]
    public void DebugLogDestroytems(string msg, int viewId) {
        if (views[viewId] != null) {
            Debug.Log(msg, views[viewId].gameObject);
        }
        else {
            Debug.Log(msg, GetDataForViewId(viewId).gameObject);
        }
    }

    /// <summary>
    /// Maps a slot back to its data by taking viewId modulo the data count, e.g. viewId 23 with 10
    /// entries gives entry 3 of iteration 2.
    /// </summary>
    public ITrackObjectData GetDataForViewId (int viewId) {
        ITrackObjectData[] data = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData;
        return data[viewId % data.Length];
    }




    /// <summary>
    /// Visits every slot of every iteration once per call, works out its distance from the player,
    /// decides whether it is in range, fills or empties the slot, and then updates the assets of
    /// any active view.
    /// </summary>
    public void UpdateViewAssetsInRange(IThemedAssetPool pGlobalAssetPools, float pMiderelDistAlongTrack, float pObjectRangeAhead, float pObjectRangeBehind, float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType) {        

        // Asset ranges are clamped so they never reach past the object range.
        pAssetRangeAhead = Mathf.Min(pObjectRangeAhead, pAssetRangeAhead);
        pAssetRangeBehind = Mathf.Min(pObjectRangeBehind, pAssetRangeBehind);


        float iterationLength;
        // For dynamic layers one repeat spans dynamicLength in spline distance; static layers use
        // 1.
        if (layerMeta.layerPrefab.isRefTrackDynamic) {
            iterationLength = layerMeta.layerPrefab.dynamicLength;
        }
        else {
            iterationLength = 1;
        }

        float layerDist;
        bool inRange;


        var allData = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData;

        int objectDatasCount = allData.Length;
        for (int iterationIdx = 0; iterationIdx < layerTrackCache.iterations; iterationIdx++) {
            for (int objectDataIdx = 0; objectDataIdx < objectDatasCount; ++objectDataIdx) {
                int viewId = iterationIdx * objectDatasCount + objectDataIdx;
                ITrackObjectData data = allData[objectDataIdx];

                // Example: player at 100, scale 2, layerSplineDist 5, iterationLength 20,
                // iteration 1 gives 100 - 2 * (5 + 20) = 50.
                if (parentNode.isDynamicTrack) {        //This is a dynamic track
                    //Dynamic layer distance / length is in SPLINE DISTANCE!!!!
                    layerDist = pMiderelDistAlongTrack - (layerTrackCache.scale * (data.layerSplineDist + (iterationLength * iterationIdx)));
                }
                else {
                    // On static tracks the distance uses the data's local z and ignores the
                    // iteration index.
                    layerDist = pMiderelDistAlongTrack - data.transform.localPosition.z;
                }

                // Destroyed slots count as out of range, so any view they still hold is returned
                // below.
                if ((viewStates[viewId] & ViewState.Destroyed) == ViewState.Destroyed) {
                    inRange = false;
                }
                else {
                    inRange = TrackLayer.IsInRange(data, layerTrackCache.scale, layerDist, pObjectRangeAhead, pObjectRangeBehind, pRangeType);
                }
                
                // Sky objects show only while sky coins are on, and only when the boost span, from
                // startDistanceUnscaled to that plus boostLengthExtended, fits the object's
                // pooling span between the near and far distances.
                if (inRange && data.skyMode != eTrackObjectSkyMode.NoSky) {
                    if (SingletonMonoBehaviour<BoostPickupController>.Instance.shouldShowSkyCoins == true) {
                        var miderelSkaterDist = SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;
                        var skyDestroyDistMin = miderelSkaterDist - layerDist;
                        var skyDestroyDistNear = skyDestroyDistMin + (layerTrackCache.scale * data.poolingRangeMin);
                        var skyDestroyDistFar = skyDestroyDistMin + (layerTrackCache.scale * data.poolingRangeMax);

                        // SkyPartial only needs the boost span to overlap the near-to-far span;
                        // the other sky modes need the boost to start at or before near and end at
                        // or after far.
                        if (data.skyMode == eTrackObjectSkyMode.SkyPartial) {
                            if ((SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled > skyDestroyDistFar) || 
                                ((SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled + SingletonMonoBehaviour<BoostPickupController>.Instance.boostLengthExtended) < skyDestroyDistNear)) {
                                inRange = false;
                            }
                        }
                        else {
                            if ((SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled > skyDestroyDistNear) || 
                                ((SingletonMonoBehaviour<BoostPickupController>.Instance.startDistanceUnscaled + SingletonMonoBehaviour<BoostPickupController>.Instance.boostLengthExtended) < skyDestroyDistFar)) {
                                inRange = false;
                            }
                        }
                    }
                    else {
                        inRange = false;
                    }
                }

                if (inRange) {
                    // A slot is filled only when empty and when the optimiser still has budget for
                    // this data type this frame; a refused slot is tried again on a later call.
                    if (viewTokens[viewId] == null && SingletonMonoBehaviour<TrackOptimiser>.Instance.CanEnableThisFrame(data)) {
                        Type viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(data);
                        AssetPool pool;
                        if (!parentNode.parentBuilder.layerObjectPools.TryGetAssetPool(viewType, out pool)) {
                            Debug.LogError(string.Format("Object Pool does not exist for type:{0} from object:{1} from Layer:{2}", viewType, allData[objectDataIdx].name, layerMeta.layerPath), gameObject);
                            // The continue also skips the asset update for this slot.
                            continue;
                        }

                        viewTokens[viewId] = pool.Take();
                        
                        // Parenting to this layer's transform keeps the view with the track node.
                        viewTokens[viewId].assetTransform.parent = transform;                        
                        views[viewId] = viewTokens[viewId].GetAsset<ITrackObjectTrackView>();


                        viewTokens[viewId].assetGameObject.SetActive(true);
                        SingletonMonoBehaviour<TrackOptimiser>.Instance.OnTrackObjectEnabled(data);
                        // The view is placed scale * iterationIdx * iterationLength along the
                        // track, e.g. scale 2, iteration 1, length 20 gives 40.
                        views[viewId].OnAppliedToTrackV2(parentNode.trackInstance, pGlobalAssetPools, layerTrackCache, allData[objectDataIdx], layerTrackCache.scale * iterationIdx * iterationLength, float.MaxValue, layerTrackCache.scale);                                                                        
                        activeViewCount++;
                    }

                } else if (viewTokens[viewId] != null) {
                    // Removal is throttled too; a refused view stays active and is checked again
                    // next call.
                    if (SingletonMonoBehaviour<TrackOptimiser>.Instance.CanDisableThisFrame(data)) {
                        SingletonMonoBehaviour<TrackOptimiser>.Instance.OnTrackObjectDisabled(data);
                        RemoveView(viewId);
                    }
                }

                //Update any assets that are visible inside the view
                if (viewTokens[viewId] != null && viewTokens[viewId].assetGameObject.activeSelf) {
                    viewTokens[viewId].GetAsset<ITrackObjectTrackView>().UpdateAssetsInRangeV2(layerDist, pAssetRangeAhead, pAssetRangeBehind);
                }
            }
        }
    }



    /// <summary>
    /// Marks each entry of the named group as destroyed in every iteration and removes any live
    /// views there. Slots already destroyed are skipped, and a null or empty name does nothing.
    /// </summary>
    private void DestroyGroup (string pContiguousGroup) {
        if (string.IsNullOrEmpty(pContiguousGroup)) {
            return;
        }

        var config = layerMeta.GetConfigCache(layerConfigIdx);
        int[] indexes = config.GetDataIndexesForGroup(pContiguousGroup);
        for (int groupIdx = 0; groupIdx < indexes.Length; groupIdx++) {
            for (int iterationIndex = 0; iterationIndex < layerTrackCache.iterations; iterationIndex++) {
                int index = (iterationIndex * config.orderedTrackObjectData.Length) + indexes[groupIdx];
                if ((viewStates[index] & ViewState.Destroyed) != ViewState.Destroyed) {
                    viewStates[index] |= ViewState.Destroyed;
                    if (views[index] != null) {
                        RemoveView(index);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires both views and viewTokens at viewId to be non-null. The view is told first, then
    /// its token goes back to the pool, then both slots are cleared.
    /// </summary>
    private void RemoveView (int viewId) {
        views[viewId].OnRemovalFromTrackV2();
        viewTokens[viewId].Return();
        viewTokens[viewId] = null;
        views[viewId] = null;
        activeViewCount--;
    }

    /// <summary>
    /// Stops as soon as activeViewCount reaches zero, so trailing empty slots are not scanned.
    /// </summary>
    public void ReturnAllViewObjects () {
        if (activeViewCount == 0) {
            return;
        }

        for (int i = 0; i < maxLayerViews; i++) {
            if (views[i] != null) {
                RemoveView(i);
                if (activeViewCount == 0) {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Marks non-sky, destructible entries within the given range as destroyed, removes their views
    /// and spreads the destruction to their contiguous group. Entries already destroyed are
    /// skipped, and pDestroyType adds a further per-flag filter.
    /// </summary>
    public void DestroyViewsInRange (float pMiderelDistAlongTrack, float pDestroyRangeAhead, float pDestroyRangeBehind, TrackLayer.RangeType pRangeType, DestroyType pDestroyType) {
        ITrackObjectData[] allData = layerMeta.GetConfigCache(layerConfigIdx).orderedTrackObjectData;
        int objectDatasCount = allData.Length;
        for (int iterationIndex = 0; iterationIndex < layerTrackCache.iterations; iterationIndex++) {
            for (int objectDataIdx = 0; objectDataIdx < objectDatasCount; ++objectDataIdx) {
                int viewId = iterationIndex * objectDatasCount + objectDataIdx;
                ITrackObjectData data = allData[objectDataIdx];

                if (data.indestructable) {
                    continue;
                }
                if ((viewStates[viewId] & ViewState.Destroyed) == ViewState.Destroyed) {
                    continue;
                }
                if (data.skyMode != eTrackObjectSkyMode.NoSky) {
                    continue;
                }

                switch (pDestroyType) {
                    case DestroyType.UnderBoost:
                        if (data.visibleDuringBoost == true) {
                            continue;
                        }
                        break;
                    case DestroyType.BoostLandingPoint:
                        if (data.indestructable == true) {
                            continue;
                        }
                        if (data.destroyOnBoostEnd == false) {
                            continue;
                        }
                        break;
                    case DestroyType.SkateboardCollision:
                        if (data.indestructable == true) {
                            continue;
                        }
                        break;
                }

                float layerDist;
                if (parentNode.isDynamicTrack) {        //This is a dynamic track
                    //Dynamic layer distance / length is in SPLINE DISTANCE!!!!
                    layerDist = pMiderelDistAlongTrack - (layerTrackCache.scale * (data.layerSplineDist + (layerTrackCache.sourceLayer.dynamicLength * iterationIndex)));
                }
                else {
                    layerDist = pMiderelDistAlongTrack - data.transform.localPosition.z;
                }

                bool inRange;
                // A live view answers from its own assets' positions; an empty slot falls back to
                // the data's range with an unlimited behind range, so anything behind also counts.
                if (views[viewId] != null) {
                    inRange = views[viewId].HasAssetsInRange(layerDist, pDestroyRangeAhead, pDestroyRangeBehind, pRangeType);
                }
                else {
                    inRange = TrackLayer.IsInRange(data, layerTrackCache.scale, layerDist, pDestroyRangeAhead, float.MaxValue, pRangeType);
                }

                if (inRange) {
                    // The flag is set before DestroyGroup runs, so the group pass skips this slot.
                    viewStates[viewId] |= ViewState.Destroyed;
                    if (views[viewId] != null) {
                        RemoveView(viewId);
                    }

                    if (!string.IsNullOrEmpty(data.contiguousGroup)) {
                        DestroyGroup(data.contiguousGroup);
                    }
                }
            }
        }
    }
}
