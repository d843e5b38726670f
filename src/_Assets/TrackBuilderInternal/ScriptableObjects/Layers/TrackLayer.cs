/*
 * A scene component, active in edit mode, that keeps a list of speed-ranged configurations and a
 * set of child ITrackObjectData entries that each carry an activeConfigs bitmask, where bit i
 * stands for configuration i in list order. Adding, removing and swapping configurations also
 * rewrites those child bitmasks, and swapping also updates visualisationConfigMask, so list
 * positions and bit positions stay in step. A reference track, set through SetRefTrack, is baked
 * into cachedLocalSplines in the reference track's local space for gizmo drawing, and changing
 * dynamicLength drops that cache. Pool sizes are found by taking, per asset or view type, the
 * largest count any single configuration needs and scaling it by the iteration count and track
 * length from TrackLayerCache entries. Further methods mirror configurations, test-build views
 * onto a track, and throw ValidationException for missing themed assets or uncovered speeds.
 */
using ResourceMan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Battlehub.RTHandles;
using Curvy;
using System.Text;

/// <summary>
/// Holds the layer's configurations, reference track and category and theme filters; the track
/// object data and views live in child objects, mostly under the "Track Objects" child.
/// </summary>
[ExecuteInEditMode]
public class TrackLayer : MonoBehaviour, ValidationUtility.IValidatable
{
#region Inspector Variables
    /// <summary>
    /// Assigned only through SetRefTrack, which checks a non-null track with
    /// ValidateSetupForReference before storing it.
    /// </summary>
    [HideInInspector] [SerializeField] TrackRefBase _refTrack;
    [HideInInspector] public bool hideGizmos = false;
    /// <summary>
    /// Bit i selects configuration i for previewing. It is not serialized, so it starts at 0 after
    /// a reload, and at 0 GetFirstActiveConfiguration() returns null until CycleConfiguration or a
    /// caller sets a bit.
    /// </summary>
    [NonSerialized] public int visualisationConfigMask = 0;
    public DecorationLevel visualisationQuality;

    [SerializeField] [Multiline] string notes;
    /// <summary>
    /// List order defines the bit index used in every activeConfigs mask, so reorder only through
    /// AddConfiguration, SwapConfiguration or RemoveConfiguration, which move the bits along with
    /// the entries.
    /// </summary>
    [SerializeField] List<Configuration> configurations = new List<Configuration>();
    [Obsolete("Speed is the defining factor of difficulty now and these are defined per TrackLayer configuration.")]
    [HideInInspector]public float difficultyRating;

    [Serializable]
    public class Configuration
    {
        public string name = null;
        /// <summary>
        /// RunValidation skips configurations with this set when checking speed coverage;
        /// HasConfigurationsForSpeed does not look at it.
        /// </summary>
        public bool ignore = false;
        public float minSpeed = 0;
        /// <summary>
        /// Defaults to 0 here, which makes the range empty unless minSpeed is also 0;
        /// AddConfiguration sets it to 100 for new entries.
        /// </summary>
        public float maxSpeed;
        /// <summary>
        /// MirrorConfigs duplicates only configurations with this set.
        /// </summary>
        public bool mirrorable = true;

        /// <summary>
        /// Copies all five fields, name included, so a caller that wants a different name must
        /// overwrite it afterwards, as MirrorConfigs does.
        /// </summary>
        public void CopyFrom(Configuration pSrc)
        {
            this.name = pSrc.name;
            this.ignore = pSrc.ignore;
            this.minSpeed = pSrc.minSpeed;
            this.maxSpeed = pSrc.maxSpeed;
            this.mirrorable = pSrc.mirrorable;
        }
        
        /// <summary>
        /// Both ends are inclusive: with minSpeed 2 and maxSpeed 5, speeds 2 and 5 both match. If
        /// minSpeed is above maxSpeed, no speed matches.
        /// </summary>
        public bool IsSpeedInRange(float pSpeed)
        {
            return pSpeed >= minSpeed && pSpeed <= maxSpeed;
        }
    }
    /// <summary>
    /// Length, along local Z, of the straight splines and gizmo line used when the reference track
    /// is a DynamicTrackRef. Read and written through dynamicLength.
    /// </summary>
    [HideInInspector] [SerializeField] int _dynamicLength = 50;

    public enum FillMode
    {
        RepeatAndScale,
        FillOnceNoScale,
        ScaleToFill,
    }
    [HideInInspector] public DeformToSpline.Mode dynamicFillMode = DeformToSpline.Mode.OnceNoScale;

    /// <summary>
    /// The speed range the slider can be set to on the Inspector.
    /// </summary>
    public const float speedRangeSliderMax = 18;

    /// <summary>
    /// Bit flags tested by MeetsLayerRequirements and HasCategories.
    /// </summary>
    [HideInInspector]
    public LayerCategory categoryFlags;

    // Need to be able to define theme exclusions for individual layers, for example
    //  specific tunnel models that are part of other theme models.
    [ResManThemePopup(generateByEnumName:false)] public string[] excludeThemes;
    /// <summary>
    /// Read by HasRequiredTheme, where an empty or null array means no requirement.
    /// </summary>
    [ResManThemePopup(generateByEnumName:false)] public string[] requiredThemes;

    public ThemeEnum visualisationTheme = 0;
    /// <summary>
    /// Used by visualisationThemeContext only when it is non-null and has at least one entry.
    /// </summary>
    public ResourceMan.Context visualisationThemeOverride = null; // For custom preview only
    /// <summary>
    /// Filled lazily by the trackObjects property.
    /// </summary>
    [SerializeField] [HideInInspector] Transform _trackObjects;
    [HideInInspector] public bool showPipeBend = false; // For gizmos.

    /// <summary>
    /// Keyed by spline name and filled by BuildCachedSplines. A null value means it has not been
    /// built or was dropped by SetRefTrack in play mode or by a dynamicLength change.
    /// </summary>
    [NonSerialized] public Dictionary<string, ICurvyBaked> cachedLocalSplines;
#endregion

    public TrackRefBase refTrack{ get { return _refTrack; } }
    public int configurationCount { get { return configurations.Count; } }

