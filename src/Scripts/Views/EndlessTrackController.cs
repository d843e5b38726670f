/*
 * Keeps an endless track running ahead of the player object held by the MiderelController
 * singleton. It fills a queue of track items zone by zone, splices theme transitions in at set
 * distances and feeds the queue front to a TrackBuilder whenever too few nodes lie ahead. Build
 * must run first, since it creates the builder, the speed curve and the theme data that the other
 * methods read. Reset then rewinds the zone and transition indices, and EnqueueStartTrack sets the
 * first transition distance. After that, Update tracks the player's node each frame, sets the
 * player's speed from the curve and tops up the track ahead. The queue, the zone and transition
 * indices and the current queue theme are shared state; every enqueue path reads or changes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public class EndlessTrackController : MonoBehaviour, ITrackController
{
    /// <summary>
    /// Scratch size handed to the QueueConstructor when it is created, below.
    /// </summary>
    private const int kMaxScratchSize = 512;
    /// <summary>
    /// Capacity of every TrackQueue this class creates; EnqueueTestTracks stops adding once the
    /// queue count reaches it.
    /// </summary>
    private const int kMaxQueueSize = 128;
    [Header("~~ Setup ~~")]
    public SpeedTimeCurve                       timeSpeedCurve;
    public TrackBuilderData                     builderData;
    public List<ZoneDimensions>                 zoneDimensions;
    public float                                transitionMinDistance = 0f;
    public TransitionDimensions[]               transitionDimensions;
    public EndlessTransitionCriteria[]          transitionOrder;    
    public float                                intialTransitionDistance = 2000f;
    public bool                                 disableZoneTransitions = true;
    /// <summary>
    /// The object ranges go to the builder in Build and also to UpdateNodeTree every frame in
    /// Update; the asset ranges go to both as well, and assetRangeBehind also sets how far back the
    /// gizmo box is drawn.
    /// </summary>
    public float                                objectRangeAhead     = 180f;
    public float                                objectRangeBehind    =  30f;
    public float                                assetRangeAhead      = 150f;
    public float                                assetRangeBehind     =  20f;
    public bool                                 disableSpacers; 

    [Header("~~ Debug Internal ~~")]
    [SerializeField]
    private float                               nextThemeTransitionDistance;
    [SerializeField]
    private AnimationCurve                      distanceSpeedCurve;
    [SerializeField]
    private ResourceMan.Context                 _queueThemeContext;
    [SerializeField]
    private ThemeData                           themeData;
    [SerializeField]
    public float                                altThemeDistanceLast = 0.0f;
    [SerializeField] 
    private int                                 zoneDimIdx = -1;
    [SerializeField]
    private int                                 zoneDimIdxPrev = -1;
    [SerializeField]
    private int                                 _transitionDimIdx = -1;
    [SerializeField]
    private int                                 _transitionCriteriaIdx = -1;
    [SerializeField]
    private int                                 _transitionCount = -1;
    public int                                  transitionCount { get { return _transitionCount; } private set { _transitionCount = value; }}
    [SerializeField]
    private TrackQueue                          trackQueue;
    /// <summary>
    /// Selects tracks that match the category filters and appends them to trackQueue, which is
    /// passed by ref on every call.
    /// </summary>
    private QueueConstructor                    queueConstructor = new QueueConstructor(kMaxScratchSize);
    public int                                  trackQueueCount { get { return trackQueue.count; }}
    public TrackQueueItem                       GetTrackQueueItem( int pIndex) { return trackQueue[ pIndex]; }
    public TrackNode                            currentNode { get { return builder.current; } }
    [SerializeField]
    public TrackBuilder                         builder;  
    /// <summary>
    /// Awake sets this with a seed; the rand property below creates an unseeded generator instead
    /// if it is read while this is still null.
    /// </summary>
    private System.Random                       _rand;

    [SerializeField]
    [EnumFlags(typeof(TrackNode.LayerMgrFlags))]
    private TrackNode.LayerMgrFlags             layersEnabled = TrackNode.LayerMgrFlags.All;
    
    private System.Random                       rand { get { return _rand != null ? _rand : _rand = new System.Random();} }
    [SerializeField]
    private TrackQueueState                     trackQueueState = TrackQueueState.AddAutomatically;

    /// <summary>
    /// One builder serves every CreateTrackDataJSON call; each call clears it before writing.
    /// </summary>
    private        JSONBuilder                  jsonBuilder = new JSONBuilder(8196);
    /// <summary>
    /// Static, so the debug window's position and toggles are shared by every instance of this
    /// controller.
    /// </summary>
    private static DebugWin                     debugProps = new DebugWin();

    private class DebugWin
    {
        public Rect window;
        public bool expanded;
        public bool showQueue;
        public bool show;
    }

    /// <summary>
    /// Reads the curve that Build creates, so it needs Build to have run.
    /// </summary>
    public float EvaluateSpeedAtDistance( float pDistance )
    {
        return distanceSpeedCurve.Evaluate( pDistance );
    }

    public LayerCategory GetDefaultLaneItemsRequire()
    {
        return LayerCategory.None;
    }

    public LayerCategory GetDefaultLaneItemsExclude()
    {
        // These flags are ORed into every lane-item exclude mask in EnqueueZoneTracks, so zone
        // filling never picks manually added or tutorial lane items.
        return LayerCategory.ManuallyAdded | LayerCategory.Tutorial;
    }
    
    public TrackCategory GetEndlessTrackCatsExclude()
    {
        // Excluded from the lane and spacer enqueues in EnqueueZoneTracks; the set-piece enqueue
        // passes TrackCategory.None as its exclude instead.
        return TrackCategory.ManuallyAdded;
    }

    [Serializable]
    public class TestLaneItem
    {
        [ResourceMan.ResManAsset( "Prefabs/Track Layers/LaneItems/")]
        public string   laneItem;
    }

    /// <summary>
    /// Needs themeData, which Build assigns.
    /// </summary>
    public ResourceMan.Context              GetThemeByEnum( ThemeEnum pEnum ) { return themeData.GetThemeContext( pEnum ); }

    /// <summary>
    /// A pre-transition stretch shorter than this fraction of the zone is dropped: for a 1000-long
    /// zone, anything under 100 becomes 0. The gizmo box also uses this value as its depth.
    /// </summary>
    public const float kZoneMinimumPercent = 0.1f;
#region Editor
    public bool                                             ignoreRepeatingZoneLayers;
    private void    Awake()
    {
        // Seeds the generator from the current second, 0 to 59, then creates the queue so enqueue
        // calls made before Build have a queue to fill.
        _rand = new System.Random( DateTime.Now.Second );

        InitialiseQueue();
    }

    private void OnEnable()
    {
    }

    private void  OnDisable()
    {
    }

    private void ToggleDebugWindow()
    {
        debugProps.show = !debugProps.show;
    }
    
    /// <summary>
    /// Window callback for the debug overlay. It shows player distances and speeds, the transition
    /// state, and the current node with up to two ancestors, plus an optional list of what lies
    /// ahead. Setting window.height to 1 after a toggle lets the GUILayout window shrink to fit its
    /// new content.
    /// </summary>
    private void  DrawWindow( int pWindowId )
    {
        GUILayout.Label("Zone: "+zoneDimIdx);
        GUILayout.Label("Distance: "+SingletonMonoBehaviour<MiderelController>.Instance.Distance.ToString("f1"));
        GUILayout.Label("DistanceUnscaled: " + SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled.ToString("f1"));
        GUILayout.Label("Base Speed: "+SingletonMonoBehaviour<MiderelController>.Instance.CurrentVelocity.ToString("f1"));
        GUILayout.Label("Modified Speed: "+SingletonMonoBehaviour<MiderelController>.Instance.DrivingVelocity.ToString("f1"));
        if ( currentNode != null )
        {
            // Difference between the speed stored on the node and the player's base speed, shown
            // as the error.
            var speedDif = currentNode.speed - SingletonMonoBehaviour<MiderelController>.Instance.CurrentVelocity;
            GUILayout.Label($"Current Node Speed: {currentNode.speed .ToString("f1")} Error:{speedDif.ToString("f1")}");
        }
        GUILayout.Space( 5 );

        GUILayout.BeginVertical( "Box");
        {
            GUILayout.Label("DistanceInVegasDay: " + SingletonMonoBehaviour<GameController>.Instance.stats.vegasDayDistance.ToString("f1"));
            GUILayout.Label("NextTransition:" + PeekTransitionCriteria().name + " Distance:" + nextThemeTransitionDistance.ToString("f1"));
            if ( GUILayout.Button( "Reset Distance to VegasNight" ) )
            {
                // Writes intialTransitionDistance into the game's day-distance stat.
                SingletonMonoBehaviour<GameController>.Instance.stats.vegasDayDistance = intialTransitionDistance;
            }
        }
        GUILayout.EndVertical();
        // Filled while drawing each box by following parentNode, so the boxes show the current
        // node, its parent and its grandparent, or "None" when the chain ends.
        TrackNode lastNode     = null;
        TrackNode lastLastNode = null;
        
        GUILayout.BeginVertical("Box");
        {
            if (currentNode)
            {
                GUILayout.Label("Current Node:");
                GUILayout.Label("Theme: " + currentNode.themeContext?.ToString());
                GUILayoutDrawNodeDifficultyInfo(currentNode, debugProps.expanded);
                lastNode = currentNode.parentNode;
            }
            else
            {
                GUILayout.Label("(None)");
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical("Box");
        {
            if (lastNode)
            {
                GUILayout.Label("Previous Node:");
                GUILayoutDrawNodeDifficultyInfo(lastNode, debugProps.expanded);
                lastLastNode = lastNode.parentNode;
            }
            else
            {
                GUILayout.Label("None");
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginVertical("Box");
        {
            if (lastLastNode)
            {
                GUILayout.Label("PrevPrev Node:");
                GUILayoutDrawNodeDifficultyInfo(lastLastNode, debugProps.expanded);
            }
            else
            {
                GUILayout.Label("None");
            }
        }
        GUILayout.EndVertical();

        // Built nodes are listed first by following childNodes[0] until it is null, with no cap.
        // Queue entries continue the same numbering and stop once lcount passes 5. With 3 nodes
        // ahead, queue entries numbered 3, 4 and 5 are shown.
        if (debugProps.showQueue)
        {
            GUILayout.Label("Ahead:");
            int lcount = 0;
            var node = currentNode.childNodes[0];
            while (node != null)
            {
                var lMgr = node.GetLayerMgr( TrackNode.LayerMgrId.LaneItem);
                string name = "";
                if (lMgr.layerMeta != null)
                {
                    name = ResourceMan.ResMan.PrettyAssetName( lMgr.layerMeta.layerPath);
                }
                GUILayout.Label($"{lcount++} {name}");
                node = node.childNodes[0];
            }

            for (int i = 0; i < trackQueue.count; ++i)
            {
                if (lcount > 5) break;
                GUILayout.Label($"{lcount++} {ResourceMan.ResMan.PrettyAssetName( trackQueue[i].laneitem)}");
            }
        }

        if (GUILayout.Button("Toggle Queue"))
        {
            debugProps.showQueue = !debugProps.showQueue;
            debugProps.window.height = 1;
        }

        if (GUILayout.Button("Toggle Expanded"))
        {
            debugProps.expanded = !debugProps.expanded;
            debugProps.window.height = 1;
        }

        GUILayout.Space(4);

        if (GUILayout.Button("Close"))
        {
            debugProps.show = false;
        }

        GUI.DragWindow();
    }

    /// <summary>
    /// Collapsed, this shows only the lane-item layer. Expanded, it adds the track prefab and
    /// theme, and then one line for each layer manager.
    /// </summary>
    private void GUILayoutDrawNodeDifficultyInfo(TrackNode node, bool expanded)
    {
        GUILayout.Label($"Track Speed: {node.speed.ToString("f1")} ");
        var laneMgr = node.GetLayerMgr( TrackNode.LayerMgrId.LaneItem);
        if (laneMgr.layerTrackCache != null)
        {
            GUILayout.Label("Categories: " + laneMgr.layerTrackCache.sourceLayer.categoryFlags);
        }
        if( expanded )
        {
            GUILayout.Label("Track:      " + ResourceMan.ResMan.PrettyAssetName(node.parentPool.trackPrefabInfo.trackPrefabPath));
            GUILayout.Label("Theme:      " + node.themeContext?.ToString());
        }

        if (expanded)
        {
            // Runs i = 2, 1, 0, so the managers are listed from id 2 down to id 0.
            for (int i = 3; --i >= 0;)
            {
                var lMgr = node.GetLayerMgr( (TrackNode.LayerMgrId)i);

                if (lMgr.layerTrackCache != null)
                {
                    GUILayout.Label( PrettyLayerAndConfig( lMgr));
                }
                else
                {
                    GUILayout.Label("None");
                }
            }
        }
        else
        {
            if (laneMgr.layerTrackCache != null)
            {
                GUILayout.Label(PrettyLayerAndConfig(laneMgr));
            }
            else
            {
                GUILayout.Label("None");
            }
        }
    }

    /// <summary>
    /// Expects layerMeta to be set and layerConfigIdx to be a valid configuration index for its
    /// prefab.
    /// </summary>
    private string PrettyLayerAndConfig(TrackNodeLayerMgr pLayerMgr )
    {
        return $"{ ResourceMan.ResMan.PrettyAssetName( pLayerMgr.layerTrackCache.sourceLayerPath)} Config:{pLayerMgr.layerMeta.layerPrefab.GetConfiguration( pLayerMgr.layerConfigIdx).name}";
    }

#endregion

#region Pooling
    /// <summary>
    /// Called from Awake, DestroyQueue and Reset; each call discards any queued items.
    /// </summary>
    private void InitialiseQueue()
    {
        trackQueue = new TrackQueue(kMaxQueueSize);
    }

    /// <summary>
    /// Coroutine that stores the theme data, builds the distance-to-speed curve and creates the
    /// builder as a child at the local origin. It copies the ranges and builder data onto the
    /// builder, then runs BuildAll from the Day theme. Every value BuildAll yields is passed
    /// through, and the timer is told after each resume.
    /// </summary>
    public IEnumerator  Build( ThemeData pThemeData, DecorationLevel pDecorationLevel, YieldTimer pTimer, System.Action<float> pOnProgress = null)
    {
        themeData = pThemeData;
        distanceSpeedCurve = timeSpeedCurve.CreateSpeedDistanceCurve();
        builder = new GameObject(name + " Builder").AddComponent<TrackBuilder>();
        builder.transform.parent        = transform;
        builder.transform.localPosition = Vector3.zero;
        builder.transform.localRotation = Quaternion.identity;
        builder.assetRangeAhead         = assetRangeAhead;
        builder.assetRangeBehind        = assetRangeBehind;
        builder.objectRangeAhead        = objectRangeAhead;
        builder.objectRangeBehind       = objectRangeBehind;
        builder.data                    = builderData;

        //Build with all contexts, that's why we're grabbing them this way
        var themeContexts = themeData.GetUniqueContexts().ToArray();
        var e = builder.BuildAll( themeData.GetThemeContext(ThemeEnum.Day), themeContexts, themeContexts, pDecorationLevel, pTimer, pOnProgress );
        while (e.MoveNext()) { yield return e.Current; pTimer.ResumedFromYield();
        }
    }

    /// <summary>
    /// Unlike Build, this yields only when the timer reports that the frame budget is spent, so
    /// several pool steps can run per frame. A full garbage collection follows once all pools are
    /// updated.
    /// </summary>
    public IEnumerator CreatePools( YieldTimer pTimer, System.Action<float> pOnProgress = null)
    {
        var themeContexts = themeData.GetUniqueContexts();
        var e = builder.UpdatePoolsForThemes(themeContexts.ToArray(), pTimer, pOnProgress);
        while (e.MoveNext())
        {
            if( pTimer.ShouldYield() ) { yield return null; pTimer.ResumedFromYield(); }
        }
        GC.Collect();
    }

    public void CullAllActiveTracks()
    {
        builder.CullActiveTracks();
    }

    public void DestroyAll()
    {
        // The builder's GameObject is destroyed immediately and the field set to null, so Update
        // returns early until Build runs again.
        if ( builder ) { builder.DestroyAll(); DestroyImmediate(builder.gameObject); builder = null; }
        DestroyQueue();
    }

    public void DestroyQueue()
    {
        InitialiseQueue();
    }

    /// <summary>
    /// Returns the controller to the start of a run: active tracks culled, queue emptied, first
    /// zone, no previous zone, first transition entries and a count of 0. The next transition
    /// distance is left to EnqueueStartTrack.
    /// </summary>
    public void Reset()
    {
        MoonBug.Log("[Endless] Reset");
        trackQueueState = TrackQueueState.AddAutomatically;

        CullAllActiveTracks();

        InitialiseQueue();

        zoneDimIdx = 0;
        zoneDimIdxPrev = - 1;
        _transitionCriteriaIdx = 0;
        _transitionDimIdx = 0;
        transitionCount = 0;
    }

    /// <summary>
    /// Sum of the approximate lengths of all queued items; 0 when the queue is empty.
    /// </summary>
    public float FindLengthInQueue()
    {
        float endlessLength = 0;
        for (int i = 0; i < trackQueue.count; ++i)
        {
            endlessLength += trackQueue[i].approxLength;
        }

        return endlessLength;
    }

    public float FindLengthInActiveTracks()
    {
        float endlessLength = 0;
        for (int i = 0; i < builder.activeTracks.Count; ++i)
        {
            endlessLength += builder.activeTracks[i].GetApproxLength();
        }

        return endlessLength;
    }

    /// <summary>
    /// Fraction travelled in the current node times its length, plus the full length of every
    /// ancestor. For example, travel 0.25 in a 40-long node gives 10, and parents of 50 and 30
    /// bring the total to 90.
    /// </summary>
    public float FindLengthFromMiderelToStartOfActiveTracks()
    {
        float endlessLength = 0;
        float travelInCurrent = builder.current.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront() );
        endlessLength += builder.current.GetApproxLength() * travelInCurrent;
        for (var node = builder.current.parentNode; node != null; node = node.parentNode)
        {
            endlessLength += node.GetApproxLength();
        }

        return endlessLength;
    }

    /// <summary>
    /// Untravelled fraction of the current node plus every descendant, following GetAnyChildNode
    /// until null. For example, travel 0.25 in a 40-long node leaves 30, and one 50-long child
    /// brings the total to 80.
    /// </summary>
    public float FindLengthFromMiderelToEndOfActiveTracks()
    {
        float endlessLength = 0;
        float travelInCurrent = builder.current.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront() );
        endlessLength += builder.current.GetApproxLength() * (1.0f - travelInCurrent);
        for (var node = builder.current.GetAnyChildNode(); node != null; node = node.GetAnyChildNode())
        {
            endlessLength += node.GetApproxLength();
        }
        return endlessLength;
    }

    /// <param name="pTrackNode">The TrackNode containing the distance</param>
    /// <param name="pTravelInTrack">A 0 - 1 value of the distance along the track</param>
    /// <returns>False if it is outside of the currently loaded track area</returns>
    public bool FindDistanceInTrack( float pDistanceUnscaled, out TrackNode pTrackNode, out float pTravelInTrack )
    {
        // Offset from the player is the target minus the player's unscaled distance. Positive
        // offsets walk forward through children and zero or negative offsets walk back through
        // parents, subtracting whole node lengths until the remainder fits. When the chain runs
        // out, both outputs are cleared and false is returned.
        float travelInCurrent = builder.current.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront() );
        float distance = pDistanceUnscaled - SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled;
        if (distance > 0)
        {
            var node = builder.current;
            float distanceRemaining = (1.0f - travelInCurrent) * node.GetApproxLength();

            // For example: the current node is 40 long with travel 0.5, so 20 remains, and the
            // target is 35 ahead. Since 35 > 20, 15 is left for the 30-long child, which returns
            // that child with travel 0.5.
            while (distance > distanceRemaining)
            {
                distance -= distanceRemaining;
                node = node.GetAnyChildNode();

                if( node == null ) { break; }

                distanceRemaining = node.GetApproxLength();    
            }

            if( node != null ) 
            {
                pTrackNode = node;
                pTravelInTrack = distance / node.GetApproxLength();
                return true;
            }
        }
        else
        {
            var node = builder.current;
            float distanceTraversed = travelInCurrent * node.GetApproxLength();

            // For example: the current node is 40 long with travel 0.5, so 20 has been traversed,
            // and the target is 25 behind. The walk moves to a 30-long parent with -5 left, giving
            // (30 - 5) / 30 ≈ 0.83. A target 5 behind stays in the current node at (20 - 5) / 40 =
            // 0.375.
            while (-distance > distanceTraversed)
            {

                distance += distanceTraversed;
                node = node.parentNode;

                if( node == null ) { break; }

                distanceTraversed = node.GetApproxLength();
            }

            if( node != null ) 
            {
                pTrackNode = node;
                pTravelInTrack = (distanceTraversed + distance) / node.GetApproxLength();
                return true;
            }
        }

        pTrackNode = null;
        pTravelInTrack = 0;

        return false;
    }
#endregion

#region Updating

    public void     DestroyLaneItems( float pRangeAhead, float pRangeBehind, float pOffsetFromMiderel, TrackNodeLayerMgr.DestroyType pDestroyType, TrackLayer.RangeType pRangeType)
    {
        // Turns the player's fraction of the current node into a distance along it, shifts that by
        // the offset, and passes it with the ranges to the current node for the lane-item layer
        // only.
        var travelInCurrent = builder.current.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront() );
        var desiredTravel   = builder.current.GetApproximateDistanceFromTravelInTrack( travelInCurrent) + pOffsetFromMiderel;
        builder.current.DestroyViewsInRangeFromTreeRoot( desiredTravel, pRangeAhead, pRangeBehind, pRangeType, TrackNode.LayerMgrFlags.LaneItem, pDestroyType);
    }

    public void SetQueueThemeContext(ResourceMan.Context pContext)
    {
        _queueThemeContext = pContext;
    }

    /// <summary>
    /// Useful for debugging. Either use a node as the debug basis for testing ahead or start at the beginning
    /// </summary>
    /// <param name="pNode"></param>
    public void SetCurrentNode(TrackNode pNode)
    {
        // Moves the builder's current node, keeping trackNodesBehind parents, then tops up
        // trackNodesAhead nodes; the count of queued tracks is discarded.
        builder.SetCurrentNode(pNode, builderData.trackNodesBehind);
        int forNoPurposeWhyIsThisHere = 0;
        UpdateLayersAhead(ref forNoPurposeWhyIsThisHere, builderData.trackNodesAhead);
    }

    public void ResetLaneItems()
    {
        for (int i = 0; i < builder.activeTracks.Count; ++i)
        {
            // Returns every view object of the lane-item layer on each active track.
            builder.activeTracks[i].GetLayerMgr( TrackNode.LayerMgrId.LaneItem).ReturnAllViewObjects();
        }
    }   

    public string CreateTrackDataJSON( Vector3 pWorldPos )
    {
        ClosestSplineResult result;
        // Finds the closest lane spline and its tf to the point, then delegates to the overload
        // below.
        builder.FindClosestNode(pWorldPos, out result);
        return CreateTrackDataJSON(pWorldPos, result.spline, result.tf);
    }

    /// <summary>
    /// Field names mirror the JSON keys; CreateTrackDataJSON calls the static writer directly, so
    /// no instance is needed.
    /// </summary>
    public class TrackPositionJSON
    {
        public string layer;
        public string config;
        public string track;
        public string lane;
        public float laneTf;
        public Vector3 laneOffset;

        public static void CreateJSON(JSONBuilder  pBuilder, string pLayer, string pConfig, string pTrack, string pLane, float pLaneTf, Vector3 pLaneOffset )
        {
            pBuilder.AppendValue("layer", pLayer);
            pBuilder.AppendValue("config", pConfig);
            pBuilder.AppendValue("track", pTrack);
            pBuilder.AppendValue("lane", pLane);
            pBuilder.AppendValue("laneTf", pLaneTf);
            pBuilder.AppendValue("laneOffset", pLaneOffset);
        }

        public void CreateJSON(JSONBuilder pBuilder)
        {
            CreateJSON(pBuilder, layer, config, track, lane, laneTf, laneOffset);
        }
    }

    /// <summary>
    /// Describes a world position relative to a lane of the track as JSON
    /// </summary>
    public string CreateTrackDataJSON( Vector3 pWorldPos, TrackRefSpline  pLane, float pLaneTf )
    {
        // Offset is expressed in the lane's local frame at pLaneTf. Rotating the world delta by
        // the inverse orientation makes the offset components relative to the lane's direction
        // there.
        TrackBase track = pLane.GetTrackInstance();
        TrackNode node = track.parentNode;
        var orientation = pLane.GetOrientationFast( pLaneTf);
        Vector3 lanePosition      = pLane.InterpolateFast(pLaneTf);
        Vector3 laneOffset  = Quaternion.Inverse(orientation) * (pWorldPos - lanePosition);
        /*
        { 
             "layer" : "", 
             "config" : "", 
             "track" : "Track_River_No_Wall_Left", 
             "lane" : "Lane3", 
             "laneTf" : 0.750, 
             "laneOffset" : [0.000, 0.000, 0.000] 
        }
        */
        string layerName= "None";
        // Stays "None" when the node has no lane-item layer, and configName also stays "None" when
        // the config index is -1.
        string configName = "None";
        TrackNodeLayerMgr laneItemMgr = node.GetLayerMgr( TrackNode.LayerMgrId.LaneItem);
        TrackLayerMeta    laneLayerMeta = laneItemMgr.layerMeta;
        if (laneLayerMeta != null)
        {
            if( laneItemMgr.layerConfigIdx != -1 )
            {
                configName = laneLayerMeta.layerPrefab.GetConfiguration(laneItemMgr.layerConfigIdx).name;
            }
            layerName = ResourceMan.ResMan.PrettyAssetName( laneLayerMeta.layerPath);
        }

        // Clears the shared builder and writes one object with the six TrackPositionJSON keys.
        jsonBuilder.Clear();
        jsonBuilder.BeginObject();
        TrackPositionJSON.CreateJSON(jsonBuilder, layerName, configName, track.name, pLane.name, pLaneTf, laneOffset);
        jsonBuilder.EndObject();

        return jsonBuilder.ToString();
    }

    public TrackNode GetNextTrackNode()
    {
        // First child of the current node, or null before any current node exists.
        if (currentNode) return currentNode.childNodes[0];
        return null;
    }

    private void ValidateAssetsExistInThemes()
    {
        // For every unique theme, validates the lane-item and boost matrices and runs validation
        // on the theme's own layer matrix from themedLayerMatrices.
        var uniqueThemes = themeData.GetUniqueContexts();
        for (int i = 0; i < uniqueThemes.Count; ++i)
        {
            builder.laneItemMatrix.ValidateForTheme(uniqueThemes[i]);
            builder.boostLayerMatrix.ValidateForTheme( uniqueThemes[i]);
            builder.themedLayerMatrices[uniqueThemes[i]].RunValidation();
        }
    }
