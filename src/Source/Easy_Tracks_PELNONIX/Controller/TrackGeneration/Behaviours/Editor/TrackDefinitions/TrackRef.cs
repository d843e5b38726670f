/*
 * Builds and edits the reference data for one track piece in the Unity editor. TrackRefBase.Create
 * makes the object, its tree of lazily created group transforms (guide meshes, generated splines,
 * connection points) and one input and one output connection point. Guide meshes are then turned
 * into Curvy splines, and each connection point binds the end control point of one alignment
 * spline and of several lane splines. Linking an output of one piece to an input of another
 * mirrors the link onto those control points. Validation, naming, visibility and finalisation all
 * walk the splines reached from the connection points, so those points must be set up first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VacuumShaders.CurvedWorld;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public partial class TrackRefBase : MonoBehaviour
{
    // base class that has all the necessary info to create the Track and TrackInstance
    [HideInInspector] public List<TrackRefConnectionPoint> inputs = new List<TrackRefConnectionPoint>();
    [HideInInspector] public List<TrackRefConnectionPoint> outputs = new List<TrackRefConnectionPoint>();
    /// <summary>
    /// The track instance this reference belongs to; null while it is a plain reference, and set at
    /// the end of FinaliseForInstance.
    /// </summary>
    [HideInInspector] public TrackBase owner;

    
    public enum SplineType
    {
        Alignment,
        Lane,
    }

    public enum TrackRefType
    {
        Reference,
        Instance,
    }

    
    /// <summary>
    /// Cached group transforms, serialized so the lookups survive reloads; each is filled on first
    /// access by its matching property below.
    /// </summary>
    [SerializeField] [HideInInspector] Transform _splineGuideGroup;
    [SerializeField] [HideInInspector] Transform _alignmentSplineGuideGroup;
    [SerializeField] [HideInInspector] Transform _laneSplineGuideGroup;
    
    [SerializeField] [HideInInspector] Transform _splineGroup;    
    [SerializeField] [HideInInspector] Transform _alignmentSplineGroup;
    [SerializeField] [HideInInspector] Transform _laneSplineGroup;


    const string kGroupName_ConnectionPoints = "Connection Points";
    [SerializeField] [HideInInspector] Transform _refConnectionGroup;

    const string kGroupName_Lanes = "Lane Splines";
    [SerializeField] [HideInInspector] Transform _lanesGroup;

    

    /// <summary>
    /// Highest level accepted by SetSplineVisibility; only this level shows gizmos always.
    /// </summary>
    public const int MaxSplineVisibility = 2;

    /// <summary>
    /// Creates a new GameObject with a T component and builds its default child hierarchy and one
    /// input and one output connection point.
    /// </summary>
    public static T Create<T>(string name) where T : TrackRefBase
    {
        // The count is taken before the component is added, so the new object does not count
        // itself: with two existing T objects the name becomes "name 3".
        var obj = new GameObject (name + " " + (Object.FindObjectsOfType<T>().Length + 1).ToString());
        var t = obj.AddComponent<T>();

        // Force creation of spline groups
        var _ = t.splineGuideGroup;
        // Reading the properties is enough, because each getter finds or creates its child
        // transform.
        _ = t.laneSplineGuideGroup;
        _ = t.alignmentSplineGuideGroup;
        
        // Adding the connection points also creates the "Connection Points" group through
        // refConnectionGroup.
        t.AddConnectionPoint(TrackConnectionDirection.Input);
        t.AddConnectionPoint(TrackConnectionDirection.Output);
        
        _ = t.splineGroup;
        return t;
    }

    #region spline groups
    /// <summary>
    /// Root group for guide meshes; found by name or created under this object on first access,
    /// then cached.
    /// </summary>
    public Transform splineGuideGroup
    {
        get
        {
            if (_splineGuideGroup == null)
            {
                _splineGuideGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "SplineGuides");
            }
            return _splineGuideGroup;
        }
    }
    public bool hasSplineGuideGroup { get { return _splineGuideGroup != null; } }

    /// <summary>
    /// Child of splineGuideGroup, so reading it also creates the root guide group if needed.
    /// </summary>
    public Transform alignmentSplineGuideGroup
    {
        get
        {
            if (_alignmentSplineGuideGroup == null)
            {
                _alignmentSplineGuideGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(splineGuideGroup, "Alignment");                
            }
            return _alignmentSplineGuideGroup;
        }
    }

    public Transform laneSplineGuideGroup
    {
        get
        {
            if (_laneSplineGuideGroup == null)
            {
                _laneSplineGuideGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(splineGuideGroup, "Lanes");                
            }
            return _laneSplineGuideGroup;
        }
    }


    /// <summary>
    /// Root group for generated splines, created under this object on first access.
    /// </summary>
    public Transform splineGroup
    {
        get
        {
            if (_splineGroup == null)
            {
                _splineGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, "Splines");
            }
            return _splineGroup;
        }
    }
    
    public bool hasSplineGroup { get { return _splineGroup != null; } }


    public Transform alignmentSplineGroup
    {
        get
        {
            if (_alignmentSplineGroup == null)
            {
                _alignmentSplineGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(splineGroup, "Alignment");                
            }
            return _alignmentSplineGroup;
        }
    }

    public Transform laneSplineGroup
    {
        get
        {
            if (_laneSplineGroup == null)
            {
                // Uses the same child name as lanesGroup, but under splineGroup rather than under
                // this object, so the two are different transforms.
                _laneSplineGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(splineGroup, kGroupName_Lanes);                
            }
            return _laneSplineGroup;
        }
    }
    
    #endregion
    

    #region input/output access

    /// <summary>
    /// Any direction other than Input returns the outputs list.
    /// </summary>
    public List<TrackRefConnectionPoint> GetConnections(TrackConnectionDirection dir)
        => dir == TrackConnectionDirection.Input ? inputs : outputs;
    
    #endregion

    #region connection points

    /// <summary>
    /// Parent for the connection point objects made by AddConnectionPoint.
    /// </summary>
    public Transform refConnectionGroup
    {
        get
        {
            if (_refConnectionGroup == null)
            {
                _refConnectionGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, kGroupName_ConnectionPoints);
            }
            return _refConnectionGroup;
        }
    }
    
    #endregion
    
    
    #region lanes
    
    public Transform lanesGroup
    {
        get
        {
            if (_lanesGroup == null)
            {
                _lanesGroup = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(this.transform, kGroupName_Lanes);
            }
            return _lanesGroup;
        }
    }

    #endregion
    
    
    
    #region derived data

    /// <summary>
    /// Derived only from owner, so it switches to Instance once FinaliseForInstance assigns the
    /// owner.
    /// </summary>
    public TrackRefType trackRefType => owner != null  ? TrackRefType.Instance : TrackRefType.Reference;
    

    /// <summary>
    /// Returns the position in inputs or outputs of the connection whose alignment or lane control
    /// point is cp, or -1 if cp belongs to none.
    /// </summary>
    public int FindConnectionId(CurvySplineSegment cp)
    {
        List<TrackRefConnectionPoint> connections;
        // The first control point of a spline can only belong to an input, and the last only to an
        // output; the index test runs first, so a spline with a single control point is searched
        // in inputs.
        if (cp.ControlPointIndex == 0)
        {
            connections = inputs;
        }
        else if (cp == cp.Spline.GetLastControlPoint())
        {
            connections = outputs;
        }
        else
        {
            // this cp is neither the start or end of a spline, so it can't be describing an I/O connection
            return -1;
        }

        // test each io connection
        for (int i = 0; i < connections.Count; i++)
        {
            // The alignment point is checked before the lanes, but either match returns the same
            // connection index.
            if (connections[i].alignmentSplineCP == cp)
            {
                return i;
            }

            foreach (var laneCP in connections[i].laneCPs)
            {
                if (laneCP == cp)
                {
                    return i;
                }
            }
        }

        return -1;
    }
    
    

    #endregion
    
    
    #region spline editing
    /// <summary>
    /// Turns every MeshFilter under the chosen guide group into a spline and moves the results into
    /// the matching spline group; an unknown type returns an empty list and creates nothing.
    /// </summary>
    public List<TrackRefSpline> CreateSplinesFromGuides(SplineType type, bool flippedDirection, bool destroyExisting)
    {
        Transform splineGuides;
        Transform refGroup;
        switch (type)
        {
            case SplineType.Alignment:
                splineGuides = this.alignmentSplineGuideGroup;
                refGroup = this.alignmentSplineGroup;
                break;
            case SplineType.Lane:
                splineGuides = this.laneSplineGuideGroup;
                refGroup = this.laneSplineGroup;
                break;
            default:
                return new List<TrackRefSpline>();
        }

        if (destroyExisting)
        {
            // Children are destroyed from the last index down so that the indices still to be
            // visited stay valid while the child list shrinks.
            for (int i = refGroup.childCount - 1; i >= 0; i--)
            {
                Object.DestroyImmediate(refGroup.GetChild(i).gameObject);
            }
        }

        // GetComponentsInChildren also finds MeshFilters on nested guide objects, so each nested
        // mesh gets its own spline.
        var splines = CreateSplinesFromTriStrips(splineGuides.GetComponentsInChildren<MeshFilter>(), flippedDirection);
        foreach (var spline in splines)
        {           
            // Overrides the laneSplineGroup parent set in CreateSplinesFromTriStrips, so alignment
            // splines end up in the alignment group.
            spline.transform.parent = refGroup;
            spline.ShowGizmos = CurvySpline.GizmoVisibility.OnlySelected;
        }
        return splines;
    }

    /// <summary>
    /// Creates one spline per mesh, named after the mesh object, then links control points that lie
    /// within 0.1 units of each other on different splines.
    /// </summary>
    public List<TrackRefSpline> CreateSplinesFromTriStrips(MeshFilter[] splineGuides, bool flippedDirection)
    {
        var guideMeshes = new List<TrackRefSpline>();
        foreach (var mf in splineGuides)
        {
            var newSpline = TrackRefSpline.CreateDefault();
            CreateSplineFromTriStrip.Create(newSpline, mf.sharedMesh, mf.transform, 0, 0, flippedDirection:flippedDirection);
            newSpline.name = mf.name;
            newSpline.transform.parent = laneSplineGroup;
            guideMeshes.Add(newSpline);
        }
        
        // connect control points of different splines that sit at the same position
        foreach (var guideMesh1 in guideMeshes)
        {
            foreach (var splineRef2 in guideMeshes)
            {
                if (guideMesh1 == splineRef2)
                {
                    continue;
                }
                
                foreach (var cp in guideMesh1.ControlPoints)
                {
                    foreach (var cp2 in splineRef2.ControlPoints)
                    {
                        // Points 0.05 apart get connected; points 0.1 or more apart do not.
                        if (Vector3.Distance (cp.Position, cp2.Position) < 0.1f)
                        {
                            cp.ConnectTo (cp2, CurvyConnection.HeadingMode.Sharp, CurvyConnection.SyncMode.SyncPos);
                        }                    
                    }                
                }
            }            
        }
        
        return guideMeshes;
    }


    /// <summary>
    /// Rotates the end control points of every input (spline start) and output (spline end) to
    /// follow their curves.
    /// </summary>
    public void OrientSplineCPsToCurve()
    {
        foreach (var t in new[] {TrackConnectionDirection.Input, TrackConnectionDirection.Output})
        {            
            foreach (var connection in GetConnections(t))
            {
                connection.OrientEndCPsToCurve();
            }
        }
    }
    #endregion

    #region spline relationships

    /// <summary>
    /// Adds to foundSplines the splines reached from the lane control points of every input and
    /// then every output; the list is only added to, never cleared.
    /// </summary>
    public void FindConnectedLaneSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        foreach (var io in inputs)
        {
            io.FindConnectedLaneSplines(ref foundSplines, restrictToThisTrack);
        }
        
        foreach (var io in outputs)
        {
            io.FindConnectedLaneSplines(ref foundSplines, restrictToThisTrack);
        }
    }

    /// <summary>
    /// Same walk for the alignment control points, returning the same list that was passed in.
    /// </summary>
    public List<TrackRefSpline> FindConnectedAlignmentSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        foreach (var ios in new[] { inputs, outputs })
        {
            foreach (var io in ios)
            {
                io.FindConnectedAlignmentSplines(ref foundSplines, restrictToThisTrack);
            }
        }        
        return foundSplines;
    }

    /// <summary>
    /// Alignment splines are collected before lane splines, so the list order follows that
    /// sequence.
    /// </summary>
    public void FindAllConnectedSplines(ref List<TrackRefSpline> splines, bool restrictToThisTrack)
    {
        FindConnectedAlignmentSplines(ref splines, restrictToThisTrack);
        FindConnectedLaneSplines(ref splines, restrictToThisTrack);        
    }

    /// <summary>
    /// Linear search by name over this track's splines; the first match wins and null is returned
    /// when none matches.
    /// </summary>
    public TrackRefSpline FindSpline(string name)
    {
        // probably would be better to just store named references rather than do this.. whatever
        var guides = new List<TrackRefSpline>();
        FindAllConnectedSplines(ref guides, true);
        for (int i = 0; i < guides.Count; i++)
        {
            if (guides[i].name == name)
            {
                return guides[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Forces an immediate refresh of every spline reached from this track's connection points.
    /// </summary>
    public void RefreshAllMySplines()
    {
        var splines = new List<TrackRefSpline>();
        FindAllConnectedSplines(ref splines, restrictToThisTrack: true);

        foreach (var spline in splines)
        {
            spline.RefreshImmediately();
        }
    }

    #endregion


    #region connectivity rules

    /// <summary>
    /// Both pieces must accept each other's type, and the chosen output and input must have
    /// matching lane spacing; the ids index straight into the lists, so they must be in range.
    /// </summary>
    public virtual bool CanConnectOutputTo(int outputId, TrackRefBase target, int targetInputId)
    {
        if (!CanConnectToType(target))
        {
            return false;
        }

        if (!target.CanConnectToType(this))
        {
            return false;
        }        
        // Ends with the geometric test in TrackRefConnectionPoint.AreConnectionsSymetrical.
        return TrackRefConnectionPoint.AreConnectionsSymetrical(outputs[outputId], target.inputs[targetInputId]);
    }

    public virtual bool CanConnectTo(TrackRefBase target)
    {
        return CanConnectToType(target);
    }


    #endregion
    
    /// <summary>
    /// Returns a new list holding inputs first and then outputs; changing it does not change this
    /// object's lists.
    /// </summary>
    public List<TrackRefConnectionPoint> GetAllConnectionPointRefs()
    {
        var connections = new List<TrackRefConnectionPoint>(inputs.Count + outputs.Count);
        connections.AddRange(inputs);
        connections.AddRange(outputs);
        return connections;
    }

    /// <summary>
    /// Disconnecting either side also clears the other piece, because
    /// TrackRefConnectionPoint.Disconnect clears both ends of a link.
    /// </summary>
    public void DisconnectAll()
    {
        foreach (var input in inputs)
        {
            input.Disconnect();            
        }

        foreach (var output in outputs)
        {
            output.Disconnect();
        }
    }

    /// <summary>
    /// Links control points lane by lane in list order, so the target input needs at least as many
    /// lanes as the output; CanConnectOutputTo is the check for that.
    /// </summary>
    public void ConnectOutputTo(int outputId, TrackRefBase target, int targetInputId, CurvyConnection.SyncMode syncMode = CurvyConnection.SyncMode.SyncPos, CurvyConnection.HeadingMode headingMode = CurvyConnection.HeadingMode.Sharp)
    {
        outputs[outputId].ConnectTo(target.inputs[targetInputId], syncMode, headingMode);
    }

    
    public void DisconnectOutput(int outputId)
    {
        outputs[outputId].Disconnect();
    }

    
    /// <summary>
    /// Creates a connection point under refConnectionGroup and inserts it at index, or appends it
    /// when index is -1.
    /// </summary>
    public void AddConnectionPoint(TrackConnectionDirection dir, int index = -1)
    {        
        var io = new GameObject().AddComponent<TrackRefConnectionPoint>();                   
        io.transform.parent = refConnectionGroup.transform;
        var iol = GetConnections(dir);
        if (index == -1)
        {
            index = iol.Count;
        }
        
        // Setup gets the final index before insertion, and the renumbering below then fixes every
        // later point: inserting at 1 into three inputs gives ids 1 to 3 to the entries at
        // positions 1 to 3.
        io.Setup(this, dir, index);
        iol.Insert(index, io);    
        

        UpdateConnectionPointIndexes(dir, index);
    }

    /// <summary>
    /// Removes the connection point at index, or the last one when index is -1.
    /// </summary>
    public void RemoveConnectionPoint(TrackConnectionDirection dir, int index = -1)
    {
        var iol = GetConnections(dir);

        if (index == -1)
        {
            index = iol.Count - 1;
        }

        // Only reached as -1 when the list was empty, so removing from an empty list does nothing.
        if (index == -1) return;

        // The object is destroyed before its list entry is removed, while iol[index] still refers
        // to it.
        UnityEngine.Object.DestroyImmediate (iol[index].gameObject);        
        iol.RemoveAt(index);

        UpdateConnectionPointIndexes(dir, index);
    }
    
    /// <summary>
    /// Sets connectionId and the object name from the list position for every entry from
    /// startingIndex on, keeping ids equal to positions after an insert or remove.
    /// </summary>
    void UpdateConnectionPointIndexes(TrackConnectionDirection dir, int startingIndex = 0)
    {
        var iol = GetConnections(dir);
        for (int i = startingIndex; i < iol.Count; i++)
        {
            iol[i].connectionId = i;
            iol[i].UpdateName();
        }
    }

    /// <summary>
    /// Hides control points and orientation on all of this track's splines and shows their gizmos
    /// only when selected.
    /// </summary>
    public void FinaliseForReference()
    {
        var allSplines = new List<TrackRefSpline>();
        FindAllConnectedSplines(ref allSplines, true);
        foreach (var spline in allSplines)
        {
            spline.ShowGizmos = CurvySpline.GizmoVisibility.OnlySelected;
            spline.ShowControlPoints = false;
            spline.ShowOrientation = false;
        }
    }
    
    /// <summary>
    /// Tags all splines of this track with this reference as owner, shows alignment splines and
    /// their connections always, deletes the guide meshes and children marked ignore, and finally
    /// records newOwner.
    /// </summary>
    public virtual void FinaliseForInstance(TrackBase newOwner)
    {
        var allSplines = new List<TrackRefSpline>();
        // owner is assigned only at the end, so while these searches run the connection points
        // still report their track as a reference if it was one before.
        FindAllConnectedSplines(ref allSplines, true);
        foreach (var spline in allSplines)
        {
            spline.owner = this;
            spline.ShowConnections = false;
            spline.ShowControlPoints = false;
            spline.ShowOrientation = false;
            spline.ShowGizmos = CurvySpline.GizmoVisibility.OnlySelected;
        }

        var alignmentSplines = new List<TrackRefSpline>();
        FindConnectedAlignmentSplines(ref alignmentSplines, true);
        foreach (var spline in alignmentSplines)
        {
            spline.ShowControlPoints = false;
            spline.ShowGizmos = CurvySpline.GizmoVisibility.Always;            
            spline.ShowConnections = true;
        }

        var laneSplines = new List<TrackRefSpline>();
        FindConnectedLaneSplines(ref laneSplines, true);
        
        
        // remove guides
        Object.DestroyImmediate (this.splineGuideGroup.gameObject);
        var childInfo = this.gameObject.GetComponentsInChildren<TrackChildInfo>();
        for (int i = 0; i < childInfo.Length; i++)
        {
            // The null test skips children already destroyed with a marked parent earlier in this
            // loop.
            if (childInfo[i] != null && childInfo[i].ignore)
            {
                GameObject.DestroyImmediate (childInfo[i].gameObject);
            }
        }
        
       
        
        this.owner = newOwner;
    }

    /// <summary>
    /// Moves each connection point object to the position of its alignment control point, which
    /// must be assigned.
    /// </summary>
    public void UpdateConnectionPointPositions()
    {
        var splines = GetAllConnectionPointRefs();
        for (int i = 0; i < splines.Count; i++)
        {
            splines[i].transform.position = splines[i].alignmentSplineCP.Position;
        }        
    }

    /// <summary>
    /// Level 0 sets the connection, control point and orientation flags to true and levels 1 and
    /// above set them to false; only level MaxSplineVisibility (2) shows gizmos always.
    /// </summary>
    public void SetSplineVisibility(int level)
    {
        var allSplines = new List<TrackRefSpline>();
        FindAllConnectedSplines(ref allSplines, true);
        for (int i = 0; i < allSplines.Count; i++)
        {
            bool hideControlPoints = false;
            if (level < 1)
            {
                hideControlPoints = true;
            }
            allSplines[i].ShowConnections = allSplines[i].ShowControlPoints = allSplines[i].ShowOrientation = hideControlPoints;
            allSplines[i].ShowGizmos = level == MaxSplineVisibility ? CurvySpline.GizmoVisibility.Always : CurvySpline.GizmoVisibility.OnlySelected;
        }
    }

    /// <summary>
    /// Spline names are checked only when the connection setup passes, because the second test uses
    /// a short-circuit and.
    /// </summary>
    public virtual bool ValidateSetupForReference(bool logErrors = true)
    {
        bool ret = true;
        ret &= AreAllConnectionsSetup(logErrors);
        ret = ret && AreSplineNamesUnique(logErrors);
        
        return ret;
    }

    /// <summary>
    /// Every spline name must start with "Align" or "Lane", as NameSplines produces, and no two
    /// names may be equal; the first failure logs and returns false.
    /// </summary>
    public bool AreSplineNamesUnique(bool logErrors = true)
    {
        var splines = new List<TrackRefSpline>();
        FindAllConnectedSplines(ref splines, restrictToThisTrack: true);
        for (int i = 0; i < splines.Count; i++)
        {
            if (!(splines[i].name.StartsWith("Align") || splines[i].name.StartsWith("Lane")))
            {
                if (logErrors) Debug.LogError(this.name + " must have consistently named splines! Run the 'Name Splines' button", this.gameObject);
                return false;
            }
            
            // Pairs are compared both ways, so a duplicate is found from whichever spline comes
            // first.
            for (int j = 0; j < splines.Count; j++)
            {
                if (j != i && splines[j].name == splines[i].name)
                {
                    if (logErrors) Debug.LogError(this.name + " must have uniquely named splines! Run the 'Name Splines' button", this.gameObject);
                    return false;                        
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Needs at least one input and one output; then for each connection it needs an alignment
    /// control point, left-to-right order, at least one lane, no null lane, and no spline reused
    /// between alignment and lanes.
    /// </summary>
    public bool AreAllConnectionsSetup(bool logErrors = true)
    {
        if (inputs.Count == 0)
        {
            if (logErrors) Debug.LogError(this.name + " must have input connection points!", this.gameObject);
            return false;
        }

        if (outputs.Count == 0)
        {
            if (logErrors) Debug.LogError(this.name + " must have output connection points!", this.gameObject);
            return false;
        }

        foreach (var iol in new[] { inputs, outputs })
        {
            // Reset for each list, so inputs and outputs are ordered separately.
            var minY = float.NegativeInfinity;
            foreach (var io in iol)
            {
                if (io.alignmentSplineCP == null)
                {
                    if (logErrors) Debug.LogError(this.name + " alignment spline is not set.", io.gameObject);
                    return false;
                }

                // Takes the x coordinate of the alignment point in the connection point's local
                // space; values must not decrease along the list, so -2, 0, 2 passes and 0, -2
                // fails.
                var latestY = io.transform.InverseTransformPoint(io.alignmentSplineCP.Position).x;
                if (latestY < minY)
                {
                    if(logErrors) Debug.LogError(this.name + " TrackGeneration expects connection order to be left to right, left most being positioned further down the x axis. ", io.gameObject);
                    return false;
                }
                minY = latestY;


                if (io.laneCount == 0)
                {
                    if (logErrors) Debug.LogError(this.name + " connection:" + io.name + "  must have some lane splines described!", io.gameObject);
                    return false;
                }

                for (int j = 0; j < io.laneCPs.Count; j++)
                {
                    var laneCP = io.laneCPs[j];
                    if (laneCP == null)
                    {                        
                        if (logErrors) Debug.LogError(this.name + "'s lanes are not all setup.", io.gameObject);
                        return false;
                    }

                    

                    // A lane may not ride on the same spline as its connection's alignment.
                    if (laneCP.Spline == io.alignmentSplineCP.Spline)
                    {
                        if (logErrors) Debug.LogError(this.name + " cannot re-use alignment spline as lane spline", io.gameObject);
                        return false;
                    }

                    for (int k = 0; k < io.laneCPs.Count; k++)
                    {
                        // The null test skips entries a later pass of the outer loop would reject
                        // anyway.
                        if (k != j && io.laneCPs[k] != null && laneCP.Spline == io.laneCPs[k].Spline)
                        {
                            if (logErrors) Debug.LogError(this.name + " cannot re-use lane splines.", io.gameObject);
                            return false;
                        }
                    }

                }
            }
        }

        return true;
    }


    /// <summary>
    /// Gives this track's splines names that encode which connection uses them, in the form that
    /// AreSplineNamesUnique accepts.
    /// </summary>
    public void NameSplines()
    {
        var splines = new List<TrackRefSpline>();
       
        // set default names
        FindConnectedLaneSplines(ref splines, restrictToThisTrack:true);

        for (int i = 0; i < splines.Count; i++)
        {
            splines[i].name = "Lane";
        }

        splines.Clear();
        // This pass runs after the lane pass, so a spline found by both searches ends up named
        // "Align".
        FindConnectedAlignmentSplines(ref splines, restrictToThisTrack:true);
        for (int i = 0; i < splines.Count; i++)
        {
            splines[i].name = "Align";
        }
            
        splines.Clear();
        FindAllConnectedSplines(ref splines, restrictToThisTrack:true);

        
        // for each input and output, update the name to say where in the spline list this connection goes
        var bakd = new bool[splines.Count];
        foreach (var ioType in new[] { TrackConnectionDirection.Input, TrackConnectionDirection.Output })
        {
            var ioStr = ioType == TrackConnectionDirection.Input ? "I:" : "O:";
            var ios = GetConnections(ioType);
            for (var i = 0; i < ios.Count; i++)
            {
                var io = ios[i];
                // Connections are lettered by position, A for the first and B for the second,
                // separately for inputs and outputs.
                var ioLetter = ((char)('A' + i)).ToString();
                for (int j = 0; j < splines.Count; j++)
                {
                    var spline = splines[j];
                            
                    if (io.GetAlignment() == spline)
                    {
                        var sp = spline;
                        // Suffixes add up, so a spline that is the alignment of input A and output
                        // A becomes "Align I:A O:A".
                        sp.name += " " + ioStr + ioLetter;
                        bakd[j] = true;
                    }

                    for (var k = 0; k < io.laneCount; k++)
                    {
                        if (io.GetLane(k) == spline)
                        {
                            var sp = spline;
                            // Lane suffixes also carry the lane index: lane 1 of the second output
                            // gets " O:B1", as in "Lane O:B1".
                            sp.name = sp.name += " " + ioStr + ioLetter + k.ToString();
                            bakd[j] = true;
                        }
                    }
                }
            }

        }


        // Splines that matched no connection are numbered 0, 1, 2 in list order, such as "Lane 0".
        var numBakd = 0;
        for (int i = 0; i < splines.Count; i++)
        {
            if (!bakd[i])
            {
                var sp = splines[i];
                sp.name += " " + numBakd.ToString();
                numBakd++;
            }
        }
    }

}

/// <summary>
/// One end of a track piece: an alignment control point and ordered lane control points, with other
/// pointing to the linked point on another piece when connected.
/// </summary>
public class TrackRefConnectionPoint : MonoBehaviour
{
    public int connectionId;
    public TrackConnectionDirection direction;
    public CurvySplineSegment alignmentSplineCP;
    [HideInInspector] public TrackRefConnectionPoint other;
    public TrackRefBase owner;
    public List<CurvySplineSegment> laneCPs = new List<CurvySplineSegment>();

    /// <summary>
    /// Called by TrackRefBase.AddConnectionPoint before the point is put in its list.
    /// </summary>
    public void Setup(TrackRefBase owner, TrackConnectionDirection dir, int connectionId)
    {
        this.owner = owner;
        this.direction = dir;
        this.connectionId = connectionId;
        UpdateName();
    }

    public void UpdateName()
    {
        // For example the output with id 2 is named "Output 2".
        this.gameObject.name = (direction == TrackConnectionDirection.Input ? "Input" : "Output") + " " + connectionId;
    }

    public int laneCount => laneCPs.Count;

    /// <summary>
    /// Returns null for an unset lane; otherwise casts its spline to TrackRefSpline.
    /// </summary>
    public TrackRefSpline GetLane(int index)
    {
        if (laneCPs[index] == null)
        {
            return null;
        }
        return (TrackRefSpline)laneCPs[index].Spline;
    }

    public TrackRefSpline GetAlignment()
    {
        if (alignmentSplineCP == null)
        {
            return null;
        }
        
        return (TrackRefSpline)alignmentSplineCP.Spline;
    }

    /// <summary>
    /// Each lane control point must be set, since its spline is used directly.
    /// </summary>
    public void FindConnectedLaneSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        foreach (var laneCP in laneCPs)
        {
            ((TrackRefSpline) laneCP.Spline).FindAllConnectedSplines(ref foundSplines, RestrictToOwnerArgument (restrictToThisTrack));
        }
    }

    /// <summary>
    /// Returns the owning reference only when restriction is asked for and that reference is an
    /// instance; otherwise returns null.
    /// </summary>
    TrackRefBase RestrictToOwnerArgument (bool restrictToThisTrack)
    {
        if (restrictToThisTrack && owner.trackRefType == TrackRefBase.TrackRefType.Instance)
        {
            return owner;
        }

        return null;
    }
    

    public void FindConnectedAlignmentSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        ((TrackRefSpline) alignmentSplineCP.Spline).FindAllConnectedSplines(ref foundSplines, RestrictToOwnerArgument (restrictToThisTrack));        
    }
    
    
    /// <summary>
    /// Returns true when output and input have the right directions, the same non-zero number of
    /// lanes, and matching distances between successive lane control points.
    /// </summary>
    public static bool AreConnectionsSymetrical(TrackRefConnectionPoint output, TrackRefConnectionPoint input)
    {
        if (output.direction != TrackConnectionDirection.Output)
        {
            return false;
        }

        if (input.direction != TrackConnectionDirection.Input)
        {
            return false;
        }
        
        if (output.laneCPs.Count != input.laneCPs.Count)
        {
            return false;
        }

        if (output.laneCPs.Count == 0)
        {
            return false;
        }
        

        // Only spacing is compared, not absolute positions: output lanes at x 0, 3, 6 and input
        // lanes at x 0, 3, 6.002 give spacings 3, 3 and 3, 3.002, which pass.
        var lastOutputPosition = output.laneCPs[0].transform.position;
        var lastInputPosition = input.laneCPs[0].transform.position;
        for (int i = 1; i < output.laneCPs.Count; i++)
        {
            var outp = output.laneCPs[i].transform.position;
            var inp = input.laneCPs[i].transform.position;

            var outVec = outp - lastOutputPosition;
            var inVec = inp - lastInputPosition;

            // The tolerance is 0.005 world units on each gap.
            if (!Approximately (outVec.magnitude, inVec.magnitude, 0.005f))
            {
                return false;
            }
            
            lastOutputPosition = outp;
            lastInputPosition = inp;
        }

        return true;
    }

    
    /// <summary>
    /// True when the absolute difference is strictly below margin: 1.000 and 1.004 with margin
    /// 0.005 pass, 1.000 and 1.005 do not.
    /// </summary>
    public static bool Approximately(float a, float b, float margin)
    {
        return a < b ? b-a < margin : a-b < margin;
    }
    
    
    
    /// <summary>
    /// Called on an output; drops any existing link on either side, stores the link on both points,
    /// then connects the alignment control points and each lane control point by matching index.
    /// </summary>
    public void ConnectTo(TrackRefConnectionPoint input, CurvyConnection.SyncMode syncMode, CurvyConnection.HeadingMode headingMode)
    {
        if (this.other != null)
        {
            Disconnect();            
        }

        if (input.other != null)
        {
            input.Disconnect();
        }

        // Both references are set before the spline links, so other here is already input.
        this.other = input;
        input.other = this;

        alignmentSplineCP.ConnectTo(other.alignmentSplineCP, headingMode, syncMode);

        for (int i = 0; i < laneCPs.Count; i++)
        {
            laneCPs[i].ConnectTo(other.laneCPs[i], headingMode, syncMode);            
        }
    }

    public bool HasConnection()
    {
        return this.other != null;
    }

    /// <summary>
    /// Only the output side unlinks the Curvy connections and clears both references; an input
    /// forwards the call to its output, so either end clears the whole link.
    /// </summary>
    public void Disconnect()
    {
        // Returns early when not connected, which also ends the forward from an input.
        if (other == null) return;


        if (direction == TrackConnectionDirection.Output)
        {
            if (alignmentSplineCP.Connection != null)
            {
                alignmentSplineCP.Connection.Disconnect();
            }

            for (int i = 0; i < laneCPs.Count; i++)
            {
                if (laneCPs[i].Connection != null)
                {
                    laneCPs[i].Connection.Disconnect();
                }
            }

            other.other = null;
            other = null;
        }
        else
        {
            other.Disconnect();
        }
    }

    /// <summary>
    /// Rotates each end control point to its spline's orientation at the start (0) for inputs or at
    /// the end (1) for outputs; unset points are skipped.
    /// </summary>
    public void OrientEndCPsToCurve()
    {
        float f = direction == TrackConnectionDirection.Input ? 0 : 1;
        
        if (alignmentSplineCP != null)
        {
            alignmentSplineCP.transform.rotation = alignmentSplineCP.Spline.GetOrientationFast(f);
        }
        
        for (int i = 0; i < laneCPs.Count; i++)
        {
            if (laneCPs[i] != null)
            {
                laneCPs[i].transform.rotation = laneCPs[i].Spline.GetOrientationFast(f);
            }
        }
    }
}

/// <summary>
/// Spline type used for alignment and lane splines, owned by a TrackRefBase and able to reach the
/// TrackBase instance through it.
/// </summary>
public class TrackRefSpline : SplineTBase<TrackRefBase>
{
    /// <summary>
    /// New splines are open, oriented by their control points, and use a granularity of 3.
    /// </summary>
    public static TrackRefSpline Create()
    {
        var clsCall = new GameObject ("TrackRefSpline", typeof(TrackRefSpline)).GetComponent<TrackRefSpline>();
        clsCall.Closed = false;
        clsCall.Orientation = CurvyOrientation.ControlPoints;
        clsCall.Granularity = 3;
        return clsCall;
    }

    /// <summary>
    /// Adds two control points, at the origin and 10 units along z, so the spline starts with a
    /// usable segment.
    /// </summary>
    public static TrackRefSpline CreateDefault()
    {
        var s = Create();
        s.Add(new Vector3(0,0,0), new Vector3(0,0,10));

        return s;
    }
    
    /// <summary>
    /// Copies the settings of takeOptionsFrom when it is a live object; otherwise the defaults from
    /// Create remain.
    /// </summary>
    public static TrackRefSpline Create(CurvySpline takeOptionsFrom)
    {
        TrackRefSpline _value = Create();
        if (takeOptionsFrom) { _value.CopyPropertiesFrom(takeOptionsFrom, true); }
        return _value;
    }

    public static TrackRefSpline Create(TrackRefSpline takeOptionsFrom)
    {
        // The cast picks the CurvySpline overload; without it the call would resolve back to this
        // overload.
        if (takeOptionsFrom) { return Create((CurvySpline)takeOptionsFrom); }
        return Create();
    }

    /// <summary>
    /// Returns the cached spline from the track instance only when this spline has an owner, that
    /// owner has a TrackBase, and that TrackBase reports an instance; otherwise null.
    /// </summary>
    public ICurvyBaked GetCachedFromTrack()
    {
        if (owner && owner.owner && owner.owner.HasInstance())
        {            
            return owner.owner.GetCachedSpline(this);
        }
        else
        {
            return null;
        }
    }

    public TrackRefBase GetTrackReference()
    {
        return owner;
    }
    
    /// <summary>
    /// Goes through the owning reference; returns null when the spline has no owner.
    /// </summary>
    public TrackBase GetTrackInstance()
    {
        if (owner)
        {
            return owner.owner;
        }

        return null;
    }
}
