#region

using UnityEngine;

#endregion

/// <summary>
///     Curvy baked interface
/// </summary>
public interface ICurvyBaked
{
    /// <summary>
    ///     Which orientation mode the Track is using
    /// </summary>
    CurvyOrientation Orientation { get; }

    /// <summary>
    ///     Track granularity in world units
    /// </summary>
    int Granularity { get; }

    /// <summary>
    ///     The number of control points that make up this Track Chunk
    /// </summary>
    int ControlPointCount { get; }

    /// <summary>
    ///     Count size of track precision points available on this Track Chunk
    /// </summary>
    int Count { get; }

    /// <summary>
    ///     Extra won't implement and provide empty implementation
    /// </summary>
    bool ShowControlPoints { get; set; }

    /// <summary>
    ///     Extra won't implement and provide empty implementation
    /// </summary>
    bool ShowApproximation { get; set; }

    /// <summary>
    ///     Extra won't implement and provide empty implementation
    /// </summary>
    bool ShowOrientation { get; set; }

    /// <summary>
    ///     Extra won't implement and provide empty implementation
    /// </summary>
    bool ShowTangents { get; set; }

    /// <summary>
    /// Chunk name
    /// </summary>
    string name { get; }

    /// <summary>
    /// Is this a straight line in world space.  If it is, we can safely project between worlds.
    /// </summary>
    bool IsStraightLine { get; }

    /// <summary>
    /// The known length of the entire Track Chunk
    /// </summary>
    float Length { get; }

    /// <summary>
    /// Get a Control Point position in world space
    /// </summary>
    /// <param name="cp">the CP internal index</param>
    /// <returns>Where the control point is in world space</returns>
    Vector3 GetControlPointPos(int cp);

    /// <summary>
    /// Get a Control Point rotation/forward in world space
    /// </summary>
    /// <param name="cp">the CP internal index</param>
    /// <returns>Direction of CP in world space</returns>
    Quaternion GetControlPointRot(int cp);

    /// <summary>
    /// Get the first control point position in world pace
    /// </summary>
    /// <returns>First CP position in World space</returns>
    Vector3 GetFirstControlPointPos();

    /// <summary>
    /// Get the first control point direction in world space
    /// </summary>
    /// <returns>First CP forward in World space</returns>
    Quaternion GetFirstControlPointRot();

    /// <summary>
    /// Get the last control point position in world pace
    /// </summary>
    /// <returns>Last CP position in World space</returns>
    Vector3 GetLastControlPointPos();

    /// <summary>
    /// Get the last control point direction in world space
    /// </summary>
    /// <returns>Last CP forward in World space</returns>
    Quaternion GetLastControlPointRot();

    /// <summary>
    /// This allows you to interpolate the position of a segment of track.
    /// </summary>
    /// <param name="cpId">CV spline segment Control Point index</param>
    /// <param name="localF">The percentage along the SS Segment from the [cpId] to [cpId+1] in world space</param>
    /// <returns>A World Space position for the track segment</returns>
    Vector3 InterpolateLocal(int cpId, float localF);

    /// <summary>
    /// This converts a global track percentage of distance travelled to a specific Control point.
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <param name="localF">The percentage along the segment we're on between control points</param>
    /// <returns>Control Point ID for a given TF</returns>
    int TFToSegment(float tf, out float localF);

    /// <summary>
    /// The visited index as a Vector3 for a track fraction.  World space.
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <returns>World space position for </returns>
    Vector3 Interpolate(float tf);

    /// <summary>
    /// This is an optimisation which retrieves a position on the track at a given tf, but uses different interpolation
    /// methods.
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <returns></returns>
    Vector3 InterpolateFast(float tf);

    /// <summary>
    /// This allows us the conversion from distance to TF.
    /// </summary>
    /// <param name="distance">How far down the track we are in world space</param>
    /// <returns>Track Fraction (percentage of distance, ie. 0-1.0)</returns>
    float DistanceToTF(float distance);

    /// <summary>
    ///   Converts a target track fraction (percentage of distance, 0-1.0) into a world-space distance travelled.w
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, 0-1.0)</param>
    /// <returns>World space distance from the start of the track chunk to the track fraction</returns>
    float TFToDistance(float tf);

    /// <summary>
    ///  This returns the track forward as a Vector3 in world space.
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <returns>World space forward direction for the given TF</returns>
    Vector3 GetTangentFast(float tf);

    /// <summary>
    ///   Returns rotational information for the given track segment at a specified TF
    ///   If we have a valid track normal, track will initially base the direction and calculated normal off that, otherwise
    ///   we will calculate the orientation up based on a minimum axis
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <returns>World space rotation for the given TF</returns>
    Quaternion GetOrientationFast(float tf);

    /// <summary>
    ///   Returns the track positional up axis as World space for a given TF.
    /// </summary>
    /// <param name="tf">Track fraction (percentage of distance, ie. 0-1.0)</param>
    /// <returns>World space up positional direction for the given TF</returns>
    Vector3 GetOrientationUpFast(float tf);

    ///<summary>
    /// This calculates the nearest point TF CatMulRom
    ///</summary><returns>Physical track progress of how far the target 'p' position is away from the Track Chunks /w clamped/notrimming/
    ///</returns>
    float GetNearestPointTFCatmulRom(UnityEngine.Vector3 p);

    /// <summary>
    ///Calculates the nearest approximation point to the original spline point to the target world space position (usually Miderel's object)
    ///</summary><returns>
    ///Track approximation position on the track chunk closest to the target position
    ///</returns>
    Vector3 GetNearestPointOnApproximation(Vector3 p, out float approxTf);

    /// <summary>
    /// Find us the NCP as Vector3 /\ first clamped then picked from the given 'p' point
    /// </summary>
    float GetNearestPointTFCatmulRom(UnityEngine.Vector3 p, out Vector3 approximationPosition);

    /// <summary>
    /// Takes an explicit matrix rather than a Transform, so the same baked data can be bounded
    /// under any placement.
    /// </summary>
    Bounds GetBounds(Matrix4x4 transform);

    /// <summary>
    /// Gizmo drawing for editor display; selected lets the drawing differ when chosen, and samples
    /// defaults to -1 so callers may leave it out.
    /// </summary>
    void DrawGizmos(bool selected, Color colSpline, int samples = -1);
}
