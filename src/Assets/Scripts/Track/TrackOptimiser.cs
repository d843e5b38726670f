/*
 * Counts, per object data type, how many track objects are enabled and disabled in the current
 * frame, and tells callers whether a per-type limit still allows one more. Callers ask
 * CanEnableThisFrame or CanDisableThisFrame before acting and report through OnTrackObjectEnabled
 * or OnTrackObjectDisabled after. LateUpdate then moves to the next record in a ring of frames and
 * folds the finished frame into a running maximum. A limit of -1 means unlimited, and useLimits
 * false lets every request through.
 */
using System.Collections.Generic;
using System;

public class TrackOptimiser : SingletonMonoBehaviour<TrackOptimiser> {

    /// <summary>
    /// Per-type counters sized to kObjectDataTypes; Max keeps, for each type, the larger of this
    /// and another count.
    /// </summary>
    [Serializable]
    public class TypeCounts {
        public int[] typeCounts = new int[kObjectDataTypes.Length];

        public void Reset() {
            for (int j = 0; j < typeCounts.Length; j++) {
                typeCounts[j] = 0;
            }
        }

        public void Max(TypeCounts pOther) {
            for (int j = 0; j < typeCounts.Length; j++) {
                if (pOther.typeCounts[j] > typeCounts[j]) {
                    typeCounts[j] = pOther.typeCounts[j];
                }
            }
        }
    }

    /// <summary>
    /// Order must match kObjectDataTypes, because Awake maps each type to the value at the same
    /// position.
    /// </summary>
    public enum eObjectType {
        TrackObject,
        Breakable,
        JumpPath,
        LaneWalker,
        PickupPath,
        RespawnTrigger,
        SidePopper,
        Train,
        TriggerObject,
        PlaceholderPickup,
        GrindObject
    }

    /// <summary>
    /// Counts for one frame: totals plus per-type arrays indexed by eObjectType.
    /// </summary>
    [Serializable]
    public class FrameInfo {
        public int totalEnabled;
        public int totalDisabled;
        public int[] enabled = new int[kObjectDataTypes.Length];
        public int[] disabled = new int[kObjectDataTypes.Length];

        /// <summary>
        /// Also zeroes both totals, so the public Reset clears them as well as both arrays.
        /// </summary>
        private void Reset(ref int[] counts) {
            totalEnabled = totalDisabled = 0; 
            for (int j = 0; j < counts.Length; j++) {
                counts[j] = 0;
            }
        }
        /// <summary>
        /// Raises each element of pTarget to the matching element of pReference where that is
        /// larger.
        /// </summary>
        public void Max(ref int[] pTarget, int[] pReference) {
            for (int j = 0; j < pTarget.Length; j++) {
                if (pReference[j] > pTarget[j]) {
                    pTarget[j] = pReference[j];
                }
            }
        }

        public void Reset() {
            Reset(ref enabled);
            Reset(ref disabled);
        }

        public void Max(FrameInfo pOther) {
            if (pOther.totalEnabled > totalEnabled) {
                totalEnabled = pOther.totalEnabled;
            }
            if (pOther.totalDisabled > totalDisabled) {
                totalDisabled = pOther.totalDisabled;
            }
            Max(ref enabled, pOther.enabled);
            Max(ref disabled, pOther.disabled);
        }
    }

    /// <summary>
    /// Index i here is eObjectType value i. Lookups use the exact runtime type, so a subclass not
    /// listed counts as unknown.
    /// </summary>
    public static Type[] kObjectDataTypes = new Type[] {
        typeof(TrackObjectData),
        typeof(BreakableObjectData),
        typeof(JumpPathData),
        typeof(LaneWalkerDataV2),
        typeof(PickupPathData),
        typeof(RespawnTriggerData),
        typeof(SidePopperData),
        typeof(TrainDataV2),
        typeof(TriggerObjectData),
        typeof(PlaceholderPickupData),
        typeof(GrindObjectData)
    };
    
    private Dictionary<Type, eObjectType> objectTypeMap;


