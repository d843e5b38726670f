/*
 * Helper over a parent object whose children are track layers: it shows one child at a time, moves
 * the selection by position, difficulty, name or category, and runs batch edits over each child's
 * pickup data. The index field is the shared cursor. Every cycle method moves it and then calls
 * ActivateItem, which activates that child and deactivates all the others. currentName and
 * currentDifficulty mirror the selected layer, and searchCount reports how many matches the last
 * search found. The batch edits set applyVisuals to true when they finish.
 */
using System;
using System.Linq;
using UnityEngine;

public class LayerDevelopmentHelper : MonoBehaviour
{
    /// <summary>
    /// Child index of the layer being shown; CycleNext and CyclePrevious wrap it around the child
    /// count.
    /// </summary>
    public int index = 0;
    public string currentName;
    public float currentDifficulty;
    public int shadowCount;

    public bool recieveShadowActive = false;
    public bool castShadowActive = false;
    public bool layerSpecificOverride = false;
    /// <summary>
    /// Snap tolerance that CleanCoinPaths uses around the lane offsets 0, ±1.5 and ±3.
    /// </summary>
    public float keyValueRange = 0.2f;
    public string searchName = "";
    public float searchDifficulty = 0;
    public bool nameOverride = false;
    public bool categoryOverride = false;
    /// <summary>
    /// Set once the first match of a search has been selected, so later matches only add to
    /// searchCount.
    /// </summary>
    bool lockIndex = false;
    public int searchCount;
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory searchCategoryInclude;
    public int targetLayer;
    public bool applyVisuals;
    public string pickupName;

    /// <summary>
    /// Exactly one child stays active when index is in range; when it is not, every child is turned
    /// off.
    /// </summary>
    private void ActivateItem() {
        for (int i = 0; i < transform.childCount; i++)
        {
            bool correctIndex = i == index;
            transform.GetChild(i).gameObject.SetActive(correctIndex);
        }
    }

    /// <summary>
    /// Advances one child with wrap-around, shows it and refreshes currentName; for example, with 3
    /// children, index 2 moves to 0.
    /// </summary>
    public void CycleNext() {
        index++;
        if (index >= transform.childCount) {
            index = 0;
        }
        ActivateItem();
        // currentDifficulty keeps the previous layer's value when the new child has no TrackLayer.
        currentName = transform.GetChild(index).gameObject.name;
        if (transform.GetChild(index).gameObject.GetComponent<TrackLayer>() != null)
        {
            currentDifficulty = transform.GetChild(index).gameObject.GetComponent<TrackLayer>().difficultyRating;
        }
    }

    public void CyclePrevious() {
        index--;
        if (index < 0) {
            // Stepping back from 0 wraps to the last child.
            index = transform.childCount - 1;
        }
        ActivateItem();
        currentName = transform.GetChild(index).gameObject.name;
        if (transform.GetChild(index).gameObject.GetComponent<TrackLayer>() != null)
        {
            currentDifficulty = transform.GetChild(index).gameObject.GetComponent<TrackLayer>().difficultyRating;
        }
    }

