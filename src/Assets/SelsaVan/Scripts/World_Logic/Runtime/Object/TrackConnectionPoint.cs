/*
 * Scene marker for one input or output of a track. Its lane count and spline lookups all come from
 * parentTrack.instance.GetConnections(direction)[connectionId], so parentTrack, direction and
 * connectionId must be set, as Setup does, before those calls. ConnectTo and Disconnect keep the
 * other link symmetric between two points.
 */
using UnityEngine;


public class TrackConnectionPoint : MonoBehaviour
{
    public TrackBase parentTrack;
    [SerializeField]
    [HideInInspector]
    private int _connectionId;
    /// <summary>
    /// Read-only to callers; change it through SetConnectionId so that the object name stays in
    /// step.
    /// </summary>
    public int connectionId { get { return _connectionId; } }
    public TrackConnectionPoint other;

    public TrackConnectionDirection direction;

    public int laneCount { get { 
            return GetRefConnectionPoint().laneCount; } }

    public TrackRefSpline GetAlignSplineSpline(){
        return (TrackRefSpline)GetRefConnectionPoint().alignmentSplineCP.Spline;
    }

    public TrackRefSpline GetLaneSpline(int laneIndex)
    {
        return (TrackRefSpline)GetRefConnectionPoint().laneCPs[laneIndex].Spline;
    }

    public TrackRefConnectionPoint GetRefConnectionPoint(){
        return parentTrack.instance.GetConnections(direction)[connectionId];
    }

    public void Setup(TrackBase parentTrack, TrackConnectionDirection direction, int connectionId){
        this.parentTrack = parentTrack;
        this.direction = direction;
        
        SetConnectionId(connectionId);
    }

    public void SetConnectionId(int id){
        _connectionId = id;
        UpdateName();
    }

    public void UpdateName(){
        // For example, an output with id 2 is named "Output 2".
        name = (direction == TrackConnectionDirection.Input ? "Input" : "Output") + " " + connectionId;
    }

    /// <summary>
    /// Sets both sides so that each point refers to the other.
    /// </summary>
    public void ConnectTo(TrackConnectionPoint other){
        this.other = other;
        other.other = this;
    }

    public void UpdatePosition(){
        var refConnectionPoint = parentTrack.instance.GetConnections(direction)[connectionId];
        // Moves only this marker to the alignment spline's control point; rotation is left
        // untouched.
        transform.position = refConnectionPoint.alignmentSplineCP.Position;
    }

    public void Disconnect(){
        if (HasConnection()){
            other.other = null;
            other = null;
        }
    }

    public bool HasConnection(){
        return other != null;
    }
}
