using Curvy;
using Curvy.Generator;
using Curvy.Controller;
using UnityEngine;

/// <summary>
/// Stores a template explaining how a lane works and keeping track of its state in the world.
/// </summary>
public class TrackLane {

    private TrackRefSpline _lane;
    /// <summary>
    /// A new lane refreshes the cached baked spline, and assigning the same lane skips the lookup.
    /// laneBaked is null while lane is null.
    /// </summary>
    public TrackRefSpline lane { get { return this._lane; } set {
            if (this._lane != value) {
                this._lane = value;

                if (_lane != null) {
                    _laneBaked = _lane.owner.owner.GetCachedSpline(this._lane);
                    
                } else {
                    _laneBaked = null;
                }
            } } }

    private ICurvyBaked _laneBaked;

    public ICurvyBaked laneBaked { get { return _laneBaked; } }

    /// <summary>
    /// TF along the lane, normally 0..1. It is held at 1 when the end is reached with no successor.
    /// </summary>
    public float lanePosition = 0.0f;

    public float laneStartingPosition = 0.0f;

    public TrackRefSpline nextLane = null;

    public float nextLaneStartingPosition = 0.0f;

    /// <summary>
    /// Advance long the lane by the given distance.
    /// If reach end of lane without another lane connected, will stop at the end of the lane. If a
    /// new lane is connected during transit it will be automatically entered.
    /// </summary>
    /// <param name="distance"></param>
    public void AdvancePosition(float distance) {
        
        // Works in distance, converting TF to distance and back, so movement follows arc length
        // rather than TF.
        float currentDistance = laneBaked.TFToDistance(lanePosition);

        //reached end
        if (currentDistance + distance > lane.Length) {

            //get next connected lane
            if (nextLane == null)
                GetConnectedLane();

            if (nextLane != null) {

                // Carries the remainder into the next lane: at 90 on a 100-long lane, advancing 25
                // carries 15. The recursion handles several short lanes in one call.
                distance -= lane.Length - currentDistance;

                lane = nextLane;
                lanePosition = nextLaneStartingPosition;

                nextLane = null;
                
                AdvancePosition(distance);
            } else {
                lanePosition = 1.0f;
            }
            
        } else {
            currentDistance += distance;

            lanePosition = laneBaked.DistanceToTF(currentDistance);
        }
    }

    /// <summary>
    /// Given the position, try to deduce closes lane position. Will only hop lanes if necessary.
    /// </summary>
    /// <param name="position"></param>
    public void UpdateClosestPosition(Vector3 position) {

        if (lane != null && lane.IsInitialized) {
            // Looks up the successor again when none is known or it points back to this lane.
            if (nextLane == null || nextLane == lane)
                GetConnectedLane();


            lanePosition = FindClosestLanePosition(position);

            // A value above 1 means the next lane was closer. The excess is TF on that lane,
            // shifted by its start: 1.3 with start 0.2 becomes 0.5.
            if (lanePosition > 1.0f) {
                //delegate lane handle to new lane
                lane = nextLane;
                lanePosition--;

                lanePosition += nextLaneStartingPosition;

                // The lane changed, so the successor must be found for the new lane.
                GetConnectedLane();
            }
        }
    }
    
    /// <summary>
    /// Get the world space position of this track
    /// </summary>
    /// <returns></returns>
    public Vector3 GetPosition(float lookAhead = 0.0f) {
        if (!lane.IsInitialized)
            lane.RefreshImmediately();

        // lookAhead is a distance, turned into TF by lane length: 10 units on a 200-long lane adds
        // 0.05.
        float t = this.lanePosition + lookAhead / lane.Length;

        if (t > 1.0f) {
            if (this.nextLane == null)
                GetConnectedLane();

            if (this.nextLane != null) {
                t -= 1;
                // Rescales the overflow from this lane's TF to the next lane's by their length
                // ratio.
                t = t * lane.Length / this.nextLane.Length;
                return this.nextLane.owner.owner.GetCachedSpline(this.nextLane).Interpolate(t + this.nextLaneStartingPosition);
            }

            t = 1f;
        }

        return this.laneBaked.Interpolate(t);
    }

    public Vector3 GetTangent() {
        if (lane != null) {
            return laneBaked.GetTangentFast(lanePosition);
        } else {
            return Vector3.zero;
        }
    }

    public Quaternion GetOrientation() {
        if (lane != null) {
            return laneBaked.GetOrientationFast(lanePosition);
        } else {
            return Quaternion.identity;
        }
    }

    public TrackBase GetTrack() {
        return lane.owner.owner;
    }

    public TrackNode GetTrackNode() {
        return lane.owner.owner.parentNode;
    }

    /// <summary>
    /// The successor comes from the connection on the lane's last control point. With no control
    /// points or no connection, nextLane is left as it was.
    /// </summary>
    private void GetConnectedLane() {
        if (lane.ControlPoints != null && lane.ControlPoints.Count > 0) {
            //find next spline
            var lastControlPoint = lane.ControlPoints[lane.ControlPoints.Count - 1];
            CurvyConnection connection = lastControlPoint.Connection;
            if (connection != null) {
                var connectedPoint = connection.Other;
                this.nextLane = (TrackRefSpline)connectedPoint.Spline;
                this.nextLaneStartingPosition = nextLane.SegmentToTF(connectedPoint);
            }
        }
    }

    /// <summary>
    /// find closest position on lane.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private float FindClosestLanePosition(Vector3 position) {

        var closestLanePos = laneBaked.GetNearestPointTFCatmulRom(position);

        if (nextLane == null) {
            return closestLanePos;
        }
        
        // If the next lane is joined partway along (start above 0) and the nearest point is not at
        // this lane's end, it stays on this lane without comparing.
        if (nextLaneStartingPosition > 0 && closestLanePos < 1.0f) {
            return closestLanePos;
        }

        if (!nextLane.IsInitialized) {
            nextLane.RefreshImmediately();
        }
        var nextLaneBaked = nextLane.owner.owner.GetCachedSpline(nextLane);
        var closestNextLanePos = nextLaneBaked.GetNearestPointTFCatmulRom(position);

        Vector3 foundPos = laneBaked.InterpolateFast(closestLanePos);
        Vector3 foundPos2 = nextLane.InterpolateFast(closestNextLanePos);

        var dist1Sqr = (foundPos - position).sqrMagnitude;
        var dist2Sqr = (foundPos2 - position).sqrMagnitude;

        if (dist1Sqr < dist2Sqr) {
            return closestLanePos;
        } else {
            // Encodes a next-lane hit as 1 plus its TF, so the caller can tell which lane won.
            return 1.0f + closestNextLanePos;
        }
    }
}