    /// <summary>
    /// Scans childCount children starting just after index and wrapping around, so the current
    /// layer is tested last; with 4 children and index 1, the order is 2, 3, 0, 1. The first match
    /// becomes the selection, and searchCount counts every match in the scan. Difficulty is
    /// compared with exact float equality. If nothing matches, index is unchanged.
    /// </summary>
    public void CylcleDifficultyNext() {
        searchCount = 0;
        lockIndex = false;
        var tmpIndex = index;
        int i = 0;
        while (i++ < transform.childCount) {
            tmpIndex++;
            if (tmpIndex >= transform.childCount) {
                tmpIndex = 0;
            }

            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            if (layer != null && layer.difficultyRating == searchDifficulty){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    /// <summary>
    /// Backward counterpart of CylcleDifficultyNext, but the loop runs childCount - 1 times, so the
    /// current layer is never tested; with 4 children and index 1, the order is 0, 3, 2. When the
    /// current layer is the only match, the selection stays put and searchCount is 0.
    /// </summary>
    public void CylcleDifficultyPrevious() {
         searchCount = 0;
         lockIndex = false;
        var tmpIndex = index;
        int i = transform.childCount - 1;
        while (i-- > 0) {
            tmpIndex--;
            if (tmpIndex < 0) {
                tmpIndex = transform.childCount - 1;
            }
            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            if (layer != null && layer.difficultyRating == searchDifficulty){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    public void CycleNameNext() {
        searchCount = 0;
        lockIndex = false;
        var tmpIndex = index;
        int i = 0;
        while (i++ < transform.childCount) {
            tmpIndex++;
            if (tmpIndex >= transform.childCount) {
                tmpIndex = 0;
            }
            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            // An empty searchName matches nothing; otherwise any layer whose name contains it as a
            // case-sensitive substring counts.
            if (layer != null && layer.name.Contains(searchName) && searchName != ""){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    /// <summary>
    /// Same backward scan as CylcleDifficultyPrevious, using the name test, so the current layer is
    /// skipped here too.
    /// </summary>
    public void CycleNamePrevious() {
        searchCount = 0;
        lockIndex = false;
        var tmpIndex = index;
        int i = transform.childCount - 1;
        while (i-- > 0) {
            tmpIndex--;
            if (tmpIndex < 0) {
                tmpIndex = transform.childCount - 1;
            }
            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            if (layer != null && layer.name.Contains(searchName) && searchName != ""){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    public void CycleCategoryNext() {
        searchCount = 0;
        lockIndex = false;
        var tmpIndex = index;
        int i = 0;
        while (i++ < transform.childCount) {
            tmpIndex++;
            if (tmpIndex >= transform.childCount) {
                tmpIndex = 0;
            }
            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            // Matches only when the flags equal searchCategoryInclude exactly, not when they
            // merely share a flag.
            if (layer != null && layer.categoryFlags == searchCategoryInclude){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    public void CycleCategoryPrevious() {
        searchCount = 0;
        lockIndex = false;
        var tmpIndex = index;
        int i = transform.childCount - 1;
        while (i-- > 0) {
            tmpIndex--;
            if (tmpIndex < 0) {
                tmpIndex = transform.childCount - 1;
            }
            var layer = transform.GetChild(tmpIndex).GetComponent<TrackLayer>();
            if (layer != null && layer.categoryFlags == searchCategoryInclude){
                if (!lockIndex){
                    lockIndex = true;
                    index = tmpIndex;
                    ActivateItem();
                    currentName = layer.name;
                    currentDifficulty = layer.difficultyRating;
                }
                searchCount++;
            }
        }
    }

    /// <summary>
    /// Returns null when index is past the last child or when that child has no TrackLayer.
    /// </summary>
    public TrackLayer GetCurrent() {
        TrackLayer layer = null;
        if (index < transform.childCount){
            layer = transform.GetChild(index).gameObject.GetComponent<TrackLayer>();
        }
        return layer;
    }

    public void ApplyShadowChanges() {
        shadowCount = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject g = transform.GetChild(i).gameObject;
            throw new System.Exception("TrackLayerSplineScatter has been replaced by ScatterSplineData, ScatterSplineLayerView & ScatterSplineTrackView, is this code redundant?");
        }

        if (shadowCount == 0) { Debug.Log("[TrackBuilder] No changes were made. Either the object already match their target settings or if you are using the layer overide the object's mesh renderers may not be in the target layer.");
            return;}

        Debug.Log("[TrackBuilder] Changed Shadow Settings on: " + shadowCount + " objects within the track layers.");
    }

    /// <summary>
    /// Rebuilds splineOffsetCurveX for every PickupPathData under each child, inactive ones
    /// included, one key at a time. Values within keyValueRange of 0, ±1.5 or ±3 snap to that
    /// value; other values are kept and logged. Times are copied, and finite tangents have their
    /// sign flipped.
    /// </summary>
    public void CleanCoinPaths() {
        int count = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject layer = transform.GetChild(i).gameObject;
            TrackLayer t = layer.GetComponent<TrackLayer>();
            foreach (var cPath in layer.GetComponentsInChildren<PickupPathData>(true))
            {
                if (cPath.splineOffsetCurveX != null)
                {
                    // The curve is replaced by one built from fresh Keyframe structs, so only
                    // value, time and the two tangents carry over; any other key fields start at
                    // their defaults.
                    Keyframe[] tmpKeys = new Keyframe[cPath.splineOffsetCurveX.length];
                    for (int j = 0; j < cPath.splineOffsetCurveX.length; j++)
                    {
                        
                            // With keyValueRange 0.2, a key at 1.42 lies within 0.08 of 1.5 and
                            // becomes 1.5, while a key at 0.9 matches no target and is kept.
                            if (Mathf.Abs(cPath.splineOffsetCurveX.keys[j].value - 0f) < keyValueRange) {
                                count++;
                                Debug.Log(cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = 0f;
                            }
                            else if (Mathf.Abs(cPath.splineOffsetCurveX.keys[j].value - 1.5f) < keyValueRange){
                                count++;
                                Debug.Log(cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = 1.5f;
                            }
                            else if (Mathf.Abs(cPath.splineOffsetCurveX.keys[j].value - 3f) < keyValueRange){
                                count++;
                                Debug.Log(cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = 3f;
                            }
                            else if (Mathf.Abs(cPath.splineOffsetCurveX.keys[j].value - -1.5f) < keyValueRange){
                                count++;
                                Debug.Log(cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = -1.5f;
                            }
                            else if (Mathf.Abs(cPath.splineOffsetCurveX.keys[j].value - -3f) < keyValueRange){
                                count++;
                                Debug.Log(cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = -3f;
                            }
                            else 
                            {
                                Debug.Log("FOUND INCORRECT KEY VAlUE!!!!!!..." + cPath.splineOffsetCurveX.keys[j].time + "..." + cPath.splineOffsetCurveX.keys[j].value);
                                tmpKeys[j].value = cPath.splineOffsetCurveX.keys[j].value;
                            }
                        
                        
                        tmpKeys[j].time = cPath.splineOffsetCurveX.keys[j].time;

                        // Infinite tangents, which Unity uses for stepped keys, are copied without
                        // the sign change.
                        if (float.IsInfinity(cPath.splineOffsetCurveX.keys[j].inTangent))
                        {
                            tmpKeys[j].inTangent = cPath.splineOffsetCurveX.keys[j].inTangent;
                        }
                        else
                        {
                            tmpKeys[j].inTangent = -cPath.splineOffsetCurveX.keys[j].inTangent;
                        }
                        if (float.IsInfinity(cPath.splineOffsetCurveX.keys[j].outTangent))
                        {
                            tmpKeys[j].outTangent = cPath.splineOffsetCurveX.keys[j].outTangent;
                        }
                        else
                        {
                            tmpKeys[j].outTangent = -cPath.splineOffsetCurveX.keys[j].outTangent;
                        }
                    }
                    
                    cPath.splineOffsetCurveX = new AnimationCurve(tmpKeys);
                }
                
            }
            // count is not reset per child, so each log shows the running total over the children
            // processed so far.
            Debug.Log("Objects Found: " + count);

            

            applyVisuals = true;
        }
    }

    /// <summary>
    /// Removes the first entry equal to pickupName from each
    /// PlaceholderPickupData.validPickupModels list and each JumpPathData.placeholderPickups list
    /// under every child. A list holding the name twice loses only one copy per call. count is the
    /// number of lists changed.
    /// </summary>
    public void EditPickPlaceholders() {
        int count = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject layer = transform.GetChild(i).gameObject;
            TrackLayer t = layer.GetComponent<TrackLayer>();
            foreach (var cPlaceholder in layer.GetComponentsInChildren<PlaceholderPickupData>(true))
            {
                // This local index shadows the selection field of the same name.
                int index = cPlaceholder.validPickupModels.FindIndex(isName);

                // A null or empty pickupName turns removal off entirely.
                if (index != -1 && !String.IsNullOrEmpty(pickupName)) {
                    cPlaceholder.validPickupModels.RemoveAt(index);
                    Debug.Log("Layer: " + layer);
                    count++;
                }
            }

            foreach (var jumpPath in layer.GetComponentsInChildren<JumpPathData>(true))
            {
                int index = jumpPath.placeholderPickups.FindIndex(isName);

                if (index != -1 && !String.IsNullOrEmpty(pickupName)) {
                    jumpPath.placeholderPickups.RemoveAt(index);
                    Debug.Log("Layer: " + layer);
                    count++;
                }
            }

        }
        Debug.Log("[TrackBuilder] Found: " + count + " Objects");
        applyVisuals = true;
    }

    /// <summary>
    /// Exact, case-sensitive comparison used as the FindIndex predicate.
    /// </summary>
    bool isName(string name) {
        return name == pickupName;
    }

    public void ConvertOldLayerObjects() {
        int count = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject layer = transform.GetChild(i).gameObject;
            TrackLayer t = layer.GetComponent<TrackLayer>();
            foreach (var cPlaceholder in layer.GetComponentsInChildren<PlaceholderPickupData>(true))
            {
            }
        }
        Debug.Log("[TrackBuilder] Found: " + count + " Objects");
        applyVisuals = true;
    }
}