#endregion
#region Zone Management  
    /// <summary>
    /// Adds tracks from the queue until enough are ahead, refilling the queue by zone when it runs empty
    /// </summary>
    public TrackNode UpdateLayersAhead([CanBeNull] ref int pTracksAddedToQueue, int pAhead = -1)
    {
        // Number of tracks to add is (pAhead + 1) minus the layers already ahead: with pAhead 5
        // and 3 ahead, up to 3 tracks are built. One queue item is built per pass; the queue is
        // refilled by a whole zone only when it is empty and the state is automatic.
        TrackNode latestNode = null;
        if( pAhead == -1 ) { pAhead = builderData.trackNodesAhead; }
        for(int i = (pAhead + 1) - builder.FindLayersAhead(); i  > 0; --i)
        {
            if( trackQueueState == TrackQueueState.AddAutomatically && trackQueue.count == 0 )
            {
                var dim = DequeueZoneDimension();
               
                // Absolute distance at the end of everything already built or queued: player
                // distance plus the rest of the active tracks plus the queue.
                var lengthInActiveTracks= FindLengthFromMiderelToEndOfActiveTracks();
                var endlessLength       = FindLengthInQueue();
                var lengthInQueue       = SingletonMonoBehaviour<MiderelController>.Instance.Distance + lengthInActiveTracks + endlessLength;
                // When the zone would cross the transition, it is split into a stretch before the
                // transition, the transition, and a tail. For example, a 1000-long zone with the
                // queue ending at 4700 and the transition at 5000 gives a 300-long first stretch.
                // The tail is the remaining 700 capped at exitZoneLength.
                if( lengthInQueue + dim.approxZoneLength > nextThemeTransitionDistance )
                {
                    var criteria = PeekTransitionCriteria();
                    var transitionDims = PeekTransitionDimensions();
                    var transitionBeginLength = nextThemeTransitionDistance - lengthInQueue;
                    // A negative begin length, when the queue already ends past the transition
                    // distance, also falls under this and becomes 0, so the transition starts
                    // right away.
                    if (transitionBeginLength < (dim.approxZoneLength * kZoneMinimumPercent))
                    {
                        transitionBeginLength = 0;
                    }                    
                    // Above 90% the whole zone is placed before the transition, so the tail below
                    // computes as 0 and is skipped.
                    if (transitionBeginLength > (dim.approxZoneLength * 0.9f))
                    {
                        transitionBeginLength = dim.approxZoneLength;
                    }
                    
                    float transitionEndLength =	(dim.approxZoneLength - transitionBeginLength);
                    transitionEndLength = Mathf.Min(transitionEndLength, transitionDims.exitZoneLength);

                    float lengthStart = 0.0f;
                    float lengthTransition = 0.0f;
                    float lengthEnd = 0.0f;
                    
                    if (transitionBeginLength > 0)
                    {
                        lengthStart = EnqueueZoneTracks(ref pTracksAddedToQueue, dim, null, transitionBeginLength);
                    }
                    
                    lengthTransition = EnqueueTransition(ref pTracksAddedToQueue, criteria, transitionDims.transitionLength);
                    // Next transition distance is placed past the transition plus the full
                    // exitZoneLength, measured from the queue end; it does not depend on the tail
                    // length actually queued.
                    var runningLength = lengthInQueue + lengthStart + lengthTransition + transitionDims.exitZoneLength;
                    if (transitionEndLength > 0)
                    {
                        lengthEnd = EnqueueZoneTracks(ref pTracksAddedToQueue, dim, null, transitionEndLength);
                    }

                    DequeueTransition(runningLength);
                }
                else
                {
                    EnqueueZoneTracks(ref pTracksAddedToQueue, dim);
                }
            }      

            // Queue can still be empty in Manual state or when no tracks matched, and then nothing
            // more can be built.
            if ( trackQueue.count == 0)
            {
                break;
            }
            float avail; float d;
            if( builder.current )
            { 
             var travelInCurrent  = builder.current.GetApproximateTravelInTrack( SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront() );
             avail = builder.current.GetApproximateDistanceFromTravelInTrack(travelInCurrent);
            }
            else  
            {
             avail = 0;
            }

             // Unscaled distance where the newest built node ends: the player's distance, minus
             // the distance already covered in the current node, plus the lengths of the current
             // node and its descendants. For example, 1000 - 15 + 40 + 50 = 1075. With no current
             // node this is just the player's distance. The dequeued item's speed is taken at this
             // distance.
             d = (SingletonMonoBehaviour<MiderelController>.Instance.DistanceUnscaled) - avail;
             for (var node = builder.current; node != null; node = node.GetAnyChildNode())
             {
                 d += node.GetApproxLength();
             }
             var track = DequeueTrackQueueItem(d);
             latestNode = builder.AddTrack(track);
        }

        return latestNode;
    }

    void Update()
    {
        // Nothing runs before Build has produced a builder with active tracks, or while no player
        // controller exists.
        if (builder == null || builder.activeTracks.Count == 0)
        {
            return;
        }
        if(SingletonMonoBehaviour<MiderelController>.Instance == null)
        {
            return;
        }

        // Player speed comes from the distance curve every frame, evaluated at the player's
        // Distance.
        SingletonMonoBehaviour<MiderelController>.Instance.CurrentVelocity = distanceSpeedCurve.Evaluate(SingletonMonoBehaviour<MiderelController>.Instance.Distance);

        TrackNode node;
        float travelInCurrentTts;
        // Closest node is found from the z coordinate of the player's collision front alone; only
        // a change of node moves the current node and tops up the track ahead.
        builder.FindClosestNodeFast(SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront().z, out node, out travelInCurrentTts);
        if (node != builder.current)
        {
            builder.SetCurrentNode(node, builderData.trackNodesBehind);
            int forNoPurposeWhyIsThisHere = 0;
            UpdateLayersAhead(ref forNoPurposeWhyIsThisHere, builderData.trackNodesAhead);
        }

        var currentDistance = builder.current.GetApproximateDistanceFromTravelInTrack(travelInCurrentTts);

        // Updates the node tree around the player's distance in the current node, with partial
        // range checks and the enabled layers.
        builder.current.UpdateNodeTree(currentDistance, objectRangeAhead, objectRangeBehind, assetRangeAhead, assetRangeBehind, TrackLayer.RangeType.Partial, layersEnabled);
    }
