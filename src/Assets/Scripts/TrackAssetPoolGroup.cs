/*
 * Manages the asset pools of one theme, keyed by resource path, using two maps. uniquePools holds
 * each pool once under the path it was created for; poolMap holds those same entries plus alias
 * paths that share an existing pool. Lookups go through poolMap, while resets, step totals and
 * destruction go through uniquePools, so a shared pool is handled once. UpdateInstanceCounts grows
 * or shrinks pools toward their targets as a coroutine and, for a destroy-only update, drops pools
 * whose target is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrackAssetPoolGroup : MonoBehaviour
{
    [System.Flags]
    public enum UpdateType
    {
        /// <summary>
        /// These are flags: All combines both bits, and ShouldUpdate tests each bit separately.
        /// </summary>
        Add = (1<<0),
        Destroy = (1<<1),
        All = Add | Destroy
    }

    Dictionary<string, AssetPool> uniquePools = new Dictionary<string, AssetPool>();
    /// <summary>
    /// Contains every key of uniquePools plus the alias keys added by AddAssetPoolMap.
    /// </summary>
    Dictionary<string, AssetPool> poolMap = new Dictionary<string, AssetPool>();

    public AssetPool AddAssetPool(Object pReference, string pResManAssetPath, int pTargetInstances)
    {
        // The new AssetPool receives this holder GameObject, named after the path and parented
        // under this object; a duplicate path makes Dictionary.Add throw.
        Transform poolHolder = new GameObject(ResourceMan.ResMan.PrettyAssetName(pResManAssetPath)).transform;
        poolHolder.parent = transform;

        AssetPool newPool = new AssetPool(pReference, pTargetInstances, poolHolder);
        uniquePools.Add(pResManAssetPath, newPool);
        poolMap.Add(pResManAssetPath, newPool);

        return newPool;
    }

    public AssetPool AddAssetPool(IAssetFactory pAssFactory, string pResManAssetPath, int pTargetInstances)
    {
        Transform poolHolder = new GameObject(ResourceMan.ResMan.PrettyAssetName(pResManAssetPath)).transform;
        poolHolder.parent = transform;

        AssetPool newPool = new AssetPool(pAssFactory, pResManAssetPath, pTargetInstances, poolHolder);
        uniquePools.Add(pResManAssetPath, newPool);
        poolMap.Add(pResManAssetPath, newPool);

        return newPool;
    }

    public void AddAssetPoolMap(string pOriginalResManPath, string pLinkedResManPath)
    {
        AssetPool srcPool;
        // An alias must point at a pool registered under its own path; linking to another alias
        // throws, so alias chains cannot form.
        if (!uniquePools.TryGetValue(pOriginalResManPath, out srcPool))
        {
            throw new System.Exception("Asset Pool Group did not contain a pool for " + pOriginalResManPath + " when trying to link to: " + pLinkedResManPath);
        }

        if(poolMap.ContainsKey(pLinkedResManPath))
        {
            throw new System.Exception("Asset pool already contains a pool for the link " + pLinkedResManPath);
        }

        poolMap.Add(pLinkedResManPath, srcPool);
    }

    public void ResetAllTargetInstances()
    {
        Dictionary<string, AssetPool>.Enumerator assetPoolEnum = uniquePools.GetEnumerator();
        while (assetPoolEnum.MoveNext())
        {
            assetPoolEnum.Current.Value.targetInstanceCount = 0;
        }
    }
    
    public void ResetHighWatermarkUsage()
    {
        var enumerator = uniquePools.GetEnumerator();
        while (enumerator.MoveNext())
        {
            enumerator.Current.Value.ResetHighWatermark();
        }
    }

    private bool ShouldUpdate(UpdateType pUpdateType, int pInstancesToBuild)
    {
        // Negative counts mean instances to remove. For example, instancesToBuild of -3 returns
        // false with UpdateType.Add and true with Destroy or All, while zero never updates.
        if(pInstancesToBuild == 0)
        {
            return false;
        }
        if (pInstancesToBuild > 0 && (pUpdateType & UpdateType.Add) == 0)
        {
            return false; // Not Building
        }
        if(pInstancesToBuild < 0 && (pUpdateType & UpdateType.Destroy) == 0)
        {
            return false; // Not Destroying
        }
        return true;
    }
    
    public IEnumerator UpdateInstanceCounts(UpdateType pUpdateType, YieldTimer pTimer, System.Action<float> pOnProgressReport = null)
    {
        int targetSteps = 0;
        var assetPoolEnum = uniquePools.GetEnumerator();
        while (assetPoolEnum.MoveNext())
        {
            AssetPool pool = assetPoolEnum.Current.Value;

            if (ShouldUpdate(pUpdateType, pool.instancesToBuild))
            {
                // The step total comes from uniquePools, so a pool reached through aliases is
                // counted once.
                targetSteps += pool.UpdateInstanceStepsRemaining;
            }
        }

        List<string> emptyPoolKeys = new List<string>(poolMap.Count);
        int steps = 0;
        // Updates walk poolMap, so a shared pool is reached once per key that maps to it, and each
        // visit rechecks ShouldUpdate against the pool's current instancesToBuild.
        assetPoolEnum = poolMap.GetEnumerator();
        while (assetPoolEnum.MoveNext())
        {
            AssetPool pool = assetPoolEnum.Current.Value;

            if(ShouldUpdate(pUpdateType, pool.instancesToBuild))
            {
                while (pool.UpdateInstanceCountNextStep())
                {
                    ++steps;
                    if (pOnProgressReport != null)
                    { 
                        pOnProgressReport(((float)steps) / targetSteps);
                    }
                    // Yields can happen inside a pool's steps as well as between pools, so a large
                    // pool's work can be spread over several resumes.
                    if (pTimer.ShouldYield())
                    {
                        yield return null;
                        pTimer.ResumedFromYield();
                    }
                }
            }
            // Pools are removed only when the update type is exactly Destroy; an All update leaves
            // zero-target pools in place.
            if(pUpdateType == UpdateType.Destroy && pool.targetInstanceCount == 0)
            {
                emptyPoolKeys.Add(assetPoolEnum.Current.Key);
            }

            if (pTimer.ShouldYield())
            {
                yield return null;
                pTimer.ResumedFromYield();
            }
        }

        // Keys are collected first and removed after the enumeration, because changing a
        // Dictionary while enumerating it invalidates the enumerator.
        int emptyKeyIdx = emptyPoolKeys.Count;
        while((--emptyKeyIdx) >= 0)
        {
            // Alias keys are absent from uniquePools, so only a pool's own key destroys it, while
            // every collected key is dropped from poolMap.
            if (uniquePools.ContainsKey(emptyPoolKeys[emptyKeyIdx]))
            {
                uniquePools[emptyPoolKeys[emptyKeyIdx]].Destroy();
                uniquePools.Remove(emptyPoolKeys[emptyKeyIdx]);
            }
            poolMap.Remove(emptyPoolKeys[emptyKeyIdx]);
        }
    }

    public bool TryGetAssetPool(string pResManAsset, out AssetPool pPool)
    {
        return poolMap.TryGetValue(pResManAsset, out pPool);
    }

    public bool HasAssetPool(string pResManAsset)
    {
        return poolMap.ContainsKey(pResManAsset);
    }

    public AssetPool GetAssetPool(string pResManAsset)
    {
        // The indexer throws KeyNotFoundException for an unknown path; use TryGetAssetPool when
        // the path may be absent.
        return poolMap[pResManAsset];
    }

    public Dictionary<string, AssetPool>.Enumerator GetUniquePoolsEnumerator()
    {
        return uniquePools.GetEnumerator();
    }

    public int GetUniquePoolsCount()
    {
        return uniquePools.Count;
    }

    public Dictionary<string, AssetPool>.Enumerator GetAssetPoolEnumerator()
    {
        return poolMap.GetEnumerator();
    }

    public void DestroyPools()
    {
        Dictionary<string, AssetPool>.Enumerator uniquePoolEnum = uniquePools.GetEnumerator();
        while (uniquePoolEnum.MoveNext())
        {
            uniquePoolEnum.Current.Value.Destroy();
            Destroy(uniquePoolEnum.Current.Value.parentTransform.gameObject);
        }
        uniquePools.Clear();
        // Alias entries are simply cleared, since their pools were already destroyed through
        // uniquePools.
        poolMap.Clear();
    }
}
