using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using ResourceMan;
using Debug = UnityEngine.Debug;

public class TrackBuilder : MonoBehaviour
{
    public TrackBuilderData data;

    [Header("~~ Temp Objects Below - Do not edit ~~")]
    public TrackLayerMatrix laneItemMatrix;
    public TrackLayerMatrix boostLayerMatrix;
    public List<TrackNode> activeTracks = new List<TrackNode>();
    Dictionary<string, TrackNodePool> trackPoolsDict;
    public List<TrackNodePool> trackPools = new List<TrackNodePool>();

    public Dictionary<Context, ThemedLayerMatrices> themedLayerMatrices = new Dictionary<Context, ThemedLayerMatrices>();

    [System.Serializable]
    public class ThemedLayerMatrices : ValidationUtility.IValidatable
    {
        public Context theme;
        public Transform group;
        public TrackLayerMatrix baseMesh;
        public TrackLayerMatrix decorations;

        public void RunValidation()
        {
            baseMesh.ValidateForTheme(theme);
            decorations.ValidateForTheme(theme);
        }
    }

    public DecorationLevel decorationLevel { get; private set; }

    [SerializeField, HideInInspector]
    Transform _trackPoolGroup = null;
    public Transform trackPoolsGroup
    {
        get
        {
            if (_trackPoolGroup == null)
            {
                _trackPoolGroup = this.transform.FindOrCreateChildTransform("Track Pools");
                _trackPoolGroup.gameObject.SetActive(false);
            }

            return _trackPoolGroup;
        }
    }

    [SerializeField, HideInInspector]
    Transform _layerMatrixGroup = null;
    public Transform layerMatrixGroup
    {
        get
        {
            if (_layerMatrixGroup == null)
            {
                _layerMatrixGroup = this.transform.FindOrCreateChildTransform("Layer Matrices");
                _layerMatrixGroup.gameObject.SetActive(false);
            }

            return _layerMatrixGroup;
        }
    }

    [SerializeField, HideInInspector]
    Transform _activePooledTrackGroup = null;
    public Transform activePooledTrackGroup
    {
        get
        {
            if (_activePooledTrackGroup == null)
            {
                _activePooledTrackGroup = this.transform.FindOrCreateChildTransform("Active Pooled Tracks");
            }

            return _activePooledTrackGroup;
        }
    }

    // Load assets for these themes
    [SerializeField]
    Context[] loadedAssetThemes;

    [Header("Asset & Object pools")]
    public ThemePoolGroup layerAssetPools;
    public ObjectPoolGroup layerObjectPools;

    public const float kAssetRangeMultiplier = 0.9f;
    public const float kObjectRangeMultiplier = 1f;
    public int assetPoolMultiplier { get { return 2; } }
    public int objectPoolMultiplier { get { return 2; } }

    [Header("Track Placement & Management")]
    public List<TrackQueueItem> queue;
    public int queuePos;
    public float approxTotalTrackDistance;

    public IEnumerator BuildAll(Context pCoreThemeContext, IList<Context> pAllThemes, IList<Context> pLoadThemes,
        DecorationLevel pDecorationLevel, YieldTimer pYieldTimer, Action<float> pOnProgress = null)
    {
        List<IEnumerator> jobs = new List<IEnumerator>();
        List<string> descriptions = new List<string>();

        // Track Pools
        IEnumerator job1 = BuildTrackPools(pYieldTimer, (progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((0 + progress) / 3f);
        });
        jobs.Add(job1);
        descriptions.Add("Build Track Pool");

        // LayerMatrices
        IEnumerator job2 = LoadAllLayerMatrices(pCoreThemeContext, pAllThemes, pDecorationLevel, pYieldTimer, (progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((1 + progress) / 3f);
        });
        jobs.Add(job2);
        descriptions.Add("Load layer matrices");

        // Requirements
        IEnumerator job3 = BuildPoolRequirements(pYieldTimer, (progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((2 + progress) / 3f);
        });
        jobs.Add(job3);
        descriptions.Add("Build requirements");


        for (int j = 0; j < jobs.Count; j++)
        {
            var jobWatch = new Stopwatch();

            jobWatch.Start();
            while (jobs[j].MoveNext())
            {
                jobWatch.Stop();
                yield return jobs[j].Current;
                jobWatch.Start();

                pYieldTimer.ResumedFromYield();
            }
        }

        if (pOnProgress != null)
            pOnProgress(1f);
    }


