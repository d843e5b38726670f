/*
 * Represents one placed piece of track in a Unity scene, built from a reference track that serves
 * as a template. SetReference matches this track's connection points to the reference and clears
 * any old instance. BuildInstance then asks a subclass for an instance through BuildPassInstance,
 * and SetInstance finishes it: it collects the instance's splines, captures their local state,
 * computes bounds and re-links it to neighbouring instances. Connections between tracks live on
 * TrackConnectionPoint children and are copied onto the instances whenever both ends are built.
 * Baked splines are cached by object and by name, and the cache is dropped when the track's world
 * position or rotation changes.
 */
using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;
using VacuumShaders.CurvedWorld;

/// <summary>
/// With ExecuteInEditMode, Awake, Start and the gizmo callbacks also run in the editor, so
/// connections and instances can be edited without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class TrackBase
    : MonoBehaviour
{
    /// <summary>
    /// Flag set tested by MeetsTrackRequirements against the required and excluded categories.
    /// </summary>
    [EnumFlags(typeof (TrackCategory))] public TrackCategory categories; 
    
    /// <summary>
    /// Template track set only through SetReference; BuildPassInstance overrides build the instance
    /// from it.
    /// </summary>
    [SerializeField, HideInInspector] TrackRefBase _refTrack;
    /// <summary>
    /// Built copy of the reference; only SetInstance assigns it, and it destroys the previous
    /// instance before doing so.
    /// </summary>
    [SerializeField, HideInInspector] TrackRefBase _instance;
    [HideInInspector] public TrackNode parentNode;
    /// <summary>
    /// Cached in Awake; the spline cache compares this transform's position and rotation against
    /// its snapshot.
    /// </summary>
    [HideInInspector] public Transform        Transform;
    /// <summary>
    /// Indexed by connection id: UpdateConnectionPointIndexes keeps each point's id equal to its
    /// position in this list, and instance connections are addressed with the same index.
    /// </summary>
    [HideInInspector] public List<TrackConnectionPoint> inputConnections  = new List<TrackConnectionPoint>();
    [HideInInspector] public List<TrackConnectionPoint> outputConnections = new List<TrackConnectionPoint>();

    const string kGroupName_ConnectionPoints = "Connection Points";
    [SerializeField, HideInInspector] Transform _connectionsGroup;

    /// <summary>
    /// Serialized, so the flag is kept with the object; Start calls Initialize only while it is
    /// still false.
    /// </summary>
    [SerializeField, HideInInspector] protected bool initialized = false;
    
    /// <summary>
    /// Each list is built into its own child group by BuildBaseMeshLayers, BuildDecorationLayers or
    /// BuildLaneItemLayers, in list order.
    /// </summary>
    public List<LayerDesc> baseMeshLayers;
    public List<LayerDesc> decorationLayers;
    public List<LayerDesc> laneItemLayers;
    [SerializeField, HideInInspector] Transform _baseMeshLayersGroup;
    [SerializeField, HideInInspector] Transform _decorationLayersGroup;
    [SerializeField, HideInInspector] Transform _laneItemLayersGroup;

    /// <summary>
    /// Passed to every layer build.
    /// </summary>
    public DecorationLevel decorationlevel;

    public const float DefaultAutoConnectDistance = 5f;

    public TrackRefBase reference
    {
        get
        {
            return _refTrack;
        }
    }

    public TrackRefBase instance
    {
        get
        {
            return _instance;
        }
    }

    public Transform connectionsGroup
    {
        get
        {
            // Created lazily under a fixed child name, so later lookups reuse the existing group
            // rather than adding a second one.
            if (_connectionsGroup == null)
            {
                _connectionsGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, kGroupName_ConnectionPoints);
            }
            return _connectionsGroup;
        }
    }

    #region CurveGeneration
    /// <summary>
    /// World position and rotation at the time the baked splines were made; any difference on a
    /// later lookup throws away every cached bake.
    /// </summary>
    Vector3 splineCacheTransformSnapshotPos;
    Quaternion splineCacheTransformSnapshotRot;
    
    /// <summary>
    /// The two dictionaries hold the same baked objects under two keys. AddToSplineCache fills both
    /// and every reset clears both, so they stay in step.
    /// </summary>
    Dictionary<CurvySpline, ICurvyBaked> splineCacheObj;
    Dictionary<string, ICurvyBaked> splineCacheNamed;
    /// <summary>
    /// Local spline state captured after the instance is finished and put back by
    /// OnTrackMoveCompleted.
    /// </summary>
    protected Dictionary<CurvySpline, CurvySplineLocalCache> splineLocalCache;

    /// <summary>
    /// Filled by FinaliseInstancePass and set to null when the instance is torn down, so code
    /// reading these lists needs an instance.
    /// </summary>
    [HideInInspector] public List<TrackRefSpline> laneSplines;
    [HideInInspector] public List<TrackRefSpline> alignmentSplines;

    [SerializeField, HideInInspector] Bounds _localBounds;

    /// <summary>
    /// A required set passes when at least one of its flags is present, not all of them. Example:
    /// categories A|B, require B|C gives B, which is nonzero, so the check passes; exclude C gives
    /// 0, so the result is true. A value of None skips that test.
    /// </summary>
    public bool MeetsTrackRequirements(TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude)
    {
        if( pTrackCatsRequire != TrackCategory.None && (categories & pTrackCatsRequire) == 0 )
            return false;
        
        if( pTrackCatsExclude != TrackCategory.None && (categories & pTrackCatsExclude) != 0 )
            return false;
        
        return true;
    }
    
    public void Awake()
    {
        Transform = transform;
    }

    /// <summary>
    /// Reads the backing field, not the property, so the check never creates an empty group as a
    /// side effect.
    /// </summary>
    public bool HasBaseMeshLayers()
    {
        return _baseMeshLayersGroup != null && _baseMeshLayersGroup.childCount > 0;
    }

    public Transform decorationLayersGroup
    {
        get
        {
            if (_decorationLayersGroup == null)
            {
                // The group is looked up or created from this path string under the track's own
                // transform.
                _decorationLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Layers/Decorations");
            }
            return _decorationLayersGroup;
        }
    }

    public bool HasDecorationLayers()
    {
        return _decorationLayersGroup != null && _decorationLayersGroup.childCount > 0;
    }

    public Transform laneItemLayersGroup
    {
        get
        {
            if (_laneItemLayersGroup == null)
            {
                _laneItemLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Layers/Lane Items");
            }
            return _laneItemLayersGroup;
        }
    }

    public bool HasLaneItemLayers()
    {
        return _laneItemLayersGroup != null && _laneItemLayersGroup.childCount > 0;
    }

    /// <summary>
    /// One ThemedAssetFactory, bound to the theme context, is shared by every layer in the list.
    /// Each layer builds under the given parent in list order.
    /// </summary>
    public void BuildLayers(List<LayerDesc> pDescs, ResourceMan.Context pThemeContext, DecorationLevel pDecorationLevel, Transform pTargetParentTransform)
    {
        ThemedAssetFactory assetFactory = new ThemedAssetFactory(pThemeContext);
        
        for (int idx = 0; idx < pDescs.Count; ++idx)
        {
            pDescs[idx].layer.TestBuildLayer(this, assetFactory, pDecorationLevel, pTargetParentTransform);
        }
    }

    public void BuildBaseMeshLayers(ResourceMan.Context pThemeContext)
    {
        BuildLayers(this.baseMeshLayers, pThemeContext, this.decorationlevel, this.baseMeshLayersGroup);
    }

    /// <summary>
    /// Goes through the property, so a missing group is first created and then destroyed. After
    /// destruction the field compares equal to null, so the next property access creates a new
    /// group.
    /// </summary>
    public void DestroyBaseMeshLayers()
    {
        GameObject.DestroyImmediate(baseMeshLayersGroup.gameObject);
    }

    public Transform baseMeshLayersGroup
    {
        get
        {
            if (_baseMeshLayersGroup == null)
            {
                _baseMeshLayersGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Layers/Base Meshes");
            }
            return _baseMeshLayersGroup;
        }
    }

    public void BuildDecorationLayers(ResourceMan.Context pThemeContext)
    {
        BuildLayers(this.decorationLayers, pThemeContext, this.decorationlevel, this.decorationLayersGroup);
    }


    public void DestroyDecorationLayers()
    {
        GameObject.DestroyImmediate(decorationLayersGroup.gameObject);
    }


    public void BuildLaneItemLayers(ResourceMan.Context pThemeContext)
    {
        BuildLayers(this.laneItemLayers, pThemeContext, this.decorationlevel, this.laneItemLayersGroup);
    }


    public void DestroyLaneItemLayers()
    {
        GameObject.DestroyImmediate(laneItemLayersGroup.gameObject);
    }


    /// <summary>
    /// Replaces the whole dictionary. It captures every spline connected to the instance and marks
    /// each one to skip deinitialising on disable. Dictionary.Add throws if the same spline is
    /// returned twice.
    /// </summary>
    public virtual void CaptureSplineLocalCache()
    {
        splineLocalCache = new Dictionary<CurvySpline, CurvySplineLocalCache>();
        List<TrackRefSpline> splines = new List<TrackRefSpline>();
        instance.FindAllConnectedSplines(ref splines, true);
        for (int i = 0; i < splines.Count; ++i)
        {
            CurvySplineLocalCache cache = new CurvySplineLocalCache();
            cache.Capture(splines[i]);
            splineLocalCache.Add(splines[i], cache);
            
            splines[i].skipDeinitialiseOnDisable = true;
        }
    }
    
    /// <summary>
    /// Reads the dictionary made by CaptureSplineLocalCache, so a capture must happen before any
    /// restore.
    /// </summary>
    void RestoreSplineLocalCache()
    {
        var enumer = splineLocalCache.GetEnumerator();
        while (enumer.MoveNext())
        {
            var pair = enumer.Current;
            var spline = pair.Key;
            var cache = pair.Value;
            cache.Restore(spline);
        }
    }

    public void OnTrackMoveCompleted()
    {
        RestoreSplineLocalCache();
    }

    /// <summary>
    /// Does nothing until the first lookup has created the dictionaries. After that it empties both
    /// and takes a new snapshot, so bakes made after the reset match the current transform.
    /// </summary>
    void ResetSplineCache()
    {
        if (splineCacheObj != null)
        {
            splineCacheObj.Clear();
            splineCacheNamed.Clear();
            splineCacheTransformSnapshotPos = Transform.position;
            splineCacheTransformSnapshotRot = Transform.rotation;
        }
    }

    ICurvyBaked AddToSplineCache(CurvySpline spline)
    {
        var baked = CurvyBakedFactory.Create(spline);
        splineCacheObj.Add(spline, baked);
        splineCacheNamed.Add(spline.name, baked);
        return baked;
    }

    /// <summary>
    /// Three cases. On first use the dictionaries are created and a snapshot is taken. If the track
    /// has moved, the cache is reset and the spline is baked again. Otherwise a cached bake is
    /// returned if there is one. Example: a track moved from (0,0,0) to (1,0,0) drops all bakes,
    /// bakes this spline, and sets the snapshot to (1,0,0). A miss also adds the bake under the
    /// spline's name, so two cached splines with the same name make that Add throw.
    /// </summary>
    public ICurvyBaked GetCachedSpline(CurvySpline spl)
    {
        if (splineCacheObj == null)
        {
            splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
            splineCacheNamed = new Dictionary<string, ICurvyBaked>();
            ResetSplineCache();
        }
        else if (splineCacheTransformSnapshotPos != Transform.position || splineCacheTransformSnapshotRot != Transform.rotation)
        {
            ResetSplineCache();
        }
        else
        {
            ICurvyBaked baked;
            if (splineCacheObj.TryGetValue(spl, out baked))
                return baked;
        }

        return AddToSplineCache(spl);
    }
    
    /// <summary>
    /// Clears and re-snapshots directly rather than through ResetSplineCache, and refreshes the
    /// snapshot on every miss. If no lane or alignment spline has the name, it returns null and
    /// caches nothing.
    /// </summary>
    public ICurvyBaked GetCachedSpline(string splName)
    {
        if (splineCacheObj == null)
        {
            splineCacheObj = new Dictionary<CurvySpline, ICurvyBaked>();
            splineCacheNamed = new Dictionary<string, ICurvyBaked>();
        }
        else if (splineCacheTransformSnapshotPos != Transform.position || splineCacheTransformSnapshotRot != Transform.rotation)
        {
            splineCacheObj.Clear();
            splineCacheNamed.Clear();
        }
        else
        {
            ICurvyBaked baked;
            if (splineCacheNamed.TryGetValue(splName, out baked))
                return baked;
        }

        splineCacheTransformSnapshotPos = Transform.position;
        splineCacheTransformSnapshotRot = Transform.rotation;

        CurvySpline spl = FindSpline(splName);
        if (spl == null)
            return null;

        return AddToSplineCache(spl);
    }

    /// <summary>
    /// Alignment splines are searched before lane splines, and the first name match wins. A lane
    /// spline is found only when no alignment spline has that name.
    /// </summary>
    public virtual CurvySpline FindSpline(string name)
    {
        for (int i = 0; i < alignmentSplines.Count; ++i)
        {
            if (alignmentSplines[i].name == name)
                return alignmentSplines[i];
        }
        for (int i = 0; i < laneSplines.Count; ++i)
        {
            if (laneSplines[i].name == name)
                return laneSplines[i];
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Initialize runs at most once, because it sets the serialized flag.
    /// </summary>
    protected virtual void Start()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    public virtual void Initialize()
    {
        initialized = true;
    }

    /// <summary>
    /// With a null reference, every connection point is removed, starting from the last. Otherwise
    /// each direction is grown or shrunk to the reference's count. Example: if the reference has 2
    /// inputs and this track has 3, the last input is removed. If the reference reports that its
    /// connections are not all set up, the method returns after resizing, and the old reference and
    /// instance are kept. If they are set up, the reference is finalised, the instance is
    /// destroyed, all links are cut, and only then is the reference stored.
    /// </summary>
    public virtual void SetReference(TrackRefBase reference)
    {
        if (reference == null)
        {
            while (GetConnections(TrackConnectionDirection.Input).Count > 0)
            {
                RemoveConnectionPoint(TrackConnectionDirection.Input);
            }
            while (GetConnections(TrackConnectionDirection.Output).Count > 0)
            {
                RemoveConnectionPoint(TrackConnectionDirection.Output);
            }
        }
        else
        {
            foreach (TrackConnectionDirection connectionDirection in new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output})
            {
                while (reference.GetConnections(connectionDirection).Count > GetConnections(connectionDirection).Count)
                {
                    AddConnectionPoint(connectionDirection);
                }
                while (reference.GetConnections(connectionDirection).Count < GetConnections(connectionDirection).Count)
                {
                    RemoveConnectionPoint(connectionDirection);
                }
            }
        }

        if (reference != null)
        {
            if (!reference.AreAllConnectionsSetup(true))
                return;
            
            reference.FinaliseForReference();
        }

        if(HasInstance())
        {
            DestroyInstance();
        }

        DisconnectAll();
        _refTrack = reference;
    }

    /// <summary>
    /// Always removes the old instance first. Without a reference the track is left with no
    /// instance rather than an error.
    /// </summary>
    public void BuildInstance()
    {
        if (HasInstance())
        {
            DestroyInstance();
        }

        if (HasReference())
        {
            TrackRefBase pInstance = BuildPassInstance();
            SetInstance(pInstance);
        }
    }


    /// <summary>
    /// Returns a new list with the inputs first, then the outputs, so changing it does not change
    /// the track's own lists.
    /// </summary>
    public List<TrackConnectionPoint> GetAllConnectionPoints()
    {
        List<TrackConnectionPoint> points = new List<TrackConnectionPoint>(inputConnections.Count + outputConnections.Count);
        points.AddRange(inputConnections);
        points.AddRange(outputConnections);
        return points;
    }
    /// <summary>
    /// The base class has no geometry, so subclasses supply connection positions and rotations.
    /// </summary>
    public virtual void GetConnectionPosRot(TrackConnectionDirection dir, int connId, out Vector3 pos, out Quaternion rot)
    {
        throw new System.NotSupportedException();
    }

    /*
     * Instance Pass
     */
    public virtual void FinaliseInstancePass()
    {
        // Order matters here. The spline lists must be filled before the local cache is captured
        // and before the bounds are computed, because CaclulateLocalBounds bakes each lane spline
        // through GetCachedSpline.
        instance.name = "Instance";

        laneSplines = new List<TrackRefSpline>();
        alignmentSplines = new List<TrackRefSpline>();

        instance.FindConnectedLaneSplines(ref laneSplines, true);
        instance.FindConnectedAlignmentSplines(ref alignmentSplines, true);
        
        instance.FinaliseForInstance(this);

        CaptureSplineLocalCache();

        _localBounds = CaclulateLocalBounds();
        // Hides the instance splines' gizmos.
        SetSplineGizmoVisility(CurvySpline.GizmoVisibility.Never);
    }

    /// <summary>
    /// Needs both spline lists, so it can only be used while an instance exists.
    /// </summary>
    public void SetSplineGizmoVisility(CurvySpline.GizmoVisibility vis)
    {
        for (int i = 0; i < laneSplines.Count; ++i)
        {
            laneSplines[i].ShowGizmos = vis;
        }
        for (int i = 0; i < alignmentSplines.Count; ++i)
        {
            alignmentSplines[i].ShowGizmos = vis;
        }
    }

    /// <summary>
    /// Subclasses build the instance from the reference; the base class cannot.
    /// </summary>
    protected virtual TrackRefBase BuildPassInstance()
    {
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// The old instance is torn down first: the spline cache is reset, all three layer groups are
    /// destroyed, the instance's links are cut, its owner is cleared, its GameObject is destroyed,
    /// and the lists and bounds are reset. The new instance, if any, is then finished, its splines
    /// are refreshed, and it is re-linked. Passing null only tears down, which is how
    /// DestroyInstance works.
    /// </summary>
    protected virtual void SetInstance(TrackRefBase newInstance)
    {
        if (HasInstance())
        {
            ResetSplineCache();

            if (HasDecorationLayers())
            {
                DestroyDecorationLayers();
            }

            if (HasBaseMeshLayers())
            {
                DestroyBaseMeshLayers();
            }

            if (HasLaneItemLayers())
            {
                DestroyLaneItemLayers();
            }

            instance.DisconnectAll();

            instance.owner = null;
            GameObject.DestroyImmediate(instance.gameObject);


            laneSplines = null;
            alignmentSplines = null;
            _instance = null;
            _localBounds = new Bounds();
        }

        _instance = newInstance;

        if (_instance != null)
        {
            FinaliseInstancePass();
            instance.RefreshAllMySplines();
            ReconnectInstance();
        }
    }

    public bool HasInstance()
    {
        return instance != null;
    }

    public bool HasReference()
    {
        return reference != null;
    }

    /// <summary>
    /// Destroys the instance before dropping the reference, so SetReference(null) only has
    /// connection points left to remove.
    /// </summary>
    public void ClearReference()
    {
        if (HasInstance())
        {
            DestroyInstance();
        }
        if (HasReference())
        {
            SetReference(null);
        }
    }

    public virtual void DestroyInstance()
    {
        SetInstance(null);
    }

    /// <summary>
    /// Rebuilds the instance's links from this track's connection points. An input link asks the
    /// upstream instance to connect its output to this instance's input i; an output link connects
    /// this instance to the downstream instance. Neighbours without an instance are skipped. Their
    /// own ReconnectInstance makes the same link from their side once they are built.
    /// </summary>
    protected virtual void ReconnectInstance()
    {
        instance.DisconnectAll();
        
        for (int i = 0; i < inputConnections.Count; ++i)
        {
            TrackConnectionPoint conn = inputConnections[i];
            if (!conn.HasConnection())
                continue;
            
            if (!conn.other.parentTrack.HasInstance())
                continue;

            conn.other.parentTrack.instance.ConnectOutputTo(conn.other.connectionId, instance, i);
        }

        for (int i = 0; i < outputConnections.Count; ++i)
        {
            TrackConnectionPoint conn = outputConnections[i];
            if (!conn.HasConnection())
                continue;
            
            if (!conn.other.parentTrack.HasInstance())
                continue;
            
            TrackRefBase target = conn.other.parentTrack.instance;
            instance.ConnectOutputTo(i, target, conn.other.connectionId);
        }
    }

    /// <summary>
    /// Depth-first walk through both directions. The found list also serves as the visited set,
    /// which stops cycles; the linear Contains makes the walk quadratic in the number of tracks.
    /// The starting track is always first in the list.
    /// </summary>
    public void FindConnectedTracks(ref List<TrackBase> found)
    {
        if (found.Contains(this))
        {
            return;
        }
        found.Add(this);

        foreach (TrackConnectionDirection switchable in new TrackConnectionDirection[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output })
        {
            List<TrackConnectionPoint> conns = GetConnections(switchable);
            for (int i = 0; i < conns.Count; ++i)
            {
                TrackConnectionPoint conn = conns[i];
                if (!conn.HasConnection())
                    continue;

                conn.other.parentTrack.FindConnectedTracks(ref found);
            }
        }
    }

    /// <summary>
    /// Follows only the given direction at every step, so Output collects this track and everything
    /// downstream of it.
    /// </summary>
    public void FindConnectedTracks(TrackConnectionDirection direction, ref List<TrackBase> found)
    {
        if (found.Contains(this))
        {
            return;
        }
        found.Add(this);

        var conns = GetConnections(direction);
        for (int i = 0; i < conns.Count; ++i)
        {
            TrackConnectionPoint conn = conns[i];
            if (!conn.HasConnection())
                continue;

            conn.other.parentTrack.FindConnectedTracks(direction, ref found);
        }
    }

    /// <summary>
    /// Goes one hop only and does not remove duplicates, so a neighbour joined by two connections
    /// appears twice.
    /// </summary>
    public List<TrackBase> GetAllAdjacentTrack()
    {
        List<TrackBase> found = new List<TrackBase>();

        foreach (TrackConnectionDirection direction in new TrackConnectionDirection[]{TrackConnectionDirection.Input, TrackConnectionDirection.Output})
        {
            List<TrackConnectionPoint> conns = GetConnections(direction);
            for (int i = 0; i < conns.Count; ++i)
            {
                TrackConnectionPoint conn = conns[i];
                if (!conn.HasConnection())
                    continue;

                found.Add(conn.other.parentTrack);
            }
        }

        return found;
    }

    /// <summary>
    /// Any value other than Input returns the output list.
    /// </summary>
    public List<TrackConnectionPoint> GetConnections(TrackConnectionDirection direction)
    {
        switch (direction)
        {
            case TrackConnectionDirection.Input: return inputConnections;
            default:
            case TrackConnectionDirection.Output: return outputConnections;
        }
    }

    /// <summary>
    /// An index of -1 appends. Points after the inserted one are renumbered. Example: with 3
    /// outputs, inserting at 1 shifts the old ids 1 and 2 to 2 and 3.
    /// </summary>
    public TrackConnectionPoint AddConnectionPoint(TrackConnectionDirection direction, int index = -1)
    {
        List<TrackConnectionPoint> conns = GetConnections(direction);
        TrackConnectionPoint conn = new GameObject().AddComponent<TrackConnectionPoint>();
        
        if (index == -1)
        {
            index = conns.Count;
        }
        
        conn.Setup(this, direction, index);
        conn.transform.parent = connectionsGroup;
        
        conns.Insert(index, conn);
        UpdateConnectionPointIndexes(direction, index);
        return conn;
    }

    /// <summary>
    /// An index of -1 means the last point; on an empty list that stays -1 and the method returns.
    /// The point is disconnected first, so its partner is released before the GameObject is
    /// destroyed.
    /// </summary>
    public void RemoveConnectionPoint(TrackConnectionDirection dir, int index = -1)
    {
        List<TrackConnectionPoint> conns = GetConnections(dir);
        if (index == -1)
        {
            index = conns.Count-1;
        }
        if (index == -1)
            return;

        Disconnect(dir, index);

        GameObject.DestroyImmediate(conns[index].gameObject);
        conns.RemoveAt(index);
        UpdateConnectionPointIndexes(dir, index);
    }

    /// <summary>
    /// Only ids from startingIndex onward change, because earlier positions are not affected by an
    /// insert or removal at that index.
    /// </summary>
    void UpdateConnectionPointIndexes(TrackConnectionDirection dir, int startingIndex = 0)
    {
        List<TrackConnectionPoint> conns = GetConnections(dir);
        for (int i = startingIndex; i < conns.Count; ++i)
        {
            conns[i].SetConnectionId(i);
        }
    }

    /// <summary>
    /// Counts only points that currently have a partner. A null list counts as 0.
    /// </summary>
    public int GetNumActiveConnections(TrackConnectionDirection dir)
    {
        List<TrackConnectionPoint> conns = GetConnections(dir);
        int count = 0;
        if (conns != null)
        {
            for (int i = 0; i < conns.Count; ++i)
            {
                if (conns[i].HasConnection())
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Input links are cut through the upstream track, so each link is released by that track's
    /// DisconnectOutput.
    /// </summary>
    public void DisconnectAll()
    {
        if (inputConnections != null)
        {
            for (int i = 0; i < inputConnections.Count; ++i)
            {
                if (inputConnections[i].HasConnection())
                {
                    DisconnectInput(i);
                }
            }
        }
        if (outputConnections != null)
        {
            for (int i = 0; i < outputConnections.Count; ++i)
            {
                if (outputConnections[i].HasConnection())
                {
                    DisconnectOutput(i);
                }
            }
        }
    }

    /// <summary>
    /// Every disconnection ends up here, whether it started on the output side or came through
    /// DisconnectInput. The instance link is cut along with the connection point.
    /// </summary>
    public virtual void DisconnectOutput(int outputId)
    {
        if (HasInstance())
        {
            instance.DisconnectOutput(outputId);
        }
        outputConnections[outputId].Disconnect();
    }

    public void DisconnectInput(int inputId)
    {
        var conn = inputConnections[inputId];
        if (!conn.HasConnection())
            return;

        // Redirects to the upstream track so that track's DisconnectOutput, which may be
        // overridden, handles the link.
        conn.other.parentTrack.DisconnectOutput(conn.other.connectionId);
    }

    public void Disconnect(TrackConnectionDirection dir, int index)
    {
        if (dir == TrackConnectionDirection.Input)
        {
            DisconnectInput(index);
        }
        else
        {
            DisconnectOutput(index);
        }
    }

    /// <summary>
    /// Input connections are made from the output side, the same way as disconnections.
    /// </summary>
    public virtual void ConnectInput(int inputId, TrackBase target, int targetOutputId)
    {
        target.ConnectOutput(targetOutputId, this, inputId);
    }

    /// <summary>
    /// Any existing partner of either endpoint is released first, so each point keeps at most one
    /// partner. Example: if input 0 of the target was fed by another track, that link is cut before
    /// this output takes it. Instances are linked only when both sides have been built.
    /// </summary>
    public virtual void ConnectOutput(int outputId, TrackBase target, int targetInputId)
    {
        TrackConnectionPoint outConn = this.outputConnections[outputId];
        TrackConnectionPoint inConn = target.inputConnections[targetInputId];
        
        if (outConn.HasConnection())
        {
            DisconnectOutput(outputId);
        }
        if (inConn.HasConnection())
        {
            inConn.parentTrack.DisconnectInput(inConn.connectionId);
        }

        outConn.ConnectTo(inConn);

        if (target.HasInstance() && HasInstance())
        {
            instance.ConnectOutputTo(outputId, target.instance, targetInputId);
        }
    }

    /// <summary>
    /// Needs a built instance. With no track array, it searches every active TrackBase in the
    /// loaded scenes. Pairs are used in the order they were found, not sorted by distance, and each
    /// pair is checked again because an earlier connection in this loop may already hold one of its
    /// endpoints.
    /// </summary>
    public void AutoConnectOutputs(float maxDistance, TrackBase[] tracks = null)
    {
        if (!HasInstance())
        {
            Debug.LogWarning("[TrackBuilder] Instance needs building to auto connect", gameObject);
            return;
        }

        if (tracks == null)
        {
            tracks = FindObjectsOfType<TrackBase>();
        }

        List<ConnectionDistancePair> connPairs = FindAllConnectionsWithinRange(tracks, maxDistance, true);

        foreach (ConnectionDistancePair pair in connPairs)
        {
            if (!pair.output.outputConnections[pair.outputId].HasConnection() &&
                !pair.input.inputConnections[pair.inputId].HasConnection())
            {
                pair.output.ConnectOutput(pair.outputId, pair.input, pair.inputId);
            }
        }
    }

    /// <summary>
    /// Both sides need a reference and an instance; the decision itself is left to the references.
    /// </summary>
    public bool CanConnectOutputTo(int outputId, TrackBase target, int targetInputId)
    {
        if (!HasReference() || !HasInstance())
            return false;

        if (!target.HasReference() || !target.HasInstance())
            return false;


        return reference.CanConnectOutputTo(outputId, target.reference, targetInputId);
    }

    public bool CanConnectInputTo(int inputId, TrackBase target, int targetOutputId)
    {
        return target.CanConnectOutputTo(targetOutputId, this, inputId);
    }

    /// <summary>
    /// One candidate link from an output of one track to an input of another, with the distance
    /// between their alignment control points.
    /// </summary>
    public struct ConnectionDistancePair
    {
        public TrackBase output;
        public TrackBase input;
        public int outputId;
        public int inputId;
        public float distance;
    }
    /// <summary>
    /// Instance output index outIdx is also used to index outputConnections, and likewise for
    /// inputs, so the instance's points must line up with this track's connection points, as
    /// SetReference keeps them matched to the reference. The distance must be strictly less than
    /// the limit. Example: with maxDistance 5, a gap of exactly 5 is rejected.
    /// </summary>
    public List<ConnectionDistancePair> FindAllConnectionsWithinRange(TrackBase[] tracks, float maxDistance, bool skipConnected)
    {
        List<ConnectionDistancePair> validConns = new List<ConnectionDistancePair>();

        if (!HasReference() || !HasInstance())
            return validConns;

        foreach (TrackBase parentTrack in tracks)
        {
            if (parentTrack == this)
                continue;

            if (!parentTrack.HasReference() || !parentTrack.HasInstance())
                continue;

            if (!reference.CanConnectToType(parentTrack.reference))
                continue;

            List<TrackRefConnectionPoint> inpoints = parentTrack.instance.inputs;
            List<TrackRefConnectionPoint> outpoints = instance.outputs;

            for (int outIdx = 0; outIdx < outpoints.Count; ++outIdx)
            {
                if (skipConnected && outputConnections[outIdx].HasConnection())
                    continue;

                for (int inIdx = 0; inIdx < inpoints.Count; ++inIdx)
                {
                    if (skipConnected && parentTrack.inputConnections[inIdx].HasConnection())
                        continue;

                    if (!CanConnectOutputTo(outIdx, parentTrack, inIdx))
                        continue;

                    float dist = Vector3.Distance(outpoints[outIdx].alignmentSplineCP.transform.position, inpoints[inIdx].alignmentSplineCP.transform.position);
                    if (dist >= maxDistance)
                        continue;

                    ConnectionDistancePair connPair = new ConnectionDistancePair
                    {
                        output = this,
                        input = parentTrack,
                        outputId = outIdx,
                        inputId = inIdx,
                        distance = dist
                    };

                    validConns.Add(connPair);
                }
            }


        }

        return validConns;
    }
    
    /// <summary>
    /// Each lane spline's nearest tf comes from its cached bake. The distance is then measured at
    /// that tf through the spline's own interpolation. The smallest squared distance wins, and a
    /// tie keeps the earlier spline. With no lane splines, the result has a null spline and
    /// HasResult is false.
    /// </summary>
    public ClosestSplineResult FindClosestPointOnLanes(Vector3 p)
    {
        ClosestSplineResult result = new ClosestSplineResult();

        for (int i = 0; i < laneSplines.Count; ++i)
        {
            TrackRefSpline spl = laneSplines[i];

            float tf = GetCachedSpline(spl).GetNearestPointTFCatmulRom(p);
            float distSq = (p - spl.InterpolateFast(tf)).SqrMagnitude(); // Bezier tf is different from catmull rom!

            if (!result.HasResult() || distSq < result.distanceSqToSpline)
            {
                result.spline = spl;
                result.distanceSqToSpline = distSq;
                result.tf = tf;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Same search as FindClosestPointOnLanes, over the alignment splines.
    /// </summary>
    public ClosestSplineResult FindClosestPointOnAlignment(Vector3 p)
    {
        ClosestSplineResult result = new ClosestSplineResult();

        for (int i = 0; i < alignmentSplines.Count; ++i)
        {
            TrackRefSpline spl = alignmentSplines[i];

            float tf = GetCachedSpline(spl).GetNearestPointTFCatmulRom(p);
            float distSq = (p - spl.InterpolateFast(tf)).SqrMagnitude(); // Bezier tf is different from catmull rom!

            if (!result.HasResult() || distSq < result.distanceSqToSpline)
            {
                result.spline = spl;
                result.distanceSqToSpline = distSq;
                result.tf = tf;
            }
        }

        return result;
    }
    
    /// <summary>
    /// The matrix takes a point from world space into this input's local frame, then out through
    /// the connected point's frame. Applying it to the track's own position and rotation moves the
    /// whole track so its input lands on the connected point. Nothing moves if the input has no
    /// partner.
    /// </summary>
    public virtual void AlignToInput(int inputId)
    {
        List<TrackConnectionPoint> myIns = GetConnections(TrackConnectionDirection.Input);
        TrackConnectionPoint thisIn = myIns[inputId];

        var inputCP = thisIn.other;
        if (inputCP != null)
        {
            Matrix4x4 matrix = inputCP.transform.localToWorldMatrix * thisIn.transform.worldToLocalMatrix;
            Transform cachedTf = transform;
            cachedTf.position = matrix.MultiplyPoint(cachedTf.position);
            cachedTf.rotation = matrix.GetRotation() * cachedTf.rotation;
        }
    }

    /// <summary>
    /// Maps a world point on the reference into the same local spot relative to this track, going
    /// through the reference's local space. A reference must be set.
    /// </summary>
    public Matrix4x4 GetReferenceToInstanceMatrix()
    {
        return this.transform.localToWorldMatrix * (this.reference.transform.worldToLocalMatrix);
    }

    public virtual void SetSplineAutoRefresh(bool autoRefresh)
    {
        for (int i = 0; i < alignmentSplines.Count; ++i)
        {
            alignmentSplines[i].AutoRefresh = autoRefresh;
        }
        for (int i = 0; i < laneSplines.Count; ++i)
        {
            laneSplines[i].AutoRefresh = autoRefresh;
        }
    }

    public void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    public void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    /// <summary>
    /// The base class only honours the global hide switch; overrides draw the actual gizmos.
    /// </summary>
    protected virtual void DrawGizmos(bool selected)
    {
        if (TrackSystemHelper.hideTrackGizmos)
        {
            return;
        }
    }
    
    public Bounds localBounds
    {
        get
        {
            return _localBounds;
        }
    }
    
    public Bounds worldBounds
    {
        get
        {
            // Local bounds carried into world space with this track's current matrix, so they
            // follow moves without being recomputed.
            return _localBounds.Tranform(this.transform.localToWorldMatrix);
        }
    }

    /// <summary>
    /// The first spline's bounds are copied rather than encapsulated, because a default Bounds sits
    /// at the origin and would stretch the result to include it. With no lane splines the result is
    /// the empty bounds at the origin.
    /// </summary>
    private Bounds CaclulateLocalBounds()
    {
        Bounds bounds = new Bounds();
        if (laneSplines.Count > 0)
        {
            for (int i = 0; i < laneSplines.Count; ++i)
            {
                Bounds splBounds = GetCachedSpline(laneSplines[i]).GetBounds(this.transform.worldToLocalMatrix);
                if (i == 0)
                {
                    bounds = splBounds;
                }
                else
                {
                    bounds.Encapsulate(splBounds);
                }
            }
        }
        return bounds;
    }

    /// <summary>
    /// Per-layer settings: the start and end tf are limited to 0–1 in the inspector, with start
    /// defaulting to 0 and end to 1.
    /// </summary>
    [Serializable]
    public class LayerDesc
    {
        public TrackLayer layer;
        public int seed;
        [Range(0f, 1f)]
        public float dynamicStartTf;
        [Range(0f, 1f)]
        public float dynamicEndTf = 1f;
    }

    /// <summary>
    /// Loads assets through ResMan within one theme context and makes a new token for each request.
    /// Return destroys the token instead of pooling it.
    /// </summary>
    public class ThemedAssetFactory : IThemedAssetPool, IAssetPool
    {
        public ResourceMan.Context themeContext;

        public ThemedAssetFactory(Context pThemeContext)
        {
            themeContext = pThemeContext;
        }

        public bool TryTake(string pAssetPath, out AssetToken pAssetToken)
        {
            UnityEngine.Object obj;
            if (!ResourceMan.ResMan.Instance.TryLoadObjectWithContext(themeContext, pAssetPath, out obj))
            {
                pAssetToken = null;
                return false;
            }

            pAssetToken = AssetToken.InstantiateFromReference(this, obj);
            return true;
        }

        public void Take(string pAssetPath, out AssetToken pAssetToken)
        {
            // Failures are logged rather than thrown, and the out token is left null, so callers
            // must check it.
            if (string.IsNullOrEmpty(pAssetPath))
            {
                Debug.LogError("[TrackBuilder] ThemedAssetFactory.Take: Expected non-null AssetPath to Take");
                pAssetToken = null;
                return;
            }
            
            if (!TryTake(pAssetPath, out pAssetToken))
            {
                Debug.LogError("[TrackBuilder] ThemedAssetFactory: Expected: " + pAssetPath + " to be exist. Current context:" + currentContext);
                return;
            }
        }

        public Context currentContext
        {
            get
            {
                return themeContext;
            }
        }

        public void Return(AssetToken pToken)
        {
            pToken.Destroy();
        }
    }
}

/// <summary>
/// The default value has a null spline, so HasResult is false until a search stores a match. The
/// distance is squared, so compare it against squared limits.
/// </summary>
public struct ClosestSplineResult
{
    public TrackRefSpline spline;
    public float tf;
    public float distanceSqToSpline;

    public bool HasResult()
    {
        return spline != null;
    }
}