    /// <summary>
    /// Limits per type, indexed by eObjectType: -1 means unlimited and 0 blocks the type entirely.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int[] enableLimits = new int[kObjectDataTypes.Length];
    [UnityEngine.HideInInspector]
    public int[] disableLimits = new int[kObjectDataTypes.Length];

    /// <summary>
    /// Ring length; it is read in Awake and Reset.
    /// </summary>
    public int frameHistorySize = 20;

    /// <summary>
    /// Per-slot maximum over every finished frame since the last Reset.
    /// </summary>
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    public FrameInfo frameHistoryMax;
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    FrameInfo[] frameHistory;
    /// <summary>
    /// Ring index of the frame currently being counted.
    /// </summary>
    int frameHistoryPos = 0;

    [NonSerialized]
    public bool useLimits = true;

    public override void Awake() {
        base.Awake();

        objectTypeMap = new Dictionary<Type, eObjectType>();
        for (int i = 0; i < kObjectDataTypes.Length; i++) {
            objectTypeMap.Add(kObjectDataTypes[i], (eObjectType)i);
        }

        frameHistory = new FrameInfo[frameHistorySize];
        for (int i = 0; i < frameHistorySize; i++) {
            frameHistory[i] = new FrameInfo();
        }
        frameHistoryMax = new FrameInfo();
    }

    public void OnTrackObjectEnabled(ITrackObjectData pData) {
        eObjectType objectType;
        // Unknown types are logged and not counted.
        if (!objectTypeMap.TryGetValue(pData.GetType(), out objectType)) {
            DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
            return;
        }
        var frame = PeekFrameInfo();
        frame.totalEnabled++;
        frame.enabled[(int)objectType]++;
    }

    public bool CanEnableThisFrame(ITrackObjectData pData) {
        if (useLimits == false) {
            return true;
        }

        eObjectType objectType;
        if (!objectTypeMap.TryGetValue(pData.GetType(), out objectType)) {
            DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
            // Unknown types are always allowed.
            return true;
        }

        // Allowed while the count is below the limit: with a limit of 3 and 3 already enabled this
        // frame, the answer is false.
        return (enableLimits[(int)objectType] == -1 || enableLimits[(int)objectType] > PeekFrameInfo().enabled[(int)objectType]);
    }

    public bool CanDisableThisFrame(ITrackObjectData pData) {
        if (useLimits == false) {
            return true;
        }

        eObjectType objectType;
        if (!objectTypeMap.TryGetValue(pData.GetType(), out objectType)) {
            DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
            return true;
        }
        
        return (disableLimits[(int)objectType] == -1 || disableLimits[(int)objectType] > PeekFrameInfo().disabled[(int)objectType]);
    }

    public void OnTrackObjectDisabled(ITrackObjectData pData) {
        eObjectType objectType;
        if (! objectTypeMap.TryGetValue(pData.GetType(), out objectType)) {
            DebugUtil.LogError("[Track] TrackOptimiser Unknown type: " + pData.GetType() + " For object:" + pData.gameObject.name);
            return;
        }
        var frame = PeekFrameInfo();
        frame.disabled[(int)objectType]++;
        frame.totalDisabled++;
    }

    public FrameInfo PeekFrameInfo() {
        return frameHistory[frameHistoryPos];
    }

    /// <summary>
    /// Folds the current frame into the maximum, advances with wrap-around (e.g. size 20, position
    /// 19 goes to 0) and clears the new slot before use.
    /// </summary>
    FrameInfo DequeueFrameInfo() {
        frameHistoryMax.Max(PeekFrameInfo());
        
        frameHistoryPos++;
        if (frameHistoryPos >= frameHistory.Length) {
            frameHistoryPos = 0;
        }
        var info = frameHistory[frameHistoryPos];
        info.Reset();
        return info;
    }

    /// <summary>
    /// Moving once per frame after updates makes each record cover the work done during that frame.
    /// </summary>
    void LateUpdate() {
        DequeueFrameInfo();
    }

    /// <summary>
    /// Clears the maximum and every frame record but keeps the ring position.
    /// </summary>
    public void Reset() {
        frameHistoryMax.Reset();
        for (int i = 0; i < frameHistorySize; i++) {
            frameHistory[i].Reset();
        }
    }
}
