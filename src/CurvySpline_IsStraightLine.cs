// Whether a spline's control points lie on the line from its first
// to its last point and keep one orientation, within a tolerance; such a spline is baked as a line.
using UnityEngine;

public static class CurvySpline_IsStraightLine
{
    /// <summary>
    /// Copies each control point's position and rotation out of the spline and tests them with the
    /// array overload.
    /// </summary>
    public static bool IsStraightLine(this CurvySpline spline, float tolerance)
    {
        int lCount = spline.ControlPointCount;
        Vector3[] lPositions = new Vector3[lCount];
        Quaternion[] lRotations = new Quaternion[lCount];
        for (int i = 0; i < lCount; i++)
        {
            lPositions[i] = spline.ControlPoints[i].Position;
            lRotations[i] = spline.ControlPoints[i].Transform.rotation;
        }
        return IsStraightLine(lPositions, lRotations, tolerance);
    }

    /// <summary>
    /// Each interior point is measured by its perpendicular distance from the line through the
    /// first point toward the last, so the two end points always pass. Fewer than two points is
    /// never a line. With start (0,0,0) and end (10,0,0), a point at (5,0.2,0) lies 0.2 off.
    /// </summary>
    public static bool IsStraightLine(Vector3[] positions, Quaternion[] rotations, float tolerance)
    {
        if (positions == null || positions.Length < 2)
        {
            return false;
        }
        Vector3 lStart = positions[0];
        Vector3 lDirection = positions[positions.Length - 1] - lStart;
        lDirection.Normalize();
        for (int i = 1; i < positions.Length - 1; i++)
        {
            Vector3 lOffset = positions[i] - lStart;
            if ((lOffset - lDirection * Vector3.Dot(lOffset, lDirection)).magnitude > tolerance)
            {
                return false;
            }
        }
        // Each rotation's forward and up unit vectors are compared with the first's by
        // straight-line distance, so a tolerance of 0.1 allows about 5.7 degrees. Null rotations
        // skip this check.
        for (int i = 1; rotations != null && i < rotations.Length; i++)
        {
            if (Vector3.Distance(rotations[i] * Vector3.forward, rotations[0] * Vector3.forward) > tolerance
                || Vector3.Distance(rotations[i] * Vector3.up, rotations[0] * Vector3.up) > tolerance)
            {
                return false;
            }
        }
        return true;
    }
}