    /// <summary>
    /// Any configuration whose inclusive range holds the speed counts, including ones marked
    /// ignore.
    /// </summary>
    public bool HasConfigurationsForSpeed(float pSpeed)
    {
        for (int i = 0; i < configurations.Count; ++i)
        {
            if (configurations[i].IsSpeedInRange(pSpeed))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks that layer can be used in the specified scenario.
    /// </summary>
    /// <param name="pLayerCatsRequire">TrackSceneCategory - Only look at layers that are compatible with this scene.</param>
    /// <param name="pLayerCatsExclude">TrackSceneCategory - Don't use layers that have any of these categories</param>
    /// <returns>True if is available for use</returns>
    public bool MeetsLayerRequirements(LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude)
    {
        // A required mask of None means no requirement. Otherwise at least one bit must be shared:
        // requiring A|B passes a layer flagged only B.
        if (pLayerCatsRequire != LayerCategory.None)
        {
            var catIntersection = (pLayerCatsRequire & categoryFlags);
            if (catIntersection == LayerCategory.None)
            {
                return false;
            }
        }
        // Any overlap with the excluded mask rejects the layer, even if the required test passed.
        if (pLayerCatsExclude != LayerCategory.None)
        {
            var catIntersection = (pLayerCatsExclude & categoryFlags);
            if (catIntersection != LayerCategory.None)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every bit of pCat must be set in categoryFlags, not just one; passing None returns true.
    /// </summary>
    public bool HasCategories(LayerCategory pCat)
    {
        var catIntersection = (categoryFlags & pCat);
        return catIntersection == pCat;
    }

    /// <summary>
    /// Uses the List indexer directly, so an index outside 0..configurationCount-1 throws.
    /// </summary>
    public Configuration GetConfiguration(int pConfigurationIdx)
    {
        return configurations[pConfigurationIdx];
    }

    public Configuration GetFirstActiveConfiguration()
    {
        return GetFirstActiveConfiguration(visualisationConfigMask);
    }

    /// <summary>
    /// Returns the first active configuration
    /// </summary>
    /// <param name="pConfigurationMask">Only consider configs in a mask</param>
    /// <returns>null if no config is in the mask</returns>
    public Configuration GetFirstActiveConfiguration(int pConfigurationMask)
    {
        // Returns the lowest set bit below configurationCount; bits at or above the count are
        // ignored. For example, mask 0b110 returns configuration 1.
        for (int iConfig = 0; iConfig < configurationCount; ++iConfig)
        {
            // The shift binds tighter than the &, so this tests (1 << iConfig) against the mask.
            if ((1 << iConfig & pConfigurationMask) != 0)
            {
                return configurations[iConfig];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first active config index
    /// </summary>
    /// <param name="pConfigurationMask">Only consider configs in a mask</param>
    /// <returns>-1 if no config is in the mask</returns>
    public int GetFirstActiveConfigurationIdx(int pConfigurationMask)
    {
        // Same scan as GetFirstActiveConfiguration but returns the index; CycleConfiguration
        // relies on -1 for an empty mask.
        for (int iConfig = 0; iConfig < configurationCount; ++iConfig)
        {
            if ((1 << iConfig & pConfigurationMask) != 0)
            {
                return iConfig;
            }
        }
        return -1;
    }

    /// <summary>
    /// Adds a configuration.
    /// </summary>
    /// <param name="pName">Name</param>
    /// <param name="pIndex">Insert at this position(end if -1).</param>
    /// <returns>The index it was added</returns>
    public int AddConfiguration(string pName, int pIndex = -1)
    {
        // The new entry is appended and then bubbled back to pIndex with SwapConfiguration, so the
        // config bits in every child and in the preview mask move with it. Inserting at 1 into
        // three entries swaps (3,2) then (2,1): old entries 1 and 2 become 2 and 3, and the value
        // that bit 3 held ends up in bit 1.
        var config = new Configuration();
        config.name = pName;
        // minSpeed keeps its default of 0, so a new configuration covers speeds 0 to 100.
        config.maxSpeed = 100;
        configurations.Add(config);
        if (pIndex == -1)
        {
            pIndex = configurations.Count - 1;
        }
        for (int i = configurationCount - 1; i > pIndex; --i)
        {
            SwapConfiguration(i, i - 1);
        }
        return pIndex;
    }

    /// <summary>
    /// Removes a configuration.
    /// </summary>
    /// <param name="pConfigurationIdx">Idx.</param>
    public void RemoveConfiguration(int pConfigurationIdx)
    {
        // After removing the list entry, every child's activeConfigs is compacted so bits above
        // the removed index shift down by one. For index 1 and mask 0b1101 (configs 0, 2, 3): the
        // shifted part is 0b1100 >> 1 = 0b0110, the kept part is 0b0001, and the result 0b0111
        // marks the old 0, 2 and 3 at their new positions 0, 1 and 2.
        configurations.RemoveAt(pConfigurationIdx);
        var trackDatas = this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
        // Only bits 1..15 take part in the shift, so bits 16 and above, including the bit-30
        // marker, stay where they are.
        int rightMask = 0xFFFF; // Lower 16 bits
        for (int i = 0; i <= pConfigurationIdx; ++i)
        {
            rightMask &= ~(1 << i);
        }
        for (int iTrackData = 0; iTrackData < trackDatas.Length; ++iTrackData)
        {
            int sel = (rightMask & trackDatas[iTrackData].activeConfigs) >> 1;
            trackDatas[iTrackData].activeConfigs &= ~rightMask; // Keep left side
            trackDatas[iTrackData].activeConfigs &= ~(1 << pConfigurationIdx); // Remove middle
            trackDatas[iTrackData].activeConfigs |= sel; // Pop right side
            trackDatas[iTrackData].activeConfigs |= 1 << 30; // Mark dirty
        }
    }

    /// <summary>
    /// Swap two configurations.
    /// </summary>
    /// <param name="pConfigIdxA"></param>
    /// <param name="pConfigIdxB"></param>
    public void SwapConfiguration(int pConfigIdxA, int pConfigIdxB)
    {
        // Swaps the list entries, then swaps the same two bits in every ITrackObjectData below
        // this object (inactive ones included) and in visualisationConfigMask.
        var configA = configurations[pConfigIdxA];
        configurations[pConfigIdxA] = configurations[pConfigIdxB];
        configurations[pConfigIdxB] = configA;

        var trackDatas = this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
        for (int iTrackData = 0; iTrackData < trackDatas.Length; ++iTrackData)
        {
            trackDatas[iTrackData].activeConfigs = SwapBit(trackDatas[iTrackData].activeConfigs, pConfigIdxA, pConfigIdxB);
        }
        visualisationConfigMask = SwapBit(visualisationConfigMask, pConfigIdxA, pConfigIdxB);
    }

    /// <summary>
    /// Cycle the configurations forwards.
    /// </summary>
    public void CycleConfiguration()
    {
        // Does nothing when there are no configurations.
        if (configurationCount == 0)
            return;

        // An empty mask gives -1, which the increment turns into 0, so cycling from nothing
        // selects the first entry. With three entries and mask 0b100 the index goes 2, then 3,
        // then wraps to 0, and the mask becomes 1. With several bits set, only the lowest counts
        // and the result has one bit.
        int configIdx = GetFirstActiveConfigurationIdx(visualisationConfigMask);
        ++configIdx;
        if (configIdx >= configurationCount)
            configIdx = 0;
        visualisationConfigMask = 1 << configIdx;
    }

    /// <summary>
    /// Both tests read the original pValue, so the order of the two assignments does not matter.
    /// For value 0b01 with bits 0 and 1, bit 1 gets set from bit 0 and bit 0 gets cleared from bit
    /// 1, giving 0b10.
    /// </summary>
    private int SwapBit(int pValue, int pBitA, int pBitB)
    {
        int maskA = 1 << pBitA;
        int maskB = 1 << pBitB;
        int result = pValue;
        if ((pValue & maskA) != 0) result |= maskB; else result &= ~maskB;
        if ((pValue & maskB) != 0) result |= maskA; else result &= ~maskA;
        return result;
    }

    /// <summary>
    /// Null is accepted and clears the reference. A non-null track that fails
    /// ValidateSetupForReference(true) leaves the current reference and cache unchanged without
    /// reporting.
    /// </summary>
    public void SetRefTrack(TrackRefBase track)
    {
        if (track != null && !track.ValidateSetupForReference(true))
        {
            return;
        }

        _refTrack = track;
        // In play mode the cache is only dropped. In the editor it is rebuilt at once so gizmos
        // show the new track.
        if (Application.isPlaying)
        {
            cachedLocalSplines = null;
        }
        else
        {
            BuildCachedSplines();
        }
    }

    public bool isRefTrackDynamic { get { return refTrack is DynamicTrackRef; } }
    

    /// <summary>
    /// Setting a new value drops the spline cache but does not rebuild it; BuildCachedSplines must
    /// be called for the straight dynamic splines to come back with the new length.
    /// </summary>
    public int dynamicLength
    {
        get
        {
            return _dynamicLength;
        }
        set
        {
            if (value != _dynamicLength)
            {
                _dynamicLength = value;
                cachedLocalSplines = null;
            }
        }
    }

    public ResourceMan.Context visualisationThemeContext
    {
        get
        {
            // The preview override wins only when it lists at least one theme. Otherwise the
            // context comes from the active theme data for visualisationTheme.
            if (visualisationThemeOverride != null && visualisationThemeOverride.count > 0)
                return visualisationThemeOverride;
            else
                return GameController.GetInstanceOrPrefab().GetActiveThemeData().GetThemeContext(visualisationTheme);
        }
    }

    public Transform trackObjects {
        get
        {
            // Unity's null check also covers a destroyed child, which is then found again or
            // recreated under this transform.
            if(_trackObjects == null)
            {
                _trackObjects = transform.FindOrCreateChildTransform("Track Objects");
            }
            return _trackObjects;
        }
    }

    /// <summary>
    /// Wrapping this function since it's rather slow especially when sorting an array containing
    /// the result of GameObject.GetInterfacesInChildren<ITrackObjectData>
    /// </summary>
    /// <param name="pSorted">sorting is optional since it's performance intensive</param>
    public ITrackObjectData[] GetAllTrackData(bool pSorted)
    {
        // Searches only under the "Track Objects" child, unlike the methods that search the whole
        // layer object, and includes inactive objects.
        var trackDatas = trackObjects.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
        if (pSorted)
        {
            // Dynamic layers sort in place by distance along the layer spline. Other layers get a
            // new array ordered by world distance from this layer's origin. Array.Sort is not
            // stable, while OrderBy keeps ties in their found order.
            if(refTrack is DynamicTrackRef)
            {
                Array.Sort(trackDatas, (x, y) => { return x.layerSplineDist.CompareTo(y.layerSplineDist); });
            }
            else
            {
                trackDatas = trackDatas.OrderBy((d) => { return Vector3.Distance(d.transform.position, this.transform.position); }).ToArray();
            }
        }

        return trackDatas;
    }

    public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevel pDecorationLevel)
    {
        // Turns the level into a single flag bit: level 2 becomes 1 << 2 = 4.
        return IsTrackDataActive(pData, pLayerConfigFlags, (DecorationLevelFlags)(1 << (int)pDecorationLevel));
    }

    public static bool IsTrackDataActive(ITrackObjectData pData, int pLayerConfigFlags, DecorationLevelFlags pDecorationLevelFlag)
    {
        // Checks the object's own activeSelf flag, not whether its parents are active.
        if (!pData.gameObject.activeSelf)
        {
            return false;
        }
        // Any shared bit is enough, so passing int.MaxValue as the config or quality mask accepts
        // every configuration or level.
        if ((pData.activeConfigs & pLayerConfigFlags) == 0)
        {
            return false;
        }
        if ((pData.activeQualityFlags & pDecorationLevelFlag) == 0)
        {
            return false;
        }
        return true;
    }

    public List<CurvySpline> GetAllSplines()
    {
        List<CurvySpline> splines = new List<CurvySpline>();
        // With no reference track, an empty list is returned rather than null.
        if(refTrack)
        {
            List<TrackRefSpline> trackSplines = new List<TrackRefSpline>();
            refTrack.FindAllConnectedSplines(ref trackSplines, true);
            for (int i = 0; i < trackSplines.Count; i++)
                splines.Add(trackSplines[i]);
        }
        return splines;
    }

    public List<CurvySpline> GetAllLaneSplines()
    {
        List<CurvySpline> splines = new List<CurvySpline>();
        if (refTrack)
        {
            List<TrackRefSpline> trackSplines = new List<TrackRefSpline>();
            // Same as GetAllSplines but collects only lane splines.
            refTrack.FindConnectedLaneSplines(ref trackSplines, true);
            for (int i = 0; i < trackSplines.Count; i++)
                splines.Add(trackSplines[i]);
        }
        return splines;
    }

    public ICurvyBaked FindCachedLocalSpline(string splineName)
    {
        ICurvyBaked cachedBaked;
        // Returns null when the cache is not built, the name is null or empty, or no spline of
        // that name was baked.
        if (cachedLocalSplines != null && !string.IsNullOrEmpty(splineName) && cachedLocalSplines.TryGetValue(splineName, out cachedBaked))
        {
            return cachedBaked;
        }
        return null;
    }

    public T LoadThemedPrefab<T>(string pResManPath) where T : UnityEngine.Object
    {
        // Resolves the path against visualisationThemeContext, so the preview override applies
        // when it is set.
        return ResMan.Instance.LoadObjectWithContext<T>(visualisationThemeContext, pResManPath);
    }

    public ITrackObjectLayerView AddLayerViewForData(ITrackObjectData data)
    {
        // The view is added to the data's own GameObject. The data is then moved under
        // trackObjects and reset to the container's local origin and rotation.
        ITrackObjectLayerView view = TrackObjectLayerViewFactory.Instance.AddViewForData(data.gameObject, data);
        data.transform.parent = trackObjects;
        data.transform.localPosition = Vector3.zero;
        data.transform.localRotation = Quaternion.identity;
        return view;
    }

    public string GetDefaultSpline()
    {
        // Dynamic references name their alignment spline directly. Other references take the
        // spline of the first input's alignment control point, so they need a reference track with
        // at least one input.
        if (refTrack is DynamicTrackRef)
        {
            return ((DynamicTrackRef)refTrack).alignmentSpline.name;
        }
        else
        {
            return refTrack.inputs[0].alignmentSplineCP.Spline.name;
        }
    }

    public void BuildCachedSplines()
    {
        // With no reference track the cache is dropped, so FindCachedLocalSpline returns null and
        // DrawGizmos skips the splines.
        if (refTrack == null)
        {
            cachedLocalSplines = null;
        }
        else
        {
            // An existing dictionary is cleared and reused rather than replaced.
            if (cachedLocalSplines == null)
            {
                cachedLocalSplines = new Dictionary<string, ICurvyBaked>();
            }
            else
            {
                cachedLocalSplines.Clear();
            }

            // Sample count passed to the factory when baking full, non-dynamic splines.
            int splineScanQuality = 1000;
            List<TrackRefSpline> trackSplines;
            int i;
            Transform cp;
            Vector3 localPos;
            Quaternion localRot;
            ICurvyBaked newBaked;
            if (this.refTrack is DynamicTrackRef)
            {
                trackSplines = new List<TrackRefSpline>();
                refTrack.FindAllConnectedSplines(ref trackSplines, true);
                CurvyBakedFactory.Create(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, dynamicLength) }, null, 20);
                for (i = 0; i < trackSplines.Count; i++)
                {
                    // When two connected splines share a name, only the first is baked; the rest
                    // are logged and skipped because the cache is keyed by name.
                    if(cachedLocalSplines.ContainsKey(trackSplines[i].name))
                    {
                        Debug.LogError("Did not expect splines with duplicate names:" + trackSplines[i].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
                    }
                    else
                    {
                        // Each spline is refreshed before its first control point is read, and
                        // likewise before baking in the non-dynamic branch below.
                        trackSplines[i].RefreshImmediately();
                        cp = trackSplines[i].GetFirstControlPoint().transform;
                        // Dynamic layers replace each connected spline with a straight two-point
                        // segment. It starts at the spline's first control point, in
                        // reference-track local space, and runs dynamicLength along the reference
                        // track's local Z, not along the control point's own facing.
                        localPos = refTrack.transform.InverseTransformPoint(cp.position);
                        // Control point rotation expressed relative to the reference track's
                        // rotation; both ends of the straight segment share it.
                        localRot = Quaternion.Inverse(refTrack.transform.rotation) * cp.rotation;
                        newBaked = CurvyBakedFactory.Create(new Vector3[] { localPos, localPos + new Vector3(0, 0, dynamicLength) }, new Quaternion[] { localRot, localRot }, 1);
                        // Turns off every display option on the baked spline; DrawGizmos draws the
                        // cached splines itself in green.
                        newBaked.ShowControlPoints = false;
                        newBaked.ShowApproximation = false;
                        newBaked.ShowOrientation = false;
                        newBaked.ShowTangents = false;
                        cachedLocalSplines.Add(trackSplines[i].name, newBaked);
                    }
                }
            }
            else
            {
                trackSplines = new List<TrackRefSpline>();
                refTrack.FindAllConnectedSplines(ref trackSplines, true);
                for (i = 0; i < trackSplines.Count; i++)
                {
                    if (cachedLocalSplines.ContainsKey(trackSplines[i].name))
                    {
                        Debug.LogError("Did not expect splines with duplicate names:" + trackSplines[i].name + " in refTrack:" + refTrack.name, refTrack.gameObject);
                    }
                    else
                    {
                        trackSplines[i].RefreshImmediately();
                        // Bakes the full spline shape into reference-track local space using the
                        // reference transform's world-to-local matrix.
                        newBaked = CurvyBakedFactory.Create(trackSplines[i], refTrack.transform.worldToLocalMatrix, splineScanQuality);
                        newBaked.ShowControlPoints = false;
                        newBaked.ShowApproximation = false;
                        newBaked.ShowOrientation = false;
                        newBaked.ShowTangents = false;
                        cachedLocalSplines.Add(trackSplines[i].name, newBaked);
                    }
                }
            }
        }
    }

    public void OnDrawGizmosSelected()
    {
        // Unity calls this while the object is selected and OnDrawGizmos every frame; both go
        // through DrawGizmos and differ only in the selected flag.
        DrawGizmos(true);
    }
    public void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    /// <summary>
    /// Draws nothing without a reference track. Cached splines were baked in reference-track local
    /// space but are drawn with this layer's matrix, so the reference track appears placed at the
    /// layer's origin.
    /// </summary>
    public void DrawGizmos(bool selected)
    {
        if (refTrack)
        {
            Gizmos.color = Color.red;

            // Draw/rescale track target
            Gizmos.matrix = this.transform.localToWorldMatrix;

            if (refTrack is DynamicTrackRef)
            {
                // The red line shows the dynamic length along the layer's local Z.
                Gizmos.DrawLine(Vector3.zero, new Vector3(0, 0, dynamicLength));
            }

            if (cachedLocalSplines != null)
            {
                var enumerator = cachedLocalSplines.GetEnumerator();

                while (enumerator.MoveNext())
                {

                    enumerator.Current.Value.DrawGizmos(selected, Color.green, -1);
                }
                
            }

            if(showPipeBend)
            {
                // Samples pipe offsets over 30 equal steps from -range/2 to +range/2. With
                // m_PipeTiltMax at 10 the range is 20, and the first step runs from -10 to about
                // -9.33.
                float range = MiderelController.GetInstanceOrPrefab().m_PipeTiltMax * 2;
                int iterations = 30;
                for (int i = 0; i < iterations; ++i)
                {
                    float deltaFrom = range * (float)i / (float)(iterations) - range / 2;
                    float deltaTo = range * (float)(i + 1) / (float)(iterations) - range / 2;
                    Quaternion rot;
                    Vector3 posFrom, posTo;
                    // rot is overwritten by the second call, so the arrow uses the rotation at
                    // deltaTo.
                    TrackObjectData.GetPipeOffset(deltaFrom, out posFrom, out rot);
                    TrackObjectData.GetPipeOffset(deltaTo, out posTo, out rot);
                    Gizmos.matrix = this.transform.localToWorldMatrix;
                    Gizmos.DrawLine(posFrom, posTo);
                    // The arrow is drawn with the identity matrix at the segment midpoint, while
                    // the segment itself used the layer's matrix.
                    Gizmos.matrix = Matrix4x4.identity;
                    Vector3 arrowPos = (posTo - posFrom) / 2 + posFrom;
                    Gizmos.DrawLine(arrowPos, arrowPos + rot * Vector3.up);
                }
            }
        }
    }

    /// <summary>
    /// Joins consecutive points into a polyline; fewer than two points draws nothing.
    /// </summary>
    public static void GizmosDrawLine(IList<Vector3> pPoints)
    {
        for (int i = 1; i < pPoints.Count; ++i)
        {
            Gizmos.DrawLine(pPoints[i - 1], pPoints[i]);
        }
    }

    public static void DrawHandle(Matrix4x4 mat, Vector3 offset, string label)
    {
    }

    /// <summary>
    /// The int.MaxValue defaults accept every configuration and quality level. Searches the whole
    /// layer object, counts with a fixed viewing distance of 200, and returns only the distinct
    /// asset names, not the counts.
    /// </summary>
    public string[] ListAssets(int pLayerConfiguration = int.MaxValue, int pDecorationLevelFlags = int.MaxValue)
    {
        var trackDatas = this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
        Dictionary<string, int> pAssets = new Dictionary<string, int>();
        for (int iTrackData = 0; iTrackData < trackDatas.Length; ++iTrackData)
        {
            if (IsTrackDataActive(trackDatas[iTrackData], pLayerConfiguration, (DecorationLevelFlags)pDecorationLevelFlags))
            {
                trackDatas[iTrackData].AddAssetPoolRequirements(ref pAssets, 200f);
            }
        }
        return pAssets.Keys.ToArray();
    }

    /// <summary>
    /// Counts assets for each configuration on its own and keeps, per asset, the largest count of
    /// any single configuration rather than the sum. If configuration 0 needs 3 of an asset and
    /// configuration 1 needs 5, the result is 5.
    /// </summary>
    public Dictionary<string, int> ConstructAssetCounts(DecorationLevel pLevel, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxViewableDistance)
    {
        Dictionary<string, int> totalAssets = new Dictionary<string, int>();
        var trackDatas = GetAllTrackData(false);
        for (int iConfig = 0; iConfig < configurationCount; ++iConfig)
        {
            int configFlag = 1 << iConfig;
            // configFlag is declared inside the loop and the lazy Where is consumed by the call in
            // the same iteration, so each query filters on its own configuration.
            var counts = ConstructAssetCounts(trackDatas.Where(d => { return IsTrackDataActive(d, configFlag, pLevel); }), pTrackCaches, pMaxViewableDistance);
            var enumerator = counts.GetEnumerator();
            while (enumerator.MoveNext())
            {
                int prev;
                if (totalAssets.TryGetValue(enumerator.Current.Key, out prev))
                {
                    totalAssets[enumerator.Current.Key] = Mathf.Max(prev, enumerator.Current.Value);
                }
                else
                {
                    totalAssets.Add(enumerator.Current.Key, enumerator.Current.Value);
                }
            }
        }
        return totalAssets;
    }

    /// <summary>
    /// Collects the raw counts from each data entry, then scales them by track iterations per unit
    /// length times the viewing distance, which is also passed to each entry.
    /// </summary>
    public Dictionary<string, int> ConstructAssetCounts(IEnumerable<ITrackObjectData> data, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxViewableDistance)
    {
        Dictionary<string, int> pAssets = new Dictionary<string, int>();
        var enumerator = data.GetEnumerator();

        while (enumerator.MoveNext())
        {
            enumerator.Current.AddAssetPoolRequirements(ref pAssets, pMaxViewableDistance);
        }

        // scale assets because some will be on screen for long periods of time, some only for a short amount
        // get the longest track length and most iterations (track lengths are proportional to each other)
        int maxIterations = 0;
        float maxLength = 0;
        // Expects pTrackCaches to hold at least one entry with a non-zero trackLength, since
        // maxLength is used as a divisor below.
        GetMaxIterationsAndLength(pTrackCaches, out maxIterations, out maxLength);

        Dictionary<string, int> assets = new Dictionary<string, int>();
        var enumerator2 = pAssets.GetEnumerator();
        while (enumerator2.MoveNext())
        {
            // Value * maxIterations is integer multiplication before the float division. Example:
            // count 2, 3 iterations, length 600, distance 200 gives 6 / 600 * 200 = 2.0.
            float asts = enumerator2.Current.Value * maxIterations / maxLength * pMaxViewableDistance;
            // Adding 0.999 and truncating rounds up, except for values within 0.001 above a whole
            // number: 2.0 stays 2 and 2.01 becomes 3.
            assets.Add(enumerator2.Current.Key, (int)(asts + 0.999f));
        }

        return assets;
    }

    /// <summary>
    /// Takes the maximum iterations and the maximum length independently, so the two may come from
    /// different caches. An empty dictionary gives 0 for both.
    /// </summary>
    private void GetMaxIterationsAndLength(Dictionary<string, TrackLayerCache> pTrackCaches, out int pMaxIterations, out float pMaxLength)
    {
        pMaxIterations = 0;
        pMaxLength = 0;
        var cacheIt = pTrackCaches.GetEnumerator();
        while (cacheIt.MoveNext())
        {
            pMaxIterations = Mathf.Max(pMaxIterations, cacheIt.Current.Value.iterations);
            pMaxLength = Mathf.Max(pMaxLength, cacheIt.Current.Value.trackLength);
        }
    }

    /// <summary>
    /// Uses the same per-configuration maximum as ConstructAssetCounts, but scales once at the end.
    /// pMaxObjectDistance is not passed to the per-data overload, which returns unscaled counts.
    /// </summary>
    public Dictionary<Type, int> ConstructObjectCounts(DecorationLevel pLevel, Dictionary<string, TrackLayerCache> pTrackCaches, float pMaxObjectDistance)
    {
        int maxIterations = 0;
        float maxLength = 0;
        GetMaxIterationsAndLength(pTrackCaches, out maxIterations, out maxLength);

        Dictionary<Type, int> totalObjects = new Dictionary<Type, int>();
        var trackDatas = GetAllTrackData(false);
        for (int iConfig = 0; iConfig < configurationCount; ++iConfig)
        {
            int configFlag = 1 << iConfig;
            var counts = ConstructObjectCounts(trackDatas.Where(d => { return IsTrackDataActive(d, configFlag, pLevel); }), pTrackCaches);
            var enumerator = counts.GetEnumerator();
            while (enumerator.MoveNext())
            {
                int prev;
                if (totalObjects.TryGetValue(enumerator.Current.Key, out prev))
                {
                    totalObjects[enumerator.Current.Key] = Mathf.Max(prev, enumerator.Current.Value);
                }
                else
                {
                    totalObjects.Add(enumerator.Current.Key, enumerator.Current.Value);
                }
            }
        }
        Dictionary<Type, int> results = new Dictionary<Type, int>();
        {
            var enumerator = totalObjects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Same integer product, division, scaling and round-up as the asset counts, so it
                // has the same precondition on pTrackCaches.
                float result = enumerator.Current.Value * maxIterations / maxLength * pMaxObjectDistance;
                results.Add(enumerator.Current.Key, (int)(result + 0.999f));
            }
            return results;
        }
    }

    /// <summary>
    /// Each data entry adds one for the view type the factory picks for it, then adds any further
    /// object types it reports through AddObjectTypeRequirements.
    /// </summary>
    public Dictionary<Type, int> ConstructObjectCounts(IEnumerable<ITrackObjectData> data, Dictionary<string, TrackLayerCache> pTrackCaches)
    {
        Dictionary<Type, int> totalObjects = new Dictionary<Type, int>();
        var enumerator = data.GetEnumerator();

        while (enumerator.MoveNext())
        {
            Type viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(enumerator.Current);
            int prev;
            if (totalObjects.TryGetValue(viewType, out prev))
            {
                totalObjects[viewType] = prev + 1;
            }
            else
            {
                totalObjects.Add(viewType, 1);
            }
            enumerator.Current.AddObjectTypeRequirements(ref totalObjects, pTrackCaches);
        }

        if (DebugUtil.enabled)
        {
            var debugEnum = totalObjects.GetEnumerator();
            while (debugEnum.MoveNext())
            {
            }
        }

        return totalObjects;
    }

    /// <summary>
    /// Builds views for every active data entry under trackObjects, one per cache iteration, as new
    /// objects under pTargetTransform. Only activeSelf filters the data; configuration and quality
    /// bits are not checked here.
    /// </summary>
    public void TestBuildLayer(TrackBase pTrack, IThemedAssetPool pAssFactory, DecorationLevel pDecorationLevel, Transform pTargetTransform)
    {
        Transform[] transforms = new Transform[] { trackObjects };
        TrackLayerCache cache = new TrackLayerCache("", this, "", pTrack, pTrack);

        // Iteration n starts at cache.scale * n * dynamicLength. Non-dynamic layers use 0, so all
        // their iterations share offset 0.
        float dynamicTargetLength;
        if (isRefTrackDynamic)
            dynamicTargetLength = this.dynamicLength;
        else
            dynamicTargetLength = 0;

        for (int iTransform = 0; iTransform < transforms.Length; iTransform++)
        {
            Transform t = transforms[iTransform];
            if (t == null)
                continue;

            var trackDatas = t.gameObject.GetInterfacesInChildren<ITrackObjectData>(true);

            for (int iData = 0; iData < trackDatas.Length; ++iData)
            {
                ITrackObjectData trackData = trackDatas[iData];
                if (!trackData.gameObject.activeSelf)
                    continue;

                for (int iIteration = 0; iIteration < cache.iterations; iIteration++)
                {
                    GameObject go = new GameObject(trackData.name);
                    go.transform.parent = pTargetTransform;
                    ITrackObjectTrackView view = TrackObjectTrackViewFactory.Instance.AddViewForData(go, trackData);
                    view.OnAppliedToTrackV2(pTrack, pAssFactory, cache, trackData, (cache.scale * iIteration) * dynamicTargetLength, cache.trackLength, cache.scale);
                    // A start of 0 and maximum ranges ask each view to load every asset at once.
                    view.UpdateAssetsInRangeV2(0, float.MaxValue, float.MaxValue);
                }
            }
        }
    }

    public bool IsTrackCompatible(TrackBase track)
    {
        // Compares references, so only the exact reference object of the track counts as
        // compatible.
        return refTrack == track.reference;
    }

    void RefreshDataImmediately()
    {
        // The cache is rebuilt before the layer views are refreshed.
        BuildCachedSplines();

        var trackViews = this.gameObject.GetInterfacesInChildren<ITrackObjectLayerView>(true);
        for (int i = 0; i < trackViews.Length; ++i)
        {
            trackViews[i].RefreshAll(true);
        }
    }

#region Animation Position Relative Functions

    public enum RangeType
    {
        Complete,
        Partial,
    }

    /// <summary>
    /// Compares the window from pDistToMiderel - pRangeBehind to pDistToMiderel + pRangeAhead with
    /// the data's pooling range times the scale, using strict comparisons. Partial needs any
    /// overlap and Complete needs the window to enclose the range. With scale 2, range 10..20
    /// (20..40 scaled) and window 10..25, Partial is true and Complete is false because 25 is not
    /// beyond 40.
    /// </summary>
    public static bool IsInRange(ITrackObjectData pData, float pTrackLayerScale, float pDistToMiderel, float pRangeAhead, float pRangeBehind, RangeType pRangeType = RangeType.Partial)
    {
        if (pRangeType == RangeType.Partial)
        {
            return ((pDistToMiderel - pRangeBehind) < pTrackLayerScale * pData.poolingRangeMax) &&
                ((pDistToMiderel + pRangeAhead) > pTrackLayerScale * pData.poolingRangeMin);
        }
        else
        {
            return ((pDistToMiderel - pRangeBehind) < pTrackLayerScale * pData.poolingRangeMin) &&
                ((pDistToMiderel + pRangeAhead) > pTrackLayerScale * pData.poolingRangeMax);
        }
    }

    // More granular
    public static bool IsInRange(float pAssetStart, float pAssetEnd, float pTrackLayerScale, float pDistToMiderel, float pRangeAhead, float pRangeBehind, RangeType pRangeType = RangeType.Partial)
    {
        if (pRangeType == RangeType.Partial)
        {
            return ((pDistToMiderel - pRangeBehind) < pTrackLayerScale * pAssetEnd) &&
                ((pDistToMiderel + pRangeAhead) > pTrackLayerScale * pAssetStart);
        }
        else
        {
            return ((pDistToMiderel - pRangeBehind) < pTrackLayerScale * pAssetStart) &&
                ((pDistToMiderel + pRangeAhead) > pTrackLayerScale * pAssetEnd);
        }
    }

#endregion
#region Bulk Settings
    /// <summary>
    /// pConfigFlag is a mask and may hold several bits; it applies to every ITrackObjectData below
    /// this object, inactive ones included.
    /// </summary>
    public void ClearAllObjectsConfigFlags(int pConfigFlag)
    {
        this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true).ToList().ForEach((d)=>
        {
            d.activeConfigs &= ~pConfigFlag;
        });
    }
    public void SetAllObjectsConfigFlags(int pConfigFlag)
    {
        this.gameObject.GetInterfacesInChildren<ITrackObjectData>(true).ToList().ForEach((d) =>
        {
            d.activeConfigs |= pConfigFlag;
        });
    }
#endregion

    /// <summary>
    /// Dynamic references always count as mirrorable. Others need exactly one input and one output
    /// with the same lane count, the same alignment and equal lanes at each index; anything else
    /// returns false.
    /// </summary>
    public bool IsMirrorable()
    {
        if(refTrack is DynamicTrackRef)
        {
            return true;
        }
        else
        {
            if (refTrack.inputs.Count == 1 && refTrack.outputs.Count == 1 && refTrack.inputs[0].laneCount == refTrack.outputs[0].laneCount)
            {
                if (refTrack.inputs[0].GetAlignment() != refTrack.outputs[0].GetAlignment())
                    return false;
                for (int i = 0; i < refTrack.inputs[0].laneCount; ++i)
                {
                    if (refTrack.inputs[0].GetLane(i) != refTrack.outputs[0].GetLane(i))
                        return false;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the number of mirrored configurations added. Each new configuration is appended at
    /// the end, so AddConfiguration does no swaps, and the loop bound is read first so new entries
    /// are not mirrored again.
    /// </summary>
    public int MirrorConfigs()
    {
        int count = 0;
        Dictionary<ITrackObjectData, ITrackObjectData> mirroredObjects = new Dictionary<ITrackObjectData, ITrackObjectData>();
        // The data array is read once, so clones made below are never visited as sources.
        var trackDatas = gameObject.GetInterfacesInChildren<ITrackObjectData>(true);
        {
            int configCount = configurationCount;
            for (int iConfig = 0; iConfig < configCount; ++iConfig)
            {
                var config = GetConfiguration(iConfig);
                if (config.mirrorable)
                {
                    int newConfigIdx = AddConfiguration("");
                    int newConfigMask = 1 << newConfigIdx;
                    int sourceConfigMask = 1 << iConfig;
                    var newConfig = GetConfiguration(newConfigIdx);
                    newConfig.CopyFrom(config);
                    newConfig.name = config.name + "(Mirrored)";

                    for (int iTrackData = 0; iTrackData < trackDatas.Length; ++iTrackData)
                    {
                        var src = trackDatas[iTrackData];

                        // disable for new config
                        src.activeConfigs &= ~newConfigMask;

                        // The new bit is cleared on each original first so only mirrored clones
                        // end up in the new configuration. Only data active in the source
                        // configuration and on no spline or on one whose name starts with "Align"
                        // is mirrored; others are logged and left out.
                        if ((src.activeConfigs & sourceConfigMask) == sourceConfigMask)
                        {
                            string splineName = src.splineName;
                            if (!string.IsNullOrEmpty(splineName) && !splineName.StartsWith("Align"))
                            {
                                Debug.LogError("[TrackBuilder] Mirroring will probably not be about the track center if the object's spline:" + splineName + " is not a central alignment spline. TrackObjectData: " + src.name + " in layer:" + name, src.gameObject);
                            }
                            else
                            {
                                ITrackObjectData mirror;
                                // One clone per source is shared across all mirrored
                                // configurations, so data active in two mirrorable configurations
                                // gets a single clone with both new bits.
                                if (!mirroredObjects.TryGetValue(src, out mirror))
                                {
                                    // Create new ones
                                    GameObject newGO = GameObject.Instantiate(src.gameObject);
                                    newGO.name = src.name;
                                    newGO.transform.parent = src.transform.parent;
                                    newGO.transform.position = src.transform.position;
                                    newGO.transform.rotation = src.transform.rotation;
                                    // Takes the first ITrackObjectData found in the clone's
                                    // hierarchy as the mirror.
                                    mirror = newGO.GetInterfacesInChildren<ITrackObjectData>(true)[0];
                                    mirroredObjects.Add(src, mirror);

                                    // By default the clone has the same config on and Mirror spline takes replaced one, fixed below
                                    mirror.activeConfigs = 0;

                                    // Called after the clone's config bits are cleared and before
                                    // the new configuration's bit is set.
                                    mirror.MirrorAboutSpline();
                                }
                                mirror.activeConfigs |= newConfigMask;
                            }
                        }
                    }
                    count++;
                }
            }
        }
        return count;
    }

#region Assets Validation
    public string[] FindMissingAssets(ResourceMan.Context pTheme)
    {
        // Checks the assets of every configuration and quality level; empty names are skipped.
        var names = ListAssets(int.MaxValue, int.MaxValue);
        var missing = new List<string>();
        for (int i = 0; i < names.Length; ++i)
        {
            if (!string.IsNullOrEmpty(names[i]))
            {
                if (!ResMan.Instance.HasFile(pTheme, names[i]))
                {
                    if (!missing.Contains(names[i]))
                    {
                        missing.Add(names[i]);
                    }
                }
            }
        }
        return missing.ToArray();
    }

    public bool HasExcludedTheme(ResourceMan.Context pContext)
    {
        // A null or empty exclusion list never excludes. Otherwise any theme in the context that
        // is listed excludes the layer.
        if (excludeThemes == null || excludeThemes.Length == 0)
            return false;

        for (int i = 0; i < pContext.count; i++)
        {
            if (Array.IndexOf(excludeThemes, pContext[i]) != -1)
                return true;
        }
        return false;
    }

    public bool HasAnyThemeExclusions()
    {
        return excludeThemes != null && excludeThemes.Length > 0;
    }

    public bool HasAnyThemeRequirements()
    {
        return requiredThemes != null && requiredThemes.Length > 0;
    }

    public bool HasRequiredTheme(ResourceMan.Context pContext)
    {
        // A null or empty requirement list accepts every context. Otherwise at least one theme in
        // the context must be listed.
        if (requiredThemes == null || requiredThemes.Length == 0)
            return true;

        for (int i = 0; i < pContext.count; i++)
        {
            if (Array.IndexOf(requiredThemes, pContext[i]) != -1)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Skips contexts that fail the theme requirements or match an exclusion. It gathers the
    /// missing files for all remaining contexts before throwing one ValidationException that lists
    /// each theme with its missing names indented by two spaces. Nothing is thrown when no asset is
    /// missing.
    /// </summary>
    public void ValidateForThemes(Context[] pContexts)
    {
        Dictionary<Context, string[]> missingFiles = new Dictionary<Context, string[]>();
        int errorCount = 0;

        // gather missing files first for all themes
        for (int i = 0; i < pContexts.Length; i++)
        {
            // check theme requirements
            if (!HasRequiredTheme(pContexts[i]))
                continue;

            // check theme exclusions (for individual layers)
            if (HasExcludedTheme(pContexts[i]))
                continue;

            // Only contexts already recorded with missing files are skipped as repeats; a repeat
            // of a context with no missing files is checked again.
            if (missingFiles.ContainsKey(pContexts[i]))
                continue;

            var missing = FindMissingAssets(pContexts[i]);
            if (missing.Length > 0)
            {
                missingFiles.Add(pContexts[i], missing);
                errorCount += missing.Length;
            }
        }

        if (errorCount > 0)
        {
            StringBuilder sb = new StringBuilder(name + " is missing " + errorCount + " assets in themes:\n");

            var e = missingFiles.GetEnumerator();
            while (e.MoveNext())
            {
                sb.AppendLine(e.Current.Key.ToString());
                var m = e.Current.Value;
                for (int i = 0; i < m.Length; ++i)
                {
                    sb.Append("  ");
                    sb.AppendLine(m[i]);
                }
            }
            throw new ValidationException(sb.ToString(), this.gameObject, null);
        }
    }

#endregion
#region Speed Range Validation

    /// <summary>
    /// Samples speeds from m_MinVelocity upward in steps of 5% of the velocity range and throws at
    /// the first speed that no non-ignored configuration covers. With a range of 10 to 30, step s =
    /// 0.5 tests speed 20.
    /// </summary>
    public void RunValidation()
    {
        // Make sure every speed setting has a corresponding configuration
        float minSpeed = MiderelController.GetInstanceOrPrefab().m_MinVelocity;
        float maxSpeed = MiderelController.GetInstanceOrPrefab().m_MaxVelocity;

        const float speedIncrements = 0.05f;
        // s accumulates in float while it stays below 1.0, so the top sample lands near
        // m_MaxVelocity but is not certain to be exactly at it.
        for (float s = 0f; s < 1.0f; s += speedIncrements)
        {
            var speedValue = Mathf.Lerp(minSpeed, maxSpeed, s);
            bool success = false;
            for (int configIdx = 0; configIdx < configurations.Count; ++configIdx)
            {
                if (!GetConfiguration(configIdx).ignore && GetConfiguration(configIdx).IsSpeedInRange(speedValue))
                {
                    success = true;
                }
            }
            if (!success)
            {
                throw new ValidationException("Expected all TrackLayers to have a config for all speed ranges between:" + minSpeed + " and " + maxSpeed + " But there was no config for speed: " + speedValue + " Or it is set to be ignored.", this.gameObject, null);
            }
        }
    }

#endregion
}
