/*
 * Placeholder pickup data listing candidate pickup prefabs plus a fallback; it is hidden during
 * boost and not destroyed when boost ends. Pool sizing adds one of each candidate and one
 * fallback, and mirroring rewrites every path through TrackSystemHelper.TryMirrorAssetPath.
 */
using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

[Serializable]
public class PlaceholderPickupData : TrackObjectData
{
    [ResManAssetAttribute("Prefabs/Pickups/", ".prefab")]
    public List<string> validPickupModels = new List<string>();

    public float pickupSelectionRange = 60f;

    [ResManAsset("Prefabs/Pickups/", ".prefab")]
    public string fallbackPickupModel;

    public override bool visibleDuringBoost
    {
        get
        {
            return false;
        }
    }

    public override bool destroyOnBoostEnd
    {
        get
        {
            return false;
        }
    }

    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        // Adds one per list entry, so a path listed twice is counted twice.
        for (int i = 0; i < validPickupModels.Count; i++)
        {
            if (pAssetCounts.ContainsKey(validPickupModels[i]))
            {
                pAssetCounts[validPickupModels[i]] += 1;
            }
            else
            {
                pAssetCounts.Add(validPickupModels[i], 1);
            }
        }

        // The fallback is counted as well, so a path that is both a candidate and the fallback
        // gets 2.
        if (pAssetCounts.ContainsKey(fallbackPickupModel))
        {
            pAssetCounts[fallbackPickupModel] += 1;
        }
        else
        {
            pAssetCounts.Add(fallbackPickupModel, 1);
        }
    }

    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
        for (int i = 0; i < validPickupModels.Count; i++)
        {
            string mirroredPath;
            // Each entry is replaced in place by the out value.
            TrackSystemHelper.TryMirrorAssetPath(validPickupModels[i], out mirroredPath);
            validPickupModels[i] = mirroredPath;
        }
        // The fallback is passed as its own out argument, so the result overwrites the field
        // directly.
        TrackSystemHelper.TryMirrorAssetPath(fallbackPickupModel, out fallbackPickupModel);
    }
}