#endregion
#region Theme and Track Steering
    private ZoneDimensions DequeueZoneDimension()
    {
        // Returns the zone at the current index, then advances the index but clamps it at the last
        // entry, so the final zone repeats forever. With 3 zones the index goes 0→1, 1→2 and then
        // stays at 2.
        var currentIdx = zoneDimIdx;
        zoneDimIdxPrev = zoneDimIdx;
        zoneDimIdx = Mathf.Min( zoneDimIdx + 1, zoneDimensions.Count-1 );
        return currentIdx < zoneDimensions.Count ? zoneDimensions[ currentIdx] : null;
    }

    public ZoneDimensions PeekZoneDimension()
    {
        // Zone that the next DequeueZoneDimension will return, without advancing.
        return zoneDimensions[ zoneDimIdx];
    }

    public ZoneDimensions PeekPreviousZoneDimension()
    {
        return zoneDimIdxPrev == -1 ? null : zoneDimensions[ zoneDimIdxPrev];
    }

    private EndlessTransitionCriteria PeekTransitionCriteria()
    {
        return transitionOrder[ _transitionCriteriaIdx];
    }

    private TransitionDimensions PeekTransitionDimensions()
    {
        return transitionDimensions[ _transitionDimIdx];
    }

    private void DequeueTransition(float pNextThemeTransitionDistance)
    {
        // Stores the new transition distance and bumps the count. For example, with 3 criteria the
        // criteria index goes 2→0 and cycles, while the dimensions index sticks at its last entry.
        nextThemeTransitionDistance = pNextThemeTransitionDistance;
        _transitionCount += 1;
        _transitionCriteriaIdx += 1;
        if (_transitionCriteriaIdx >= transitionOrder.Length)
        {
            _transitionCriteriaIdx = 0;
        }

        _transitionDimIdx = Mathf.Min( _transitionDimIdx + 1, transitionDimensions.Length-1 );
    }

    public int transitionDimIdx => _transitionDimIdx;
    public int transitionCriteriaIdx => _transitionCriteriaIdx;