    IEnumerator UnloadUnusedAssets(Action<float> pOnProgress = null)
    {
        int job = 0;

        Resources.UnloadUnusedAssets();
        yield return null;

        System.GC.Collect();

        // Give a little time for the unload to kick in.
        float timeMaxMS = 0.2f; // 200 MS
        float timeStart = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - timeStart < timeMaxMS)
        {
            if (pOnProgress != null)
                pOnProgress((job + ((Time.realtimeSinceStartup - timeStart) / timeMaxMS)) / 1f);

            yield return null;
        }
    }

    public int loadedAssetThemesCount
    {
        get
        {
            if (this.loadedAssetThemes != null)
            {
                return this.loadedAssetThemes.Length;
            }

            return 0;
        }
    }

    public Context GetLoadedAssetTheme(int pIndex)
    {
        return this.loadedAssetThemes[pIndex];
    }

    public bool IsAssetThemeLoaded(Context pContext)
    {
        if (this.loadedAssetThemes != null)
        {
            for (int i = 0; i < this.loadedAssetThemes.Length; i++)
            {
                if (this.loadedAssetThemes[i].Equals(pContext))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public IEnumerator UpdatePoolsForThemes(IList<Context> pThemes, YieldTimer pYieldTimer, Action<float> pOnProgress = null)
    {
        int job = 0;
        loadedAssetThemes = null;

        List<IEnumerator> jobs = new List<IEnumerator>();
        List<string> descriptions = new List<string>();

        // Update Target Instance Counts
        IEnumerator j0 = UpdatePoolTargetInstanceCounts(pThemes, assetPoolMultiplier, objectPoolMultiplier, pYieldTimer, new Action<float>((progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((job + progress) / 4f);
        }));
        jobs.Add(j0);
        descriptions.Add("Create pools and load target objects");

        // Trim Excess Instances
        IEnumerator j1 = UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType.Destroy, pYieldTimer, new Action<float>((progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((job + 1 + progress) / 4f);
        }));
        jobs.Add(j1);
        descriptions.Add("Decrease pool sizes to target instance counts");

        // Unload any unused elements

        jobs.Add(UnloadUnusedAssets(progress =>
        {
            if (pOnProgress != null)
                pOnProgress((job + 2 + progress) / 4f);
        }));
        descriptions.Add("Unload unused elements BEFORE loading in new items");

        // Increase pool sizes or add new ones
        IEnumerator j2 = UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType.Add, pYieldTimer, new Action<float>((progress) =>
        {
            if (pOnProgress != null)
                pOnProgress((job + 3 + progress) / 4f);
        }));
        jobs.Add(j2);

        descriptions.Add("Increase pool sizes to target sizes");

        for (int j = 0; j < jobs.Count; j++)
        {
            var jobWatch = new Stopwatch();

            jobWatch.Start();
            while (jobs[j].MoveNext())
            {
                if (pYieldTimer.ShouldYield())
                {
                    jobWatch.Stop();
                    yield return jobs[j].Current;
                    pYieldTimer.ResumedFromYield();
                    jobWatch.Start();

                }
            }
        }

        this.loadedAssetThemes = new Context[pThemes.Count];
        for (int i = 0; i < pThemes.Count; i++)
        {
            this.loadedAssetThemes[i] = pThemes[i];
        }

        if (pOnProgress != null)
            pOnProgress(1f);
    }

    public void DestroyAll()
    {
        CullActiveTracks();
        DestroyTrackPool();
        DestroyTrackLayerMatrices();

        DestroyAllPools();
    }

    public IEnumerator LoadAllLayerMatrices(Context pCoreThemeContext, IList<Context> pAllThemes, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        LoadCoreLayerMatrices(pAllThemes, pCoreThemeContext, pDecorationLevel);
        if (pOnProgress != null)
            pOnProgress(1f / (pAllThemes.Count + 1));
        if (pTimer.ShouldYield())
        {
            yield return null;
            pTimer.ResumedFromYield();
        }

        for (int i = 0; i < pAllThemes.Count; i++)
        {
            LoadThemedTrackLayerMatrices(pAllThemes, pAllThemes[i]);
            if (pOnProgress != null)
                pOnProgress((1 + i) / (float)(pAllThemes.Count + 1));
            if (pTimer.ShouldYield())
            {
                yield return null;
                pTimer.ResumedFromYield();
            }
        }
    }

    public void LoadCoreLayerMatrices(IList<Context> pAllThemes, Context pThemeContext, DecorationLevel pDecorationLevel)
    {
        if (string.IsNullOrEmpty(data.laneitemMatrixPath) || string.IsNullOrEmpty(data.boostLayerMatrixPath))
            return;

        this.decorationLevel = pDecorationLevel;

        ResMan.Instance.PushThemeContext(pThemeContext);

        TrackLayerMatrixData lane = ResMan.Instance.LoadObject<TrackLayerMatrixData>(data.laneitemMatrixPath);
        lane.RunValidation();
        laneItemMatrix = new GameObject("LaneItemMatrix").AddComponent<TrackLayerMatrix>();
        laneItemMatrix.transform.parent = this.layerMatrixGroup;
        laneItemMatrix.SetData(pAllThemes, lane, this.trackPoolsDict, pDecorationLevel);

        TrackLayerMatrixData boost = ResMan.Instance.LoadObject<TrackLayerMatrixData>(data.boostLayerMatrixPath);
        boost.RunValidation();
        boostLayerMatrix = new GameObject("BoostLayerMatrix").AddComponent<TrackLayerMatrix>();
        boostLayerMatrix.transform.parent = this.layerMatrixGroup;
        boostLayerMatrix.SetData(pAllThemes, boost, this.trackPoolsDict, pDecorationLevel);

        ResMan.Instance.PopThemeContext();
    }


    public void LoadThemedTrackLayerMatrices(IList<Context> pAllThemes, Context matrixThemeContext)
    {
        ThemedLayerMatrices matrices = new ThemedLayerMatrices();
        matrices.group = new GameObject(matrixThemeContext.ToString()).transform;
        matrices.group.parent = this.layerMatrixGroup;
        matrices.theme = matrixThemeContext;

        ResMan.Instance.PushThemeContext(matrixThemeContext);

        // TrackLayerMatrix.BuildMatrix -> BuildPool Requirements will extrude the track mesh into many dynamic meshes.
        // These pools are added to Static Requirements. 

        TrackLayerMatrixData baseMesh = ResMan.Instance.LoadObject<TrackLayerMatrixData>(data.baseMeshMatrixPath);
        if (baseMesh == null)
            Debug.LogError(string.Format("TrackBuilder could not load baseMeshMatrixPath supplied by TrackBuilder data: \n baseMeshMatrixPath: {0}\n TrackBuilderData: {1}\n ThemeContext: {2}\n",
                data.baseMeshMatrixPath, this.data.name, matrixThemeContext), this.data.gameObject);

        baseMesh.RunValidation();
        matrices.baseMesh = new GameObject(ResMan.PrettyAssetName(this.data.baseMeshMatrixPath)).AddComponent<TrackLayerMatrix>();
        matrices.baseMesh.transform.parent = matrices.group;
        matrices.baseMesh.SetData(pAllThemes, baseMesh, this.trackPoolsDict, decorationLevel);

        TrackLayerMatrixData decorationLayers = ResMan.Instance.LoadObject<TrackLayerMatrixData>(data.decorationMatrixPath);
        if (decorationLayers == null)
            Debug.LogError(string.Format("TrackBuilder could not load decorationMatrixPath supplied by TrackBuilder data: \n decorationMatrixPath: {0}\n TrackBuilderData: {1}\n ThemeContext: {2}\n",
                data.decorationMatrixPath, this.data.name, matrixThemeContext), this.data.gameObject);

        decorationLayers.RunValidation();
        matrices.decorations = new GameObject(ResMan.PrettyAssetName(this.data.decorationMatrixPath)).AddComponent<TrackLayerMatrix>();
        matrices.decorations.transform.parent = matrices.group;
        matrices.decorations.SetData(pAllThemes, decorationLayers, this.trackPoolsDict, decorationLevel);

        ResMan.Instance.PopThemeContext();

        this.themedLayerMatrices.Add(matrixThemeContext, matrices);
    }

    public void DestroyTrackLayerMatrices()
    {
        DestroyThemedTrackLayerMatrices();

        DestroyImmediate(layerMatrixGroup.gameObject);

        laneItemMatrix = null;
        boostLayerMatrix = null;
    }

    public void DestroyThemedTrackLayersMatrices(Context themeContext)
    {
        DestroyImmediate(themedLayerMatrices[themeContext].group.gameObject);
        themedLayerMatrices.Remove(themeContext);
    }

    public void DestroyThemedTrackLayerMatrices()
    {
        if (this.themedLayerMatrices != null)
        {
            List<Context> keys = new List<Context>(themedLayerMatrices.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                DestroyThemedTrackLayersMatrices(keys[i]);
            }
        }
    }

    public IEnumerator BuildPoolRequirements(YieldTimer pYieldTimer, Action<float> pProgessReport)
    {
        List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();

        if (laneItemMatrix != null)
            matrices.Add(laneItemMatrix);

        if (boostLayerMatrix != null)
            matrices.Add(boostLayerMatrix);

        foreach (var item in themedLayerMatrices)
        {
            ThemedLayerMatrices themedMatrices = item.Value;

            if (item.Value.baseMesh != null)
                matrices.Add(item.Value.baseMesh);

            if (item.Value.decorations != null)
                matrices.Add(item.Value.decorations);

            MoonBug.Log(string.Format("[TrackBuilder] Building AssetRequirements for theme context {0}", themedMatrices.theme), false);
        }

        for (int v = 0; v < matrices.Count; v++)
        {
            IEnumerator task = matrices[v].BuildPoolRequirements(
                decorationLevel,
                (this.assetRangeAhead + this.assetRangeBehind) * kAssetRangeMultiplier,
                (this.objectRangeAhead + this.objectRangeBehind) * kObjectRangeMultiplier,
                pYieldTimer, 
                (progress) =>
            {
                if (pProgessReport != null)
                    pProgessReport((v + progress) / matrices.Count);
            });

            while (task.MoveNext())
            {
                if (pYieldTimer.ShouldYield())
                {
                    yield return task.Current;
                    pYieldTimer.ResumedFromYield();
                }
            }
        }
    }


    // Find all the matrices and run their dynamic assetRequirements through to the target pools.
    public IEnumerator UpdatePoolTargetInstanceCounts(IList<Context> pActiveThemes, int pAssetPoolMultiplier, int pObjectPoolMultiplier,
        YieldTimer pYieldTimer, Action<float> pOnProgressReport = null)
    {
        // Asset Pools
        int job = 0;
        Stopwatch watch = new Stopwatch();
        watch.Start();

        if (layerAssetPools == null)
        {
            layerAssetPools = (new GameObject("Layer Asset Pools")).AddComponent<ThemePoolGroup>();
            layerAssetPools.transform.parent = this.transform;
            layerAssetPools.gameObject.SetActive(false);
        }
        else
        {
            layerAssetPools.ResetAllTargetInstances();
        }

        float tProgress = 0;
        for (int t = 0; t < pActiveThemes.Count; t++)
        {
            tProgress = t / (float)pActiveThemes.Count;
            Context themeContext = pActiveThemes[t];

            ThemedLayerMatrices themedMatrices;

            if (themedLayerMatrices.TryGetValue(themeContext, out themedMatrices))
            {
                List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();

                if (laneItemMatrix != null)
                    matrices.Add(laneItemMatrix);

                if (boostLayerMatrix != null)
                    matrices.Add(boostLayerMatrix);

                if (themedMatrices.baseMesh != null)
                    matrices.Add(themedMatrices.baseMesh);

                if (themedMatrices.decorations != null)
                    matrices.Add(themedMatrices.decorations);

                Dictionary<string, AssetRequirement> assetReqs = TrackLayerMatrix.CombineAssetRequirements(matrices);

                // Ensure there are asset pool groups for all themes in this matrix
                for (int c = 0; c < themeContext.count; c++)
                {
                    TrackAssetPoolGroup poolGroup;
                    if (!layerAssetPools.TryGetAssetPoolGroup(themeContext[c], out poolGroup))
                    {
                        layerAssetPools.CreatePoolGroup(themeContext[c]);
                    }
                }

                // Ensure there are asset pools for this placeholder asset
                int aPos = 0;
                float aProgress = 0;

                foreach (var item in assetReqs)
                {
                    aPos++;
                    aProgress = (float)aPos / assetReqs.Count;

                    AssetRequirement req = item.Value;

                    // Find the highest theme priority in the context asset list
                    for (int a = themeContext.count - 1; a >= 0; a--)
                    {
                        string pack = themeContext[a];

                        if (ResMan.Instance.HasFile(pack, req.assetPath))
                        {
                            TrackAssetPoolGroup poolGroup;
                            layerAssetPools.TryGetAssetPoolGroup(pack, out poolGroup);

                            AssetPool pool;

                            if (!poolGroup.TryGetAssetPool(req.assetPath, out pool))
                            {
                                IAssetFactory factory;
                                if (TrackSystemHelper.GetAssetPathVariation(req.assetPath) == -1)
                                {
                                    UnityEngine.Object asset = ResMan.Instance.LoadObjectWithTheme<UnityEngine.Object>(pack, req.assetPath);
                                    factory = new TrackAssetFactory(new UnityEngine.Object[] { asset });
                                    pool = poolGroup.AddAssetPool(factory, req.assetPath, 0);
                                }
                                else
                                {
                                    List<UnityEngine.Object> objs = new List<UnityEngine.Object>();
                                    List<string> availablePaths = new List<string>();
                                    for (int o = 0; o < 10; o++)
                                    {
                                        string variationPath;
                                        TrackSystemHelper.SetAssetPathVariation(req.assetPath, o, out variationPath);

                                        if (ResMan.Instance.HasFile(pack, variationPath))
                                        {
                                            objs.Add(ResMan.Instance.LoadObjectWithTheme<UnityEngine.Object>(pack, variationPath));
                                            availablePaths.Add(variationPath);
                                        }
                                    }
                                    factory = new TrackAssetFactory(objs.ToArray());

                                    // We do need a single object for the poolGroup asset map. Just use the index zero object.
                                    pool = poolGroup.AddAssetPool(factory, req.assetPath, 0);
                                    for (int i = 0; i < availablePaths.Count; i++)
                                    {
                                        if (availablePaths[i] != req.assetPath)
                                        {
                                            poolGroup.AddAssetPoolMap(req.assetPath, availablePaths[i]);
                                        }
                                    }
                                }
                            }
                            // Tell the pool that it should have enough instances to support this matrix
                            pool.targetInstanceCount = Mathf.Max(pool.targetInstanceCount, req.maxInstances * pAssetPoolMultiplier);

                            break;
                        }
                    }

                    if (pOnProgressReport != null)
                        pOnProgressReport((job + tProgress + aProgress / (float)themedLayerMatrices.Count) / 2f);

                    if (pYieldTimer.ShouldYield())
                    {
                        watch.Stop();
                        yield return null;
                        pYieldTimer.ResumedFromYield();
                        watch.Start();
                    }
                }
            }


        }
        job++;

        // Object Pools
        watch.Reset();
        watch.Start();

        if (layerObjectPools == null)
        {
            layerObjectPools = (new GameObject("Layer Object Pools")).AddComponent<ObjectPoolGroup>();
            layerObjectPools.transform.parent = this.transform;
            layerObjectPools.gameObject.SetActive(false);
        }
        else
        {
            layerObjectPools.ResetAllTargetInstances();
        }


        tProgress = 0;
        for (int t = 0; t < pActiveThemes.Count; t++)
        {
            tProgress = (float)t / (float)themedLayerMatrices.Count;
            Context themeContext = pActiveThemes[t];

            ThemedLayerMatrices themedMatrices;
            if (themedLayerMatrices.TryGetValue(themeContext, out themedMatrices))
            {
                List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();

                if (laneItemMatrix != null)
                    matrices.Add(laneItemMatrix);

                if (boostLayerMatrix != null)
                    matrices.Add(boostLayerMatrix);

                if (themedMatrices.baseMesh != null)
                    matrices.Add(themedMatrices.baseMesh);

                if (themedMatrices.decorations != null)
                    matrices.Add(themedMatrices.decorations);

                var assetReqs = TrackLayerMatrix.CombineTypeRequirements(matrices);

                int aPos = 0;
                float aProgress = 0;

                foreach (var item in assetReqs)
                {
                    aPos++;
                    aProgress = (float)aPos / assetReqs.Count;

                    TypeRequirement req = item.Value;

                    AssetPool pool;
                    if (!layerObjectPools.TryGetAssetPool(req.type, out pool))
                    {
                        Component asset = (new GameObject(req.type.ToString())).AddComponent(req.type);

                        pool = layerObjectPools.AddAssetPool(item.Key, asset);
                        asset.transform.parent = pool.parentTransform;
                        pool.parentTransform.gameObject.SetActive(false);
                    }

                    // Tell the asset pool how many instances it requires
                    pool.targetInstanceCount = Mathf.Max(pool.targetInstanceCount, req.maxInstances * pObjectPoolMultiplier);

                    if (pOnProgressReport != null)
                        pOnProgressReport((job + tProgress + aProgress / (float)themedLayerMatrices.Count) / 2f);

                    if (pYieldTimer.ShouldYield())
                    {
                        watch.Stop();
                        yield return null;
                        pYieldTimer.ResumedFromYield();
                        watch.Start();
                    }
                }
            }
        }
    }


    public IEnumerator InitialisePoolObjects(Vector3 pPresentPosition, bool pPresentAllToCamera, YieldTimer pTimer, Action<float> pOnProgressReport = null)
    {
        int eCount = 0;
        int eMax = layerAssetPools.themedPoolCount;
        var themedPools = layerAssetPools.GetThemedPoolEnumerator();

        // Doing an InitialiseObjects per theme pool.
        // Prewarm each asset pool with only assets loaded for a single theme
        // Use the new ILoadPresentMessages to alert OnWillPresentOnLoad & OnDidPresentOnLoad

        List<AssetToken> preloadedInstances = new List<AssetToken>();

        // per theme
        var themePoolGroups = layerAssetPools.GetThemedPoolGroups().OrderByDescending(m => m.GetUniquePoolsCount()).ToArray();

        for (int p = 0; p < themePoolGroups.Length; p++)
        {
            Stopwatch watch = new Stopwatch();
            Stopwatch watch2 = new Stopwatch();
            watch2.Start();

            watch.Start();
            TrackAssetPoolGroup assPoolGroup = themePoolGroups[p];

            int assPoolCounter = 0;
            int assPoolSize = assPoolGroup.GetUniquePoolsCount();

            var poolE = assPoolGroup.GetUniquePoolsEnumerator();
            
            while (poolE.MoveNext())
            {
                List<ILoadPresentMessages> messageReceivers = new List<ILoadPresentMessages>();

                preloadedInstances.Clear();

                KeyValuePair<string, AssetPool> pool = poolE.Current;
                AssetPool trackPool = pool.Value;

                List<GameObject> objects = new List<GameObject>();

                // Initialise assets in this pool

                while (trackPool.freeInstances > 0)
                {
                    AssetToken instance = trackPool.Take();
                    preloadedInstances.Add(instance);

                    instance.assetTransform.parent = null;
                    instance.assetGameObject.SetActive(true);
                    objects.Add(instance.assetGameObject);
                }

                // Message that we are about to present
                for (int i = 0; i < objects.Count; i++)
                {
                    GameObject j = objects[i];
                    j.transform.position = pPresentPosition;

                    ILoadPresentMessages[] iLoadPresents = j.GetInterfacesInChildren<ILoadPresentMessages>();

                    for (int x = 0; x < iLoadPresents.Length; x++)
                    {
                        iLoadPresents[x].OnWillPresentForLoad();
                    }
                    messageReceivers.AddRange(iLoadPresents);
                }

                if (pOnProgressReport != null)
                    pOnProgressReport((eCount + ++assPoolCounter / (float)assPoolSize) / eMax);

                if (pPresentAllToCamera || pTimer.ShouldYield())
                {
                    int frameStart = Time.frameCount;
                    watch.Stop();
                    yield return 0;
                    pTimer.ResumedFromYield();
                    watch.Start();

                    if (frameStart == Time.frameCount)
                    {
                        DebugUtil.LogError("Expected to have displayed elements for a frame.");
                    }
                }

                // Message that we have presented and start the frame countdown
                messageReceivers.ForEach(i => { i.OnDidPresentForLoad(); });

                for (int i = 0; i < preloadedInstances.Count; i++)
                {
                    AssetToken instance = preloadedInstances[i];

                    // Put this one back for everyone else to use
                    instance.assetGameObject.SetActive(false);
                    instance.Return();
                }
            }

            assPoolGroup.ResetHighWatermarkUsage();

            if (pOnProgressReport != null)
                pOnProgressReport((++eCount) / (float)eMax);

        }
    }

    public void DestroyAllPools()
    {
        if (layerAssetPools)
        {
            DestroyImmediate(layerAssetPools.gameObject);
            layerAssetPools = null;
        }

        loadedAssetThemes = null;

        if (layerObjectPools)
        {
            DestroyImmediate(layerObjectPools.gameObject);
            layerObjectPools = null;
        }
    }

    public IEnumerator UpdatePoolActualInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateTypeX, YieldTimer pTimer, Action<float> pOnProgressReport = null)
    {
        {
            IEnumerator iterator = layerObjectPools.UpdateInstanceCounts(pTimer, (localProgress) =>
            {
                if (pOnProgressReport != null)
                    pOnProgressReport(localProgress * 0.2f);
            });

            while (iterator.MoveNext())
            {
                if (pTimer.ShouldYield())
                {
                    yield return new WaitForSeconds(0);
                    pTimer.ResumedFromYield();
                }
            }
        }
        IEnumerator iterator2 = layerAssetPools.UpdatePoolInstanceCounts(pUpdateTypeX, pTimer, (localProgress) =>
        {
            if (pOnProgressReport != null)
                pOnProgressReport(0.2f + (localProgress * 0.8f));
        });
        while (iterator2.MoveNext())
        {
            if (pTimer.ShouldYield())
            {
                yield return new WaitForSeconds(0);
                pTimer.ResumedFromYield();
            }
        }
    }

    /*
    =============================================================
    Track Pool Construction
    =============================================================
    */
    public IEnumerator BuildTrackPools(YieldTimer pTimer, Action<float> pOnProgressReport = null)
    {
        data.RunValidation();

        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
        this.transform.localScale = Vector3.one;
        TrackSet trackSet = data.trackSet;

        int totalPools = 0;
        for (int i = 0; i < trackSet.entries.Count; i++)
        {
            if (trackSet.entries[i].instances != 0)
                totalPools++;
        }

        int poolCount = 0;
        for (int i = 0; i < trackSet.entries.Count; i++)
        {
            TrackPrefabInfo trackEntry = trackSet.entries[i];

            if (trackEntry.instances != 0)
            {
                TrackNodePool newPool = (new GameObject("TrackPool: " + ResMan.PrettyAssetName(trackEntry.trackPrefabPath))).AddComponent<TrackNodePool>();
                newPool.Initialise(this, trackEntry);
                newPool.transform.parent = trackPoolsGroup;
                trackPools.Add(newPool);

                IEnumerator poolE = pOnProgressReport == null ?
                    newPool.WarmPools(pTimer, null) :
                    newPool.WarmPools(pTimer, (poolProg) =>
                    {
                        pOnProgressReport((poolCount + poolProg) / totalPools);
                    });

                while (poolE.MoveNext())
                {
                    if (pTimer.ShouldYield())
                    {
                        yield return new WaitForSeconds(0);
                        pTimer.ResumedFromYield();
                    }
                }
                poolCount++;
            }
        }

        ConstructTrackPoolMaps();
    }

    public void DestroyTrackPool()
    {
        DestroyImmediate(trackPoolsGroup.gameObject);

        trackPools.Clear();
        trackPoolsDict = null;
    }


    void ConstructTrackPoolMaps()
    {
        trackPoolsDict = new Dictionary<string, TrackNodePool>(trackPools.Count);
        for (int i = 0; i < trackPools.Count; i++)
        {
            trackPoolsDict.Add(trackPools[i].trackPrefabInfo.trackPrefabPath, trackPools[i]);
        }
    }

    public TrackNode current { get; private set; }

    // Move to the next track in queue 
    public TrackNode NextFromQueue()
    {
        return AddTrack(queue[queuePos]);
    }

    // When the user compiles their code all the object references will turn to null
    // Without a lot of creek this is the only way to detect it.
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void ContextLostCheck(System.Object nullCheck)
    {
        if (nullCheck == null)  //  IMPORTANT : not nullCheck.equals(null)
        {
            ThrowContextLostException();
        }
    }

    public static void ThrowContextLostException()
    {
        throw new System.Exception("Context has been lost. This will happen if Unity re-compiles. Rebuild track builder.");
    }

    /*
    ==========================================================
    Track Integration
    ==========================================================
    */
    List<TrackNode> scratchAddTrack_tips = new List<TrackNode>(16);

    public float objectRangeAhead = 200;     // How far to make objects visible
    public float objectRangeBehind = 100;
    public float assetRangeAhead = 100;      // How far to make assets visible
    public float assetRangeBehind = 50;

    public TrackNode AddTrack(TrackQueueItem pItem, int pTipId = 0)
    {
        if (!themedLayerMatrices.ContainsKey(pItem.themeContext))
        {
            Debug.LogError("Cannot add TrackQueueItem as Layer Meta is not loaded for theme context:" + pItem.themeContext);
            return null;
        }

        if (!IsAssetThemeLoaded(pItem.themeContext))
        {
            Debug.LogError("Cannot add TrackQueueItem as Assets Pools are not loaded for Theme Context:" + pItem.themeContext);
            return null;
        }

        scratchAddTrack_tips.Clear();
        if (this.current != null)
            this.current.FindTips(ref scratchAddTrack_tips);

        TrackNodePool pool;
        this.trackPoolsDict.TryGetValue(pItem.trackPrefabPath, out pool);
        TrackNode node = pool.TakeFromPool();
        node.transform.parent = activePooledTrackGroup;
        activeTracks.Add(node);

        if (current == null)
        {
            current = node;
            current.transform.localPosition = Vector3.zero;
            current.transform.localRotation = Quaternion.identity;
        }
        else
        {
            scratchAddTrack_tips[pTipId].ConnectChild(node);
        }

        // Populate trackLayers with the required assets from the layer matrix
        node.gameObject.SetActive(true);

        // Find new layers to add to this
        ThemedLayerMatrices themedMatrices;
        if (!themedLayerMatrices.TryGetValue(pItem.themeContext, out themedMatrices))
        {
            throw new Exception("[TrackBuilder] AddTrack: TrackLayerMatrix has not been built for theme context: " + pItem.themeContext);
        }

        TrackLayerMeta baseMeta = null, decorationMeta = null, laneItemMeta = null, boostMeta = null;

        // We shouldn't be playing laneitems or boosts on tracks that don't supply them. This is breaking things.
        // Boosts previously just did nothing but we were sometimes spawning layers onto the base mesh.
        if (laneItemMatrix != null && !string.IsNullOrEmpty(pItem.laneitem) && !laneItemMatrix.TryGetMeta(pItem.laneitem, out laneItemMeta))
        {
            throw new Exception("[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:" + pItem.laneitem + " can be used on " + pItem.trackPrefabPath +
                ". ( Layer Meta not found in themed Matrix:" + laneItemMatrix.name + " for theme context:" + pItem.themeContext + ")");
        }

        if (boostLayerMatrix != null && !string.IsNullOrEmpty(pItem.boostLayer) && !boostLayerMatrix.TryGetMeta(pItem.boostLayer, out boostMeta))
        {
            throw new Exception("[TrackBuilder] AddTrack: LaneItemMatrix TracklayerMatrix does not specify layer:" + pItem.boostLayer + " can be used on " + pItem.trackPrefabPath +
                ". ( Layer Meta not found in themed Matrix:" + boostLayerMatrix.name + " for theme context:" + pItem.themeContext + ")");
        }

        if (!string.IsNullOrEmpty(pItem.baseMesh) && !themedMatrices.baseMesh.TryGetMeta(pItem.baseMesh, out baseMeta))
        {
            throw new Exception("[TrackBuilder] AddTrack: BaseMesh TrackLayerMatrix does not specify layer:" + pItem.baseMesh + " can be used on " + pItem.trackPrefabPath +
                ". ( Layer Meta not found in themed Matrix:" + themedMatrices.baseMesh.name + " for theme context:" + pItem.themeContext + ")");
        }

        if (!string.IsNullOrEmpty(pItem.decoration) && !themedMatrices.decorations.TryGetMeta(pItem.decoration, out decorationMeta))
        {
            throw new Exception("[TrackBuilder] AddTrack: Decorations TrackLayerMatrix does not specify layer:" + pItem.decoration + " can be used on " + pItem.trackPrefabPath +
                ". ( Layer Meta not found in themed Matrix:" + themedMatrices.decorations.name + " for theme context:" + pItem.themeContext + ")");
        }

        node.AddTrackLayers(pItem.speed, pItem.themeContext,
            laneItemMeta, baseMeta, boostMeta, decorationMeta,
            laneItemMeta == null ? -1 : laneItemMeta.DequeueConfigIdx(pItem.speed),
            baseMeta == null ? -1 : baseMeta.DequeueConfigIdx(pItem.speed),
            decorationMeta == null ? -1 : decorationMeta.DequeueConfigIdx(pItem.speed),
            boostMeta == null ? -1 : boostMeta.DequeueConfigIdx(pItem.speed)
        );

        return node;
    }

    public bool TryGetPool(string pTrackPath, out TrackNodePool pPool)
    {
        return trackPoolsDict.TryGetValue(pTrackPath, out pPool);
    }


    /*
    =============================================================
    Track Management
    =============================================================
    */
    public void SetCurrentNode(TrackNode pNode, int pCullStartOffset)
    {
        this.current = pNode;
        if (current != null)
        {
            current.parentPool.playCount++;

            TrackNode cullStart = current;
            for (int i = 0; i < pCullStartOffset; i++)
            {
                cullStart = cullStart.parentNode;
                if (cullStart == null)
                {
                    // We don't have enough previous tracks to cull and didn't find any parents.
                    return;
                }
            }

            CullBefore(cullStart);
        }
        else
        {
            CullActiveTracks();
        }
    }

    public void CullActiveTracks()
    {
        this.current = null;

        while (activeTracks.Count > 0)
        {
            TrackNode node = activeTracks[activeTracks.Count - 1];
            if (node != null)
                CullNode(node);
            else
                activeTracks.RemoveAt(activeTracks.Count - 1);
        }

        DestroyImmediate(activePooledTrackGroup.gameObject);
    }


    void CullNode(TrackNode pNode)
    {
        activeTracks.Remove(pNode);
        pNode.Disconnect();
        pNode.parentPool.ReturnToPool(pNode);
    }


    public void CullBefore(TrackNode node)
    {
        List<TrackNode> culls = new List<TrackNode>();
        node.FindAllPrevious(ref culls);

        for (int i = 0; i < culls.Count; i++)
        {
            CullNode(culls[i]);
        }
    }

    public void UpdateFromCurrentNode(float pTravelT, TrackNode.LayerMgrFlags pUpdateLayers)
    {
        var travel = current.GetApproximateDistanceFromTravelInTrack(pTravelT);
        current.UpdateNodeTree(travel, this.objectRangeAhead, this.objectRangeBehind, this.assetRangeAhead, this.assetRangeBehind, TrackLayer.RangeType.Partial, pUpdateLayers);
    }

    public int FindActiveLayerCount()
    {
        return current ? current.FindRoot().FindMaxDepth() : 0;
    }

    public int FindLayersAhead()
    {
        return current ? current.FindMaxDepth() : 0;
    }

    public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
    {
        for (int i = 0; i < activeTracks.Count; i++)
        {
            if (activeTracks[i].trackInstance == pTrackInstance)
                return activeTracks[i];
        }

        return null;
    }

    /*
    =============================================================
    Track Search
    =============================================================
    */
    public bool FindClosestNodeFast(float pPosZ, out TrackNode pNode, out float pTravelNormalised)
    {
        for (int i = 0; i < activeTracks.Count; i++)
        {
            TrackNode node = activeTracks[i];
            float trackStart = node.trackInstance.instance.transform.position.z;
            float trackLen = node.GetApproxLength();

            if (pPosZ < trackStart + trackLen)
            {
                pNode = node;
                pTravelNormalised = Mathf.Clamp01((pPosZ - trackStart) / trackLen);
                return pPosZ >= trackStart;
            }
            else if (i == activeTracks.Count - 1)
            {
                pNode = node;
                pTravelNormalised = 1;
                return false;
            }
        }
        pNode = null;
        pTravelNormalised = 0;
        return false;
    }

    public TrackNode FindClosestNode(Vector3 pPos, out ClosestSplineResult pClosest)
    {
        pClosest = new ClosestSplineResult();
        int closestNodeId = -1;

        // Find closest lane node (so we can use travel of that after)
        for (int i = 0; i < activeTracks.Count; i++)
        {
            var closest = activeTracks[i].trackInstance.FindClosestPointOnLanes(pPos);

            if (!pClosest.HasResult() || closest.distanceSqToSpline < pClosest.distanceSqToSpline)
            {
                pClosest = closest;
                closestNodeId = i;
            }
        }

        if (closestNodeId != -1)
        {
            return activeTracks[closestNodeId];
        }

        return null;
    }
}
