/*
 * Holds one TrackAssetPoolGroup child per theme name, plus a stack of ResourceMan.Context values
 * that decides which themes an asset path is searched in. Callers push a context before taking
 * assets; TryTake and Take use the top of the stack, while TryTakeWithContext accepts an explicit
 * context. UpdatePoolInstanceCounts runs each theme group's own update coroutine in turn and
 * scales their progress into one overall fraction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ThemePoolGroup : MonoBehaviour, IThemedAssetPool
{
    Dictionary<string, TrackAssetPoolGroup> themedPools = new Dictionary<string, TrackAssetPoolGroup>();
    Stack<ResourceMan.Context> contextStack = new Stack<ResourceMan.Context>();
    public ResourceMan.Context currentContext
    {
        // Stack.Peek throws InvalidOperationException when no context has been pushed, so this
        // property and TryTake need at least one PushThemeContext first.
        get { return contextStack.Peek(); }
    }

    public Dictionary<string, TrackAssetPoolGroup>.Enumerator GetThemedPoolEnumerator()
    {
        return themedPools.GetEnumerator();
    }

    public TrackAssetPoolGroup[] GetThemedPoolGroups()
    {
        return themedPools.Values.ToArray();
    }

    public int themedPoolCount
    {
        get { return themedPools.Count; }
    }

    public void PushThemeContext(ResourceMan.Context state)
    {
        contextStack.Push(state);
    }

    public void PopThemeContext()
    {
        // Pops must match earlier pushes; popping an empty stack throws InvalidOperationException.
        contextStack.Pop();
    }

    public int stateStackCount
    {
        get { return contextStack.Count; }
    }
    
    public bool TryGetAssetPoolGroup(string pTheme, out TrackAssetPoolGroup pPool)
    {
        return themedPools.TryGetValue(pTheme, out pPool);
    }

    /// <summary>
    /// A theme that already has a group makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public TrackAssetPoolGroup CreatePoolGroup(string theme)
    {
        //AssetPool is not a monobehaviour so we must create child holders to manage sub pools per resman path
        TrackAssetPoolGroup newPool = new GameObject("PoolGroup:" + theme).AddComponent<TrackAssetPoolGroup>();
        newPool.transform.parent = transform;
        
        //Store which theme the holder represents
        themedPools.Add(theme, newPool);
        return newPool;
    }
    
    public void ResetAllTargetInstances()
    {
        Dictionary<string, TrackAssetPoolGroup>.Enumerator poolGroupEnum = themedPools.GetEnumerator();
        while (poolGroupEnum.MoveNext())
        {
            poolGroupEnum.Current.Value.ResetAllTargetInstances();
        }
    }

    public IEnumerator UpdatePoolInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateType, YieldTimer pYieldTimer, System.Action<float> pOnProgressReport = null)
    {
        Dictionary<string, TrackAssetPoolGroup>.Enumerator poolGroupEnum = themedPools.GetEnumerator();

        int i = 0;
        while(poolGroupEnum.MoveNext())
        {
            TrackAssetPoolGroup assetPoolGroup = poolGroupEnum.Current.Value;

            // Each group's progress p, from 0 to 1, is mapped into its slot of the whole. With 4
            // groups, the second group (i = 1) at half progress reports (1 + 0.5) / 4 = 0.375.
            var coroutineIter = assetPoolGroup.UpdateInstanceCounts(pUpdateType, pYieldTimer, (float progress) =>
            {
                if (pOnProgressReport != null)
                {
                    pOnProgressReport((i + progress) / themedPools.Count);
                }
            });

            // The inner coroutine is driven by hand; its yields are passed on only when the timer
            // says to yield, and otherwise the loop keeps stepping it straight away.
            while (coroutineIter.MoveNext())
            {
                if (pYieldTimer.ShouldYield())
                {
                    yield return coroutineIter.Current;
                    pYieldTimer.ResumedFromYield();
                }
            }

            ++i;
        }
    }

    public bool TryTake(string pAssetPath, out AssetToken pAssetToken)
    {
        return TryTakeWithContext(pAssetPath, contextStack.Peek(), out pAssetToken);
    }

    public bool TryTakeWithContext(string pAssetPath, ResourceMan.Context state, out AssetToken pAssetToken)
    {
        // Walks the context's entries from the last index down to the first, so later themes take
        // precedence: with [base, winter] and the path present in both, winter's pool is used.
        int stateCounter = state.count;
        while((--stateCounter) >= 0)
        {
            TrackAssetPoolGroup themePool;
            AssetPool assetPool;
            // Every theme named in the context must have a group; a missing one throws, listing
            // the known themes, instead of being skipped.
            if (!themedPools.TryGetValue(state[stateCounter], out themePool))
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (string pool in themedPools.Keys)
                {
                    sb.Append(pool + ", ");
                }
                throw new System.Exception("Fatal error; Asset:" + pAssetPath + " requested of theme:" + state + " but this theme context doesn't exist in the built ThemePoolGroups:" + sb);
            }
            if(themePool.TryGetAssetPool(pAssetPath, out assetPool))
            {
                // The first theme with a pool for the path decides the result. If that pool has no
                // free instances, the result is true with a null token, and earlier themes are not
                // tried.
                if (assetPool.freeInstances > 0)
                {
                    pAssetToken = assetPool.Take();
                    return true;
                }
                else
                {
                    pAssetToken = null;
                    return true;
                }
            }
        }

        // Returns false only when no theme in the context has a pool for this path.
        pAssetToken = null;
        return false;
    }

    public void Take(string pAssetPath, out AssetToken pAssetToken)
    {
        if (string.IsNullOrEmpty(pAssetPath))
        {
            Debug.LogError("[TrackBuilder] ThemePoolGroup.Take: Expected non-null AssetPath to Take", this.gameObject);
            pAssetToken = null;
            return;
        }

        // Three failures are logged separately: an empty path, no pool in any theme of the
        // context, and a pool that was found but is exhausted (true with a null token).
        if (!TryTake(pAssetPath, out pAssetToken))
        {
            Debug.LogError("[TrackBuilder] ThemePoolGroup: Expected: " + pAssetPath + " to be built. Current context:" + currentContext, this.gameObject);
            return;
        }

        if(pAssetToken == null)
        {
            Debug.LogError("[TrackBuilder] ThemePoolGroup: Asset Pool exhausted for Asset:" + pAssetPath + " in theme: "+ currentContext +" You need to increase pool sizes, or check assets are being returned", this.gameObject);
        }
    }
    
}