#endregion

#region Debugging
    /// <summary>
    /// Unity calls this only while the object is selected and OnDrawGizmos on every editor repaint;
    /// both draw the same box.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        DrawGizmos( true);
    }

    public void OnDrawGizmos()
    {
        DrawGizmos( false);
    }

    private void DrawGizmos( bool pSelected )
    {
        if (SingletonMonoBehaviour<MiderelController>.Instance != null)
        { 
            if ( builder.current != null )
            {
                // Finds the player's closest point on the current track, walks the spline back by
                // assetRangeBehind and draws a translucent red box aligned to the spline at that
                // point.
                ClosestSplineResult result = builder.current.trackInstance.FindClosestPointOnAlignment(SingletonMonoBehaviour<MiderelController>.Instance.GetMiderelCollisionFront());
                TrackRefSpline spline = result.spline;
                float distance = spline.TFToDistance(result.tf);
                TrackSplineWalker.WalkSpline(spline, distance, -assetRangeBehind, out spline, out distance);
                var tf = spline.DistanceToTF(distance);
                Gizmos.matrix = Matrix4x4.TRS(spline.InterpolateFast(tf), spline.GetOrientationFast(tf), Vector3.one);
                Gizmos.color = new Color( 1, 0, 0, 0.25f );
                Gizmos.DrawCube(Vector3.zero, new Vector3( 10, 5, kZoneMinimumPercent));
            }
        }
    }
