/*
 * Base data component for an object placed on a track spline. It stores serialized prefab paths,
 * layer and quality masks, spawn chance, a spline offset and pickup-dependent visibility rules,
 * and exposes them through ITrackObjectData. Subclasses override the virtual members to change
 * boost handling, asset pool counts, mirroring and validation. GetTotalSplineOffset turns the
 * stored offset into a position and rotation, bending it around the MiderelController pipe profile
 * when usePipeBend is set. EvaluateBehaviours and the delegate helpers tie visibility to
 * PickupManager state through a static map, built once in the static constructor, from track
 * pickup types to pickup types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ResourceMan;

public class TrackObjectData : MonoBehaviour, ITrackObjectData, ValidationUtility.IValidatable, ISerializationCallbackReceiver
{
    string ITrackObjectData.name
    {
        get { return base.name; }
        set { base.name = value; }
    }

    GameObject ITrackObjectData.gameObject
    {
        get { return base.gameObject; }
    }
    
    Transform ITrackObjectData.transform
    {
        get { return base.transform; }
    }


    [SerializeField]
    private string _contiguousGroup = null;

    [SerializeField]
    private bool _indestructable = false;
    
    
    
    [SerializeField]
    [UnityEngine.HideInInspector]
    private string _modelPrefabPath;
    
    public string modelPrefabPath
    {
        get { return _modelPrefabPath; }
        set { _modelPrefabPath = value; }
    }

    [SerializeField]
    [HideInInspector]
    private string _collisionPrefabPath;

    public string collisionPrefabPath
    {
        get { return _collisionPrefabPath; }
        set { _collisionPrefabPath = value; }
    }


    [SerializeField]
    [TrackLayerConfig]
    private int _activeConfigs = 134217727;
    
    [SerializeField]
    [EnumFlags(typeof(DecorationLevelFlags))]
    private DecorationLevelFlags _activeQualities = DecorationLevelFlags.kEverywhereEverySetting;
    
    /// <summary>
    /// The Range attribute limits only the inspector; the chance setter stores any value it is
    /// given.
    /// </summary>
    [SerializeField]
    [Range(0,1.0f)]
    private float _chance = 1.0f;

    public float chance
    {
        get { return _chance; }
        set { _chance = value; }
    }

    public bool indestructable
    {
        get { return _indestructable; }
        set { _indestructable = value; }
    }

    public virtual eTrackObjectSkyMode skyMode
    {
        get { return eTrackObjectSkyMode.Floor; }
    }

    public virtual bool visibleDuringBoost
    {
        get { return true; }
    }

    public virtual bool destroyOnBoostEnd
    {
        get { return true; }
    }

    public int activeConfigs
    { 
        get { return _activeConfigs; }
        set { _activeConfigs = value; }
    }
    
    public DecorationLevelFlags activeQualityFlags
    {
        get { return _activeQualities; }
        set { _activeQualities = value; }
    }

    [SerializeField]
    [TrackLayerSplinePopup(useBuilderDir:false)]
    private string _splineName;
    public string splineName
    {
        get
        {
            return _splineName;
        }
        set
        {
            _splineName = value;
        }
    }
    
    [SerializeField]
    private float _layerSplineDist;
    public float layerSplineDist
    {
        get
        {
            return _layerSplineDist;
        }
        set
        {
            _layerSplineDist = value;
        }
    }
    
    [SerializeField]
    [HideInInspector] 
    private float _poolingRangeMin;
    public virtual float poolingRangeMin
    {
        get { return _poolingRangeMin; }
        set { _poolingRangeMin = value; }
    }
    
    [SerializeField]
    [HideInInspector] 
    private float _poolingRangeMax;
    public virtual float poolingRangeMax
    {
        get { return _poolingRangeMax; }
        set { _poolingRangeMax = value; }
    }
    
    
    /// <summary>
    /// Offset in spline local frame
    /// </summary>
    [SerializeField]
    private Vector2 _splineOffsetPos;
    public Vector2 splineOffsetPos
    {
        get { return _splineOffsetPos; }
        set { _splineOffsetPos = value; }
    }

    /// <summary>
    /// Rotation about spline local frame
    /// </summary>
    [SerializeField]
    private Vector3 _splineOffsetRot;
    public Vector3 splineOffsetRot
    {
        get { return _splineOffsetRot; }
        set { _splineOffsetRot = value; }
    }

    [SerializeField]
    private bool _usePipeBend;
    public bool usePipeBend
    { 
        get { return _usePipeBend; }
        set { _usePipeBend = value; }
    }

    /// <summary>
    /// If set to null string then is not looking for contiguous segments.
    ///
    /// For example split a filled wire fence into a subset of objects defining a certain width.
    ///
    /// When a contiguous group that was split from other similar objects in the group does not instantiate one
    /// of its own entire spline segments another object in the same group that also splits that spline segment 
    /// will be spawned. This means entire unbroken segments of the same contiguous group will spawn without requiring
    /// space for continuity checks    
    /// </summary>
    public string contiguousGroup
    {
        get { return _contiguousGroup; }
        set { _contiguousGroup = value; }
    }

    /// <summary>
    /// With pipe bending, x picks a point on the pipe curve and its tilt. y is then pushed along
    /// that tilted up axis, and splineOffsetRot is applied last in the tilted frame. Without pipe
    /// bending, the 2D offset is used as it is, with z set to zero.
    /// </summary>
    public virtual void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
    {
        if (usePipeBend)
        {
            GetPipeOffset(splineOffsetPos.x, out posOffset, out rotOffset);
            posOffset = posOffset + rotOffset * new Vector3(0.0f, splineOffsetPos.y, 0.0f);
            rotOffset = rotOffset * Quaternion.Euler(splineOffsetRot);
        }
        else
        {
            posOffset = splineOffsetPos;
            rotOffset = Quaternion.Euler(splineOffsetRot);
        }
    }

    public virtual void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
    {
        if (!string.IsNullOrEmpty(modelPrefabPath))
        {
            AddAssetRequirement(ref pAssetCounts, modelPrefabPath);
        }
        
        if (!string.IsNullOrEmpty(collisionPrefabPath))
        {
            AddAssetRequirement(ref pAssetCounts, collisionPrefabPath);
        }
    }
    
    /// <summary>
    /// Adds delta to the count for prefabPath, or starts a new entry at delta. A null path throws
    /// from the Dictionary, so callers check for empty paths first.
    /// </summary>
    public static void AddAssetRequirement(ref Dictionary<string, int> pAssetCounts, string prefabPath, int delta = 1)
    { 
        if (pAssetCounts.ContainsKey(prefabPath))
        {
            pAssetCounts[prefabPath] += delta;
        }
        else
        {
            pAssetCounts.Add(prefabPath, delta);
        }
    }
    
    public virtual void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string,TrackLayerCache> pTrackCaches)
    {
        // Noting needed for basic objects
    }
    
    
    /// <summary>
    /// Filled once by the static constructor. ConvertToPickup throws KeyNotFoundException for any
    /// value not listed there.
    /// </summary>
    private static Dictionary<eTrackObjectPickup, ePickups> trackPickupMap;
    
    static TrackObjectData()
    {
        trackPickupMap = new Dictionary<eTrackObjectPickup, ePickups>();
        
        trackPickupMap.Add(eTrackObjectPickup.Rocket,               ePickups.Rocket);
        trackPickupMap.Add(eTrackObjectPickup.Magnet,               ePickups.Magnet);
        trackPickupMap.Add(eTrackObjectPickup.ScoreMultiplier,      ePickups.ScoreMultiplier);
        trackPickupMap.Add(eTrackObjectPickup.CoinJump,             ePickups.CoinJump);
        trackPickupMap.Add(eTrackObjectPickup.DoubleJump,           ePickups.DoubleJump);
        trackPickupMap.Add(eTrackObjectPickup.BoostStart,           ePickups.BoostStart);
        trackPickupMap.Add(eTrackObjectPickup.TrickGrind,           ePickups.TrickGrind);
    }

    public static ePickups ConvertToPickup(eTrackObjectPickup pTrackObjectPickup)
    {
        return trackPickupMap[pTrackObjectPickup];
    }
    
    /// <summary>
    /// One visibility rule. It applies when the upgrade level PickupManager reports for pickup is
    /// within minUpgrade to maxUpgrade inclusive. Optionally it applies only while the current
    /// endless node is on the object's own track.
    /// </summary>
    [Serializable]
    public class PickupBehaviour
    {
        public eTrackObjectPickup   pickup;
        public int                  minUpgrade;
        public int                  maxUpgrade;
        public eTrackObjectBehaviour behaviour;
        public bool                 limitToSameTrack;
    }
    
    public PickupBehaviour[] pickupBehaviour;

    
    /// <summary>
    /// Clamps x to plus or minus m_PipeTiltMax and samples the pipe curve at x and at 0.1 further
    /// on. It returns the nearer sample with a z-axis roll that lines right up with the segment
    /// between the two samples. Near the upper limit it samples 0.1 back instead. For example, with
    /// a max of 1 and x of 0.95 it samples 0.85 and 0.95 and returns the point at 0.95.
    /// </summary>
    public static void GetPipeOffset(float splineOffsetX, out Vector3 transformedOffset, out Quaternion rotation)
    {
        var controller = MiderelController.GetInstanceOrPrefab();
        Vector3 positionA;
        Vector3 positionB;

        float clampedX = Mathf.Clamp(splineOffsetX, -controller.m_PipeTiltMax, controller.m_PipeTiltMax);

        const float tfNudgeCheck = 0.1f;

        if (clampedX + tfNudgeCheck < controller.m_PipeTiltMax)
        {
            controller.PipeCurve(clampedX, out positionA, out rotation);
            controller.PipeCurve(clampedX + tfNudgeCheck, out positionB, out rotation);
            transformedOffset = positionA;
        }
        else
        {
            controller.PipeCurve(clampedX - tfNudgeCheck, out positionA, out rotation);
            controller.PipeCurve(clampedX, out positionB, out rotation);
            transformedOffset = positionB;
        }
        
        // The rotation from PipeCurve is replaced by this roll, taken from the sampled segment.
        rotation = Quaternion.Euler(0.0f,0.0f,Vector3Utilities.SignedAngle(Vector3.right,positionB-positionA,Vector3.forward));
    }
    
    /// <summary>
    /// Rules are checked in order, and the first one whose upgrade range matches decides. A Show
    /// rule shows the object when the pickup is enabled and hides it otherwise; any other behaviour
    /// does the reverse. If no rule matches, the result is Show when rule 0 is Show and Hide
    /// otherwise. With no rules, the object shows.
    /// </summary>
    public eTrackObjectBehaviour EvaluateBehaviours(TrackBase pParentTrack)
    {
        if (pickupBehaviour == null || pickupBehaviour.Length == 0)
        {
            return eTrackObjectBehaviour.Show;
        }
        
        eTrackObjectBehaviour currentBehaviour = eTrackObjectBehaviour.Show;
        
        for (int i = 0; i < pickupBehaviour.Length; i++)
        {
            var pickup = ConvertToPickup(pickupBehaviour[i].pickup);
            var upgrade = SingletonMonoBehaviour<PickupManager>.Instance.GetPickupUpgrade(pickup);

            // The fallback comes from rule 0, even if that rule is then skipped for being on
            // another track.
            if (i == 0)
                currentBehaviour = pickupBehaviour[i].behaviour == eTrackObjectBehaviour.Show ? eTrackObjectBehaviour.Show : eTrackObjectBehaviour.Hide;
            
            // Rules limited to the same track are ignored unless the endless controller's current
            // node is on pParentTrack.
            if (pickupBehaviour[i].limitToSameTrack &&
                SingletonMonoBehaviour<GameController>.Instance.endlessController.currentNode.trackInstance !=
                pParentTrack)
            {
                continue;
            }

            if (pickupBehaviour[i].minUpgrade <= upgrade && upgrade <= pickupBehaviour[i].maxUpgrade)
            {
                var isPickupEnabled = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(pickup);
                            
                if (isPickupEnabled)
                {
                    if (pickupBehaviour[i].behaviour != eTrackObjectBehaviour.Show)
                    {
                        return eTrackObjectBehaviour.Hide;
                    }
                    return eTrackObjectBehaviour.Show;
                }
                else
                {
                    if (pickupBehaviour[i].behaviour != eTrackObjectBehaviour.Show)
                    {
                        return eTrackObjectBehaviour.Show;
                    }
                    return eTrackObjectBehaviour.Hide;
                }
            }
        }
        
        return currentBehaviour;
    }

    /// <summary>
    /// Calls AddPickupEventDelegate once per non-null rule, so a pickup named by several rules is
    /// passed once for each of them.
    /// </summary>
    public void AddPickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
    {
        if (pickupBehaviour == null || pickupBehaviour.Length == 0)
        {
            return;
        }

        for (int i = 0; i < pickupBehaviour.Length; i++)
        {
            if (pickupBehaviour[i] == null)
                continue;
            
            var pickup = ConvertToPickup(pickupBehaviour[i].pickup);
            SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(pickup, pDelegate);
        }
    }

    /// <summary>
    /// Does nothing when no PickupManager instance exists or there are no rules. It pairs with
    /// AddPickupDelegateForBehaviours using the same delegate.
    /// </summary>
    public void RemovePickupDelegateForBehaviours(PickupManager.PickupStateChanged pDelegate)
    {
        if (SingletonMonoBehaviour<PickupManager>.Instance != null && pickupBehaviour != null)
        {
            for (int i = 0; i < pickupBehaviour.Length; i++)
            {
                if (pickupBehaviour[i] == null)
                    continue;
            
                var pickup = ConvertToPickup(pickupBehaviour[i].pickup);
                SingletonMonoBehaviour<PickupManager>.Instance.RemovePickupEventDelegate(pickup, pDelegate);
            }
        }
    }

    /// <summary>
    /// Passes both prefab paths through TryMirrorAssetPath, writing the results back into the
    /// fields. It then negates the side offset and reflects the offset rotation through the YZ
    /// plane.
    /// </summary>
    public virtual void MirrorAboutSpline()
    {
        TrackSystemHelper.TryMirrorAssetPath(_modelPrefabPath, out _modelPrefabPath);
        
        TrackSystemHelper.TryMirrorAssetPath(_collisionPrefabPath, out _collisionPrefabPath);
        
        splineOffsetPos = new Vector2(-splineOffsetPos.x, splineOffsetPos.y);
        splineOffsetRot = (Quaternion.Euler(splineOffsetRot).MirrorYZPlane()).eulerAngles;
    }

    public virtual void RunValidation()
    {
       // No-op
    }

    /// <summary>
    /// Flags deserialized as NotSet are widened to int.MaxValue, which sets every flag bit.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (_activeQualities == DecorationLevelFlags.NotSet)
        {
            _activeQualities = (DecorationLevelFlags)int.MaxValue;
        }
    }

    public void OnBeforeSerialize()
    {
        // no-op
    }
}
