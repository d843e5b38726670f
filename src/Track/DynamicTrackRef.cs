/*
 * A track reference whose extent and lanes come from its connection points. The z positions of the
 * first input's and first output's alignment control points give the bounds, and the first input's
 * lane control points give the lanes. It accepts links to dynamic or static references and fails
 * validation when the alignment spline has too few child points. It also draws box outlines with
 * Gizmos and produces a DynamicTrack bound to itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DynamicTrackRef : TrackRefBase
{
    public static void Create()
    {
        TrackRefBase.Create<DynamicTrackRef>(nameof(DynamicTrackRef));
    }

    public float boundsMinZ { get { return inputs[0].alignmentSplineCP.Position.z; } }
    public float boundsMaxZ { get { return outputs[0].alignmentSplineCP.Position.z; } }
    /// <summary>
    /// Example: alignment points at z = 2 and z = 12 give a length of 10; the value is negative if
    /// the output lies behind the input.
    /// </summary>
    public float boundsLengthZ { get { return boundsMaxZ - boundsMinZ; } }

    public TrackRefSpline alignmentSpline
    {
        get
        {
            // The cast throws InvalidCastException if the spline is not a TrackRefSpline.
            return (TrackRefSpline)inputs[0].alignmentSplineCP.Spline;
        }
    }

    public int laneCount
    {
        get
        {
            return inputs[0].laneCPs.Count;
        }
    }

    public TrackRefSpline GetLane(int index)
    {
        return (TrackRefSpline)inputs[0].laneCPs[index].Spline;
    }

    /// <summary>
    /// Compares the spline with each lane from inputs[0].GetLane; -1 means it is not one of the
    /// first input's lanes.
    /// </summary>
    public int FindLaneId(TrackRefSpline spline)
    {
        for (int i = 0; i < laneCount; i++)
        {
            if (inputs[0].GetLane(i) == spline)
            {
                return i;
            }
        }
        return -1;
    }

    public override bool CanConnectToType(TrackRefBase target)
    {
        return target is DynamicTrackRef || target is StaticTrackRef;
    }
    
    public override bool ValidateSetupForReference(bool logErrors = true)
    {
        bool success = base.ValidateSetupForReference(logErrors);
        
        // Needs at least three child transforms under the alignment spline; the check is skipped
        // when the first input has no alignment control point.
        if(inputs[0].alignmentSplineCP != null && alignmentSpline.transform.childCount <= 2)
        {
            if (logErrors)
            {
                Debug.LogError("[TrackBuilder] Alignment spline is not detailed enough! Ideally, it should match the mesh for detail.");
            }
            success = false;
        }
        return success;
    }

    public void DrawBoundsLocal(Transform t, Bounds b)
    {
        // Builds the four bottom corners at b.min.y: bl0 (min x, min z), fl0 (max x, min z), fr0
        // (max x, max z) and br0 (min x, max z).
        Vector3 bl0 = new Vector3(0, b.min.y, 0), br0 = bl0, fl0 = bl0, fr0 = bl0;
        bl0.z = fl0.z = b.min.z;
        fr0.z = br0.z = b.max.z;
        bl0.x = br0.x = b.min.x;
        fl0.x = fr0.x = b.max.x;

        // Corners are converted through this object's transform here, and each line endpoint is
        // converted again through t below.
        bl0 = transform.TransformPoint(bl0);
        fl0 = transform.TransformPoint(fl0);
        fr0 = transform.TransformPoint(fr0);
        br0 = transform.TransformPoint(br0);

        // Bottom 
        Gizmos.DrawLine(t.TransformPoint(bl0), t.TransformPoint(fl0));
        Gizmos.DrawLine(t.TransformPoint(fl0), t.TransformPoint(fr0));
        Gizmos.DrawLine(t.TransformPoint(fr0), t.TransformPoint(br0));
        Gizmos.DrawLine(t.TransformPoint(br0), t.TransformPoint(bl0));

        // Verticals
        Vector3 offset = new Vector3(0, b.size.y, 0);
        // Adding b.size.y lifts each bottom corner to the top face; four bottom, four vertical and
        // four top lines outline the box.
        Gizmos.DrawLine(t.TransformPoint(bl0), t.TransformPoint(bl0 + offset));
        Gizmos.DrawLine(t.TransformPoint(fl0), t.TransformPoint(fl0 + offset));
        Gizmos.DrawLine(t.TransformPoint(fr0), t.TransformPoint(fr0 + offset));
        Gizmos.DrawLine(t.TransformPoint(br0), t.TransformPoint(br0 + offset));

        Gizmos.DrawLine(t.TransformPoint(bl0 + offset), t.TransformPoint(fl0 + offset));
        Gizmos.DrawLine(t.TransformPoint(fl0 + offset), t.TransformPoint(fr0 + offset));
        Gizmos.DrawLine(t.TransformPoint(fr0 + offset), t.TransformPoint(br0 + offset));
        Gizmos.DrawLine(t.TransformPoint(br0 + offset), t.TransformPoint(bl0 + offset));
    }

    public void DrawBoundsWorld(Bounds b)
    {
        // Draws the same box as DrawBoundsLocal, but uses the corners as world positions with no
        // transform applied.
        Vector3 bl0 = new Vector3(0, b.min.y, 0), br0 = bl0, fl0 = bl0, fr0 = bl0;
        bl0.z = fl0.z = b.min.z;
        fr0.z = br0.z = b.max.z;
        bl0.x = br0.x = b.min.x;
        fl0.x = fr0.x = b.max.x;

        // Bottom 
        Gizmos.DrawLine(bl0, fl0);
        Gizmos.DrawLine(fl0, fr0);
        Gizmos.DrawLine(fr0, br0);
        Gizmos.DrawLine(br0, bl0);

        // Verticals
        Vector3 offset = new Vector3(0, b.size.y, 0);
        Gizmos.DrawLine(bl0, bl0 + offset);
        Gizmos.DrawLine(fl0, fl0 + offset);
        Gizmos.DrawLine(fr0, fr0 + offset);
        Gizmos.DrawLine(br0, br0 + offset);

        Gizmos.DrawLine(bl0 + offset, fl0 + offset);
        Gizmos.DrawLine(fl0 + offset, fr0 + offset);
        Gizmos.DrawLine(fr0 + offset, br0 + offset);
        Gizmos.DrawLine(br0 + offset, bl0 + offset);
    }

    public override TrackBase CreateTrackPiece()
    {
        DynamicTrack newTrack = DynamicTrack.Create();
        // The new piece is bound to this reference before it is returned.
        newTrack.SetReference(this);
        return newTrack;
    }
}