#endregion

#region QueueBuilding
    public float EnqueueStartTrack(ref int pTracksAdded, float pFirstThemeTransitionDistance, int pFirstTransitionIndex = 0)
    {
        // Skips the first pFirstTransitionIndex transitions: an index of 2 runs DequeueTransition
        // twice, leaving the count and criteria index at 2. The distance each call stores is then
        // overwritten below.
        var unified = pFirstTransitionIndex;
        while( unified-- > 0)
        {
            DequeueTransition( pFirstThemeTransitionDistance);
        }
        
        nextThemeTransitionDistance = pFirstThemeTransitionDistance;

        // Queues exactly one Start-category track, with base meshes as the required layer type.
        return queueConstructor.EnqueueTracks( ref trackQueue, ref pTracksAdded, rand, builder,_queueThemeContext,
            -1,1,TrackCategory.Start,TrackCategory.None, //Out custom properties
            QueueConstructor.LayerType.BaseMeshes, //Split by layer type
            LayerCategory.None, LayerCategory.None, LayerCategory.None, LayerCategory.None,LayerCategory.None, LayerCategory.None, LayerCategory.None,LayerCategory.None,
            null, //We don't want a path matching this bmesh
            null, //We are looking for any bmesh actually!
            QueueConstructor.ErrorReport.Any );
    }

    public void SetTrackQueueState( TrackQueueState pNewState )
    {
        trackQueueState = pNewState;
    }

    public float EnqueueTestTracks(ref int pTracksAdded, TrackSectionListData pSectionListData )
    {
        float queueLength = 0;
        // The list runs repeatListCount + 1 times and each lane-item list repeatLaneItems + 1
        // times. For example, a repeat count of 1, two lane items and repeatLaneItems 2 give 2 × 3
        // × 2 = 12 tracks.
        for( int repeat= 0; repeat <= pSectionListData.repeatListCount; ++repeat)
        {
            for (int sectionIdx = 0; sectionIdx < pSectionListData.sections.Length; ++sectionIdx)
            {
                TrackSectionData section = pSectionListData.sections[sectionIdx];
                if (section.ignore)
                {
                    continue;
                }

                ResourceMan.Context context;
                // Sections without their own lane-item theme use the current queue theme.
                if (section.laneItemTheme == ThemeEnum.None)
                {
                    context = _queueThemeContext;
                }
                else
                {
                    context = GetThemeByEnum(section.laneItemTheme);
                }

                for( int dupIdx = section.repeatLaneItems; dupIdx >= 0; --dupIdx)
                {
                    for (int liIdx = 0; liIdx < section.laneItems.Length; ++liIdx)
                    {
                        if (trackQueue.count == trackQueue.capacity)
                        {
                            Debug.LogError("[TrackBuilder] Queue Full - not all Test Sections could be added. Try reducing any repeating sections.");
                            return queueLength;
                        }

                        // One enqueue per lane item, with a target length of 1, difficulty 0 to 1
                        // and the lane item's path as the path filter.
                        queueLength += EnqueueTrack(ref pTracksAdded, context, 
                            1, -1,
                            0, 1,
                            section.laneItemCriteria.trackCatsRequire, section.laneItemCriteria.trackCatsExclude,
                            QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
                            LayerCategory.None, LayerCategory.None, LayerCategory.None,LayerCategory.None, LayerCategory.None, LayerCategory.None,
                            section.laneItems[liIdx] ); 
                    }
                }       
            }
        }

        return queueLength;
    }

    /// <summary>
    /// This is the primary function to enqueue a series of blocks representing a particular Zone, using the number of blocks and lengths thereof specified in a Dim instance
    /// </summary>
    public float       EnqueueZoneTracks(ref int pTracksAdded)
    {
        // Queues the zone at the current index, then advances the index past it.
        float queueLength = 0;
        var  dim     = PeekZoneDimension();
        queueLength += EnqueueZoneTracks(ref pTracksAdded, dim);
        DequeueZoneDimension();
        return queueLength;
    }

    public float EnqueueZoneTracks(ref int pTracksAdded, ZoneDimensions pDim, ZoneDimensions pPrefixedTransitionDim = null, float pTargetLengthOverride = -1, bool pAddSetpiece = true, LayerCategory pLaneItemExclude = LayerCategory.None, bool pDecrementZoneCount =  true)
    {
        // Steps: one set piece, then lane tracks for the rest of the target length, then a spacer
        // for each new track, interleaved with them. The new tracks are trimmed to the override
        // length, and the set piece is finally moved to the middle of this zone's items. The
        // counters passed to the constructor are local, so pTracksAdded grows only by the net
        // change in queue size at the end.
        float queueLength = 0;
        int oldCount = trackQueue.count;
        float targetLength = pTargetLengthOverride == -1 ? pDim.approxZoneLength : pTargetLengthOverride;
        int setPiecesAdded = 0;
        int setPieceIdx = -1;
        //Get the setpiece...
        if (pAddSetpiece)
        {
            // Requests exactly one track that carries a SetPiece lane item.
            var setPieceLength = queueConstructor.EnqueueTracks( ref trackQueue, ref setPiecesAdded, rand, builder,  _queueThemeContext, -1, 1, 
                                                       TrackCategory.Random , TrackCategory.None, 
                                                       QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
                                                       LayerCategory.SetPiece | GetDefaultLaneItemsRequire(), pDim.laneItemsExclude | GetDefaultLaneItemsExclude() | pLaneItemExclude, LayerCategory.None,LayerCategory.None,LayerCategory.None,
                                                       LayerCategory.None,LayerCategory.None,LayerCategory.None,
                                                       null,
                                                       null,
                                                       0);
            if (setPiecesAdded == 0)
            {
                MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension");
            }

            targetLength -= setPieceLength;
            queueLength += setPieceLength;
            setPieceIdx = trackQueue.count - 1;
        }
        
        // If the set piece already used the whole target, the lane request still gets a target
        // length of 1.
        float laneTargetLength = targetLength;
        if (laneTargetLength <= 0)
            laneTargetLength = 1;
        
        LayerCategory laneItemRequire = pDim.laneItemsRequire | GetDefaultLaneItemsRequire();
        int enqueuedTracks = 0;
        // Lane tracks exclude set pieces and spacers, so they are queued only by their own steps.
        var bmeshLength = queueConstructor.EnqueueTracks(ref trackQueue, ref enqueuedTracks, rand, builder, _queueThemeContext, laneTargetLength, -1,
                                                        TrackCategory.Random, GetEndlessTrackCatsExclude(),
                                                        QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
                                                        laneItemRequire,
                                                        pDim.laneItemsExclude | GetDefaultLaneItemsExclude() | LayerCategory.SetPiece | LayerCategory.TrackSpacer | pLaneItemExclude, 
                                                        LayerCategory.None,LayerCategory.None,LayerCategory.None,
                                                        LayerCategory.None,LayerCategory.None,LayerCategory.None,
                                                        null,
                                                        null,
                                                        ignoreRepeatingZoneLayers ? QueueConstructor.ErrorReport.IgnoreTimedLaneItemsDuplicateError | QueueConstructor.ErrorReport.IgnoreLaneItemsDuplicate : QueueConstructor.ErrorReport.Any);

        targetLength -= bmeshLength;
        queueLength += bmeshLength;
        
            //Add spacers to everything
            if( !disableSpacers)
            {
                int tracksAdded = 0;
                // Spacer count equals the tracks added so far in this call, set piece included.
                var dist = trackQueue.count - oldCount;
                queueLength += queueConstructor.EnqueueTracks(ref trackQueue, ref tracksAdded, rand, builder, _queueThemeContext, -1,
                                                             dist, TrackCategory.None, GetEndlessTrackCatsExclude(),
                                                             QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
                                                             GetDefaultLaneItemsRequire() | LayerCategory.TrackSpacer, 
                                                             pDim.laneItemsExclude | GetDefaultLaneItemsExclude() | LayerCategory.SetPiece | pLaneItemExclude, LayerCategory.None,LayerCategory.None, LayerCategory.None,LayerCategory.None,
                                                             LayerCategory.None,LayerCategory.None,
                                                             null,
                                                             null,
                                                             (QueueConstructor.ErrorReport)65531);

                // Each pass moves the last item to index oldCount + 1 + 2i. For example, with
                // oldCount 10 and three new tracks, the targets are 11, 13 and 15, so one spacer
                // follows each new track.
                for (int i = 0; i < dist; ++i)
                {
                    var from= trackQueue.count-1;
                    var to = oldCount + 1 + i * 2;
                    trackQueue.Move( from,to);
                }
            //If we have a target length... if we've exceeded the target length, remember to clean up the tracks we've added
            if (pTargetLengthOverride > 0)
            {
                var l = 0.0f;
                var mid = -1;
                // Finds the first item at which the running length passes the override and pops it
                // and everything after it. For example, an override of 300 with lengths 120, 100
                // and 90 keeps the first two, for a total of 220.
                for (int i = oldCount; i < trackQueue.count; ++i)
                {
                    l += trackQueue[i].approxLength;
                    if (l > pTargetLengthOverride)
                    {
                        mid = i;
                        break;
                    }
                }

                if (mid != -1)
                {
                    while (trackQueue.count > mid)
                    {
                        queueLength -= trackQueue.PopBack().approxLength;
                    }
                }
            }
        }

        if( setPiecesAdded > 0)
        {
            // For example, oldCount 10 and a count of 17 give index 16 - 3 = 13, the middle of
            // indices 10 to 16.
            trackQueue.Move( setPieceIdx, trackQueue.count-1 - (trackQueue.count - oldCount) / 2);
        }

        var newTracksAdded = trackQueue.count - oldCount;
        pTracksAdded += newTracksAdded;
        return queueLength;
    }

    public void ClearQueue()
    {
        trackQueue.Clear();
    }

    public float EnqueueTransition( ref int pTracksAdded, EndlessTransitionCriteria pData, float pZoneTargetLength = -1, int pZoneTargetCount = -1)
    {
        // Queues one track per intro entry, then the optional zone section with the given target,
        // then one per outro entry. Each entry that names a theme switches the queue theme before
        // its track.
        float queueLength = 0;        
        for (int introIdx = 0; introIdx < pData.intro.Length; ++introIdx)
        {
            if (pData.intro[introIdx].theme != ThemeEnum.None)
            {
                SetQueueThemeContext(GetThemeByEnum(pData.intro[introIdx].theme));
            }
            queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.intro[introIdx].trackCriteria, -1, 1);
        }
        
        if (pData.useZoneTracks)
        {
            if (pData.zone.theme != ThemeEnum.None)
            {
                SetQueueThemeContext(GetThemeByEnum(pData.zone.theme));
            }
            queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.zone.trackCriteria, pZoneTargetLength, pZoneTargetCount);
        }
        
        for (int outroIdx = 0; outroIdx < pData.outro.Length; ++outroIdx)
        {
            if (pData.outro[outroIdx].theme != ThemeEnum.None)
            {
                SetQueueThemeContext(GetThemeByEnum(pData.outro[outroIdx].theme));
            }
            queueLength += EnqueueTrack(ref pTracksAdded, _queueThemeContext, pData.outro[outroIdx].trackCriteria, -1, 1);
        }

        // Exit theme stays as the queue theme, so every later zone enqueue uses it.
        if (pData.exitTheme != ThemeEnum.None)
        {
            SetQueueThemeContext(GetThemeByEnum(pData.exitTheme));
        }

        return queueLength;
    }

    public float EnqueueTrack(ref int pTracksAdded, ResourceMan.Context pThemeContext, EndlessTrackCriteriaData pCriteriaData,  float pQueueTargetLength = -1, int pQueueTargetCount = -1)
    {
        // Passes the criteria data straight to the constructor with the shared queue, random
        // source, builder and the given theme.
        return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand, builder, pThemeContext, pCriteriaData, pQueueTargetLength, pQueueTargetCount);
    }

    public float EnqueueTrack( ref int pTracksAdded, ResourceMan.Context pThemeContext, 
                              float pQueueTargetLength = -1, int pQueueTargetCount = -1,
                              float pMinDifficulty = 0, float pMaxDifficulty = 1,
                              TrackCategory pTrackCatsRequire = TrackCategory.None, TrackCategory pTrackCatsExclude = TrackCategory.None,
                              QueueConstructor.LayerType pLayersRequired = QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
                              LayerCategory pLaneItemsRequire = LayerCategory.None, LayerCategory pLaneItemsExclude = LayerCategory.None,
                              LayerCategory pBaseMeshesRequire = LayerCategory.None,                           LayerCategory   pBaseMeshesExclude = LayerCategory.None,
                              LayerCategory pDecorationsRequire = LayerCategory.None,       LayerCategory pDecorationsExclude = LayerCategory.None,
                              string                                          pLaneItemPathContains = null
    )
    {
        // Maps the named filters onto the constructor's parameter list, filling the two slots
        // after the decoration filters with LayerCategory.None.
        return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand, builder, pThemeContext,
                                                     pQueueTargetLength, pQueueTargetCount,
                                                     pTrackCatsRequire, pTrackCatsExclude,
                                                     pLayersRequired,
                                                     pLaneItemsRequire, pLaneItemsExclude,
                                                     pBaseMeshesRequire, pBaseMeshesExclude,
                                                     pDecorationsRequire, pDecorationsExclude,LayerCategory.None, LayerCategory.None,
                                                     pLaneItemPathContains );
    }

    /// <summary>
    /// Removes the front item of the queue, assigning it a speed from the distance curve if it has none
    /// </summary> 
    public TrackQueueItem DequeueTrackQueueItem( float pTrackDistance )
    {
        // Returns null on an empty queue. A speed of -1 means no speed has been set yet, and the
        // front item then gets the curve's speed at pTrackDistance before it is removed.
        if (trackQueue.count == 0)
        {
            return null;
        }
        
        var track = trackQueue.PeekFront();
        if( track.speed == -1 ) { track.speed = distanceSpeedCurve.Evaluate( pTrackDistance ); } 
        return trackQueue.PopFront();
    }

    public TrackQueueItem PeekBackTrackInQueue()
    {
        // Last queued item, or null when the queue is empty.
        if( trackQueue.count == 0 )
        {
            return null;
        }
        
        return trackQueue.PeekBack();
    }

    public enum TrackQueueState
    {
        /// <summary>
        /// AddAutomatically lets UpdateLayersAhead refill an empty queue by zone; Manual leaves
        /// filling to the callers.
        /// </summary>
        AddAutomatically,
        Manual
    }

#endregion
    public enum ThemeTransitionType
    {
        SameTheme         = 0,
        TransitionNextTheme   = 1,
        TransitionBoss    = 2
    }

    public enum TestTrackRepeatMode
    {
        RepeatEach,
        RepeatListOrder
    }

    public enum eThemeContextFlags
    {
        Normal  = 1,
        Debug   = 2,
        /// <summary>
        /// Combines both flags, so All equals 3.
        /// </summary>
        All     = (Normal | Debug)
    }

    public TrackNode FindActiveNodeWithTrack( TrackBase pTrackInstance)
    {
        // Forwards to the builder's search of its active nodes.
        return builder.FindActiveNodeWithTrack(pTrackInstance);
    }
}
