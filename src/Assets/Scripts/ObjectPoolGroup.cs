/*
 * Keeps one AssetPool per System.Type, each with its own holder GameObject parented under this
 * component's object. Pools are registered with AddAssetPool and looked up by type. The
 * UpdateInstanceCounts coroutine steps them toward their target sizes, and DestroyPools tears them
 * all down together with their holders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectPoolGroup : MonoBehaviour
{
    Dictionary<System.Type, AssetPool> assetPools = new Dictionary<System.Type, AssetPool>();

    public AssetPool AddAssetPool(System.Type pType, UnityEngine.Object pReferenceObject, int pTargetInstances = 0)
    {
        Transform poolHolder = new GameObject(pReferenceObject.name).transform;
        poolHolder.parent = transform;

        AssetPool newPool = new AssetPool(pReferenceObject, pTargetInstances, poolHolder);
        // Dictionary.Add throws ArgumentException if a pool for this type already exists.
        assetPools.Add(pType, newPool);

        return newPool;
    }

    public IEnumerator UpdateInstanceCounts(YieldTimer pTimer, System.Action<float> pOnProgressReport = null)
    {
        // The first pass totals the remaining steps of all pools, so progress is reported as a
        // fraction of the whole group; for example, 3 of 12 steps gives 0.25.
        int targetSteps = 0;
        Dictionary<System.Type, AssetPool>.Enumerator assetPoolEnum = assetPools.GetEnumerator();
        while(assetPoolEnum.MoveNext())
        {
            AssetPool pool = assetPoolEnum.Current.Value;

            targetSteps += pool.UpdateInstanceStepsRemaining;
        }

        int steps = 0;
        assetPoolEnum = assetPools.GetEnumerator();
        while (assetPoolEnum.MoveNext())
        {
            AssetPool pool = assetPoolEnum.Current.Value;
            while (pool.UpdateInstanceCountNextStep())
            {
                steps++;
                if (pOnProgressReport != null)
                {
                    pOnProgressReport(((float)steps) / ((float)targetSteps));
                }
            }

            // The timer is checked only after a pool has run all of its steps, so a single pool's
            // work never has a yield in the middle.
            if (pTimer.ShouldYield())
            {
                yield return 0;
                pTimer.ResumedFromYield();
            }
        }
    }

    public bool TryGetAssetPool(System.Type pType, out AssetPool pPool)
    {
        return assetPools.TryGetValue(pType, out pPool);
    }

    public bool HasAssetPool(System.Type pType)
    {
        return assetPools.ContainsKey(pType);
    }

    /// <summary>
    /// Performs the same lookup as TryGetAssetPool.
    /// </summary>
    public bool TryGetValue(System.Type pType, out AssetPool pPool)
    {
        return assetPools.TryGetValue(pType, out pPool);
    }

    public void DestroyPools()
    {
        Dictionary<System.Type, AssetPool>.Enumerator assetPoolEnum = assetPools.GetEnumerator();
        while(assetPoolEnum.MoveNext())
        {
            assetPoolEnum.Current.Value.Destroy();
            // Each pool is destroyed before its holder GameObject. The dictionary is cleared only
            // after the loop, because removing entries during enumeration would invalidate the
            // enumerator.
            Destroy(assetPoolEnum.Current.Value.parentTransform.gameObject);
        }
        assetPools.Clear();
    }

    public void ResetAllTargetInstances()
    {
        Dictionary<System.Type, AssetPool>.Enumerator assetPoolEnum = assetPools.GetEnumerator();
        while (assetPoolEnum.MoveNext())
        {
            // Only the targets are zeroed; no instances are created or destroyed here.
            assetPoolEnum.Current.Value.targetInstanceCount = 0;
        }
    }
}
