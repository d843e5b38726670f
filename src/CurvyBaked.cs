// A spline baked into samples (Granularity per segment) of position, tangent and
// up with their distances, so that track objects find points, orientations and distances along it fast. Baked from a
// Curvy spline through a transform, or from control points (Catmull-Rom through them, turning with their rotations).
// The tf of a point is its segment-uniform fraction, as Curvy's.
using UnityEngine;

/// <summary>
/// Every query reads the same four parallel sample arrays, which both constructors fill through
/// Allocate and then Measure. A tf maps linearly onto sample index, so tf 0.5 over 31 samples lands
/// on sample 15.
/// </summary>
public class CurvyBaked : ICurvyBaked
{
    private readonly string m_Name;
    private readonly CurvyOrientation m_Orientation;
    private readonly int m_Granularity;
    private readonly Vector3[] m_ControlPointPositions;
    private readonly Quaternion[] m_ControlPointRotations;
    /// <summary>
    /// Each segment gets Granularity samples, plus one shared end sample. m_Distances[i] is the
    /// summed chord length from sample 0 to sample i.
    /// </summary>
    private Vector3[] m_Points;
    private Vector3[] m_Tangents;
    private Vector3[] m_Ups;
    private float[] m_Distances;

    public CurvyBaked(CurvySpline source, Matrix4x4 transform, int granularity)
    {
        m_Name = source.name;
        m_Orientation = source.Orientation is CurvyOrientation ? (CurvyOrientation)source.Orientation : CurvyOrientation.Tangent;
        // A non-positive granularity falls back to the source's own, kept at least 1 so that
        // Segments never divides by zero.
        m_Granularity = granularity > 0 ? granularity : Mathf.Max(source.Granularity, 1);
        int lCount = source.ControlPointCount;
        m_ControlPointPositions = new Vector3[lCount];
        m_ControlPointRotations = new Quaternion[lCount];
        // The transform's rotation is applied to the control-point rotations and to every sampled
        // orientation, so tangents and ups turn with the positions it moves.
        Quaternion lRotation = transform.GetRotation();
        for (int i = 0; i < lCount; i++)
        {
            m_ControlPointPositions[i] = transform.MultiplyPoint(source.ControlPoints[i].Position);
            m_ControlPointRotations[i] = lRotation * source.ControlPoints[i].Transform.rotation;
        }
        Allocate(source.Count);
        for (int i = 0; i < m_Points.Length; i++)
        {
            // Samples are spaced evenly in the source's tf, not by distance, and the last sample
            // gets tf 1. With 31 samples, sample 10 asks the source for tf 1/3.
            float lTF = (float)i / (m_Points.Length - 1);
            Quaternion lOrientation = lRotation * source.GetOrientationFast(lTF);
            m_Points[i] = transform.MultiplyPoint(source.Interpolate(lTF));
            m_Tangents[i] = lOrientation * Vector3.forward;
            m_Ups[i] = lOrientation * Vector3.up;
        }
        // Measure must run after the points are set, because the distances are summed from them.
        Measure();
    }

    public CurvyBaked(Vector3[] controlPointPositions, Quaternion[] controlPointRotations, int granularity)
        : this(null, controlPointPositions, controlPointRotations, granularity)
    {
    }

    /// <summary>
    /// With null rotations the ups are carried along the curve by projection; otherwise they are
    /// slerped between the control-point rotations.
    /// </summary>
    protected CurvyBaked(string pName, Vector3[] pPositions, Quaternion[] pRotations, int pGranularity)
    {
        m_Name = pName;
        m_Orientation = pRotations != null ? CurvyOrientation.ControlPoints : CurvyOrientation.Tangent;
        m_Granularity = Mathf.Max(pGranularity, 1);
        m_ControlPointPositions = pPositions;
        m_ControlPointRotations = pRotations ?? new Quaternion[pPositions.Length];
        int lSegments = pPositions.Length - 1;
        Allocate(lSegments);
        // The up starts from the first control point's rotation, or from world up. In tangent mode
        // each sample's up is the previous sample's up with its tangent component removed, so it
        // turns only as much as the curve does.
        Vector3 lUp = pRotations != null ? pRotations[0] * Vector3.up : Vector3.up;
        for (int i = 0; i < m_Points.Length; i++)
        {
            // The min keeps the final sample on the last segment at fraction 1 instead of starting
            // a segment that does not exist. With granularity 10 and 3 segments, i 25 gives
            // segment 2 at 0.5, and i 30 gives segment 2 at 1.
            int lSegment = Mathf.Min(i / m_Granularity, Mathf.Max(lSegments - 1, 0));
            float lF = lSegments > 0 ? (float)(i - lSegment * m_Granularity) / m_Granularity : 0f;
            Vector3 lTangent = CatmullRom(lSegment, lF, true);
            lTangent.Normalize();
            lUp = pRotations != null ? Quaternion.Slerp(pRotations[lSegment], pRotations[Mathf.Min(lSegment + 1, lSegments)], lF) * Vector3.up : lUp - Vector3.Dot(lUp, lTangent) * lTangent;
            // Normalising restores unit length, which a tangent-mode up loses whenever its tangent
            // component is subtracted.
            lUp.Normalize();
            m_Points[i] = CatmullRom(lSegment, lF, false);
            m_Tangents[i] = lTangent;
            m_Ups[i] = lUp;
        }
        Measure();
    }

    public CurvyOrientation Orientation
    {
        get { return m_Orientation; }
    }

    public int Granularity
    {
        get { return m_Granularity; }
    }

    public int ControlPointCount
    {
        get { return m_ControlPointPositions.Length; }
    }

    public int Count
    {
        get { return m_Points.Length; }
    }

    public bool ShowControlPoints { get; set; }
    public bool ShowApproximation { get; set; }
    public bool ShowOrientation { get; set; }
    public bool ShowTangents { get; set; }

    public string name
    {
        get { return m_Name; }
    }

    public virtual bool IsStraightLine
    {
        get { return false; }
    }

    /// <summary>
    /// This is the chord-summed length up to the last sample, not an exact arc length.
    /// </summary>
    public float Length
    {
        get { return m_Distances[m_Distances.Length - 1]; }
    }

    /// <summary>
    /// Recovers the segment count that Allocate used, since there are segments × granularity + 1
    /// samples: 31 samples at granularity 10 give 3.
    /// </summary>
    private int Segments
    {
        get { return (m_Points.Length - 1) / m_Granularity; }
    }

    #region Control points
    public Vector3 GetControlPointPos(int cp)
    {
        return m_ControlPointPositions[cp];
    }

    public Quaternion GetControlPointRot(int cp)
    {
        return m_ControlPointRotations[cp];
    }

    public Vector3 GetFirstControlPointPos()
    {
        return m_ControlPointPositions[0];
    }

    public Quaternion GetFirstControlPointRot()
    {
        return m_ControlPointRotations[0];
    }

    public Vector3 GetLastControlPointPos()
    {
        return m_ControlPointPositions[m_ControlPointPositions.Length - 1];
    }

    public Quaternion GetLastControlPointRot()
    {
        return m_ControlPointRotations[m_ControlPointRotations.Length - 1];
    }
    #endregion

    #region Along the spline
    /// <summary>
    /// Segment index plus local fraction, divided by the segment count, gives a tf: segment 1 at
    /// 0.5 out of 3 segments is tf 0.5.
    /// </summary>
    public Vector3 InterpolateLocal(int cpId, float localF)
    {
        return Interpolate((cpId + localF) / Segments);
    }

    /// <summary>
    /// tf 0.5 over 3 segments gives segment 1 with localF 0.5. tf 1 gives segment 2 with localF 1,
    /// not a segment 3.
    /// </summary>
    public int TFToSegment(float tf, out float localF)
    {
        float lF = Mathf.Clamp01(tf) * Segments;
        int lSegment = Mathf.Min((int)lF, Segments - 1);
        localF = lF - lSegment;
        return lSegment;
    }

    /// <summary>
    /// Both names read the baked samples linearly; neither evaluates the curve again.
    /// </summary>
    public Vector3 Interpolate(float tf)
    {
        return InterpolateFast(tf);
    }

    public Vector3 InterpolateFast(float tf)
    {
        float lF;
        int i = Sample(tf, out lF);
        return Vector3.Lerp(m_Points[i], m_Points[i + 1], lF);
    }

    /// <summary>
    /// Binary search keeps m_Distances[lLow] ≤ distance &lt; m_Distances[lHigh], then interpolates
    /// linearly within that pair. With distances 0, 2, 5, 9 and distance 6, the search ends on pair
    /// 2–3, giving (2 + 1/4) / 3 = 0.75.
    /// </summary>
    public float DistanceToTF(float distance)
    {
        int lLow = 0;
        int lHigh = m_Distances.Length - 1;
        // Distances outside the measured length clamp to 0 and 1, and a single sample can only
        // give 0.
        if (distance <= 0f || lHigh == 0)
        {
            return 0f;
        }
        if (distance >= m_Distances[lHigh])
        {
            return 1f;
        }
        while (lHigh - lLow > 1)
        {
            int lMiddle = (lLow + lHigh) / 2;
            if (m_Distances[lMiddle] <= distance)
            {
                lLow = lMiddle;
            }
            else
            {
                lHigh = lMiddle;
            }
        }
        // A zero span, from two samples at one spot, takes the lower sample instead of dividing by
        // zero.
        float lSpan = m_Distances[lHigh] - m_Distances[lLow];
        return (lLow + (lSpan > 0f ? (distance - m_Distances[lLow]) / lSpan : 0f)) / (m_Distances.Length - 1);
    }

    /// <summary>
    /// Reads the same linear pieces that DistanceToTF inverts.
    /// </summary>
    public float TFToDistance(float tf)
    {
        float lF;
        int i = Sample(tf, out lF);
        return Mathf.Lerp(m_Distances[i], m_Distances[i + 1], lF);
    }

    public Vector3 GetTangentFast(float tf)
    {
        float lF;
        int i = Sample(tf, out lF);
        // A lerp between samples that differ in direction comes out shorter than unit length, so
        // the result is renormalised.
        Vector3 lTangent = Vector3.Lerp(m_Tangents[i], m_Tangents[i + 1], lF);
        lTangent.Normalize();
        return lTangent;
    }

    public Quaternion GetOrientationFast(float tf)
    {
        // Built from the interpolated tangent and up, so it matches the baked values only at the
        // samples. LookRotation bends the up to be perpendicular to the tangent.
        return Quaternion.LookRotation(GetTangentFast(tf), GetOrientationUpFast(tf));
    }

    public Vector3 GetOrientationUpFast(float tf)
    {
        float lF;
        int i = Sample(tf, out lF);
        Vector3 lUp = Vector3.Lerp(m_Ups[i], m_Ups[i + 1], lF);
        lUp.Normalize();
        return lUp;
    }
    #endregion

    #region Nearest point
    public float GetNearestPointTFCatmulRom(Vector3 p)
    {
        float lTF;
        GetNearestPointOnApproximation(p, out lTF);
        return lTF;
    }

    public float GetNearestPointTFCatmulRom(Vector3 p, out Vector3 approximationPosition)
    {
        float lTF;
        approximationPosition = GetNearestPointOnApproximation(p, out lTF);
        return lTF;
    }

    /// <summary>
    /// Projects p onto every chord between neighbouring samples, clamps it to the chord, and keeps
    /// the closest point by squared distance. A tie keeps the earlier chord. The tf is
    /// sample-uniform: the midpoint of chord 15 of 31 samples gives 15.5 / 30.
    /// </summary>
    public Vector3 GetNearestPointOnApproximation(Vector3 p, out float approxTf)
    {
        Vector3 lBest = m_Points[0];
        float lBestDistance = float.MaxValue;
        approxTf = 0f;
        for (int i = 0; i < m_Points.Length - 1; i++)
        {
            Vector3 lStep = m_Points[i + 1] - m_Points[i];
            float lLength = lStep.sqrMagnitude;
            // A zero-length chord reduces to its first point.
            float lF = lLength > 0f ? Mathf.Clamp01(Vector3.Dot(p - m_Points[i], lStep) / lLength) : 0f;
            Vector3 lPoint = m_Points[i] + lStep * lF;
            float lDistance = (p - lPoint).sqrMagnitude;
            if (lDistance < lBestDistance)
            {
                lBestDistance = lDistance;
                lBest = lPoint;
                approxTf = (i + lF) / (m_Points.Length - 1);
            }
        }
        return lBest;
    }
    #endregion

    public Bounds GetBounds(Matrix4x4 transform)
    {
        // Starting from the first point with zero size keeps the origin out of the bounds, which a
        // default Bounds would include.
        Bounds lBounds = new Bounds(transform.MultiplyPoint(m_Points[0]), Vector3.zero);
        foreach (Vector3 lPoint in m_Points)
        {
            lBounds.Encapsulate(transform.MultiplyPoint(lPoint));
        }
        return lBounds;
    }

    public void DrawGizmos(bool selected, Color colSpline, int samples = -1)
    {
        Gizmos.color = colSpline;
        // samples thins the drawn polyline: 31 samples asked for 10 steps by 3, drawing 0 to 3, 3
        // to 6, and so on up to 30.
        int lStep = samples > 0 ? Mathf.Max(1, (m_Points.Length - 1) / samples) : 1;
        for (int i = lStep; i < m_Points.Length; i += lStep)
        {
            Gizmos.DrawLine(m_Points[i - lStep], m_Points[i]);
        }
    }

    private void Allocate(int pSegments)
    {
        // At least one segment is allocated, so even a single control point gets granularity + 1
        // samples, and every pair lookup has an i + 1.
        int lCount = Mathf.Max(pSegments, 1) * m_Granularity + 1;
        m_Points = new Vector3[lCount];
        m_Tangents = new Vector3[lCount];
        m_Ups = new Vector3[lCount];
        m_Distances = new float[lCount];
    }

    private void Measure()
    {
        // m_Distances[0] stays 0 from allocation.
        for (int i = 1; i < m_Points.Length; i++)
        {
            m_Distances[i] = m_Distances[i - 1] + Vector3.Distance(m_Points[i - 1], m_Points[i]);
        }
    }

    // The sample before tf, and the fraction from it to the next.
    private int Sample(float pTF, out float pFraction)
    {
        // The min leaves tf 1 on the last pair at fraction 1, which keeps i + 1 in range: with 31
        // samples, tf 1 gives pair 29 with fraction 1.
        float lSample = Mathf.Clamp01(pTF) * (m_Points.Length - 1);
        int i = Mathf.Min((int)lSample, m_Points.Length - 2);
        pFraction = lSample - i;
        return i;
    }

    // The position (or derivative) at localF of a segment of an open Catmull-Rom spline through the control points.
    private Vector3 CatmullRom(int pSegment, float pF, bool pTangent)
    {
        Vector3[] lPoints = m_ControlPointPositions;
        int lLast = lPoints.Length - 1;
        Vector3 p1 = lPoints[Mathf.Min(pSegment, lLast)];
        Vector3 p2 = lPoints[Mathf.Min(pSegment + 1, lLast)];
        // Past either end, the missing neighbour is mirrored through the end point (p0 = 2·p1 −
        // p2), so the end segments need no extra control points.
        Vector3 p0 = pSegment > 0 ? lPoints[pSegment - 1] : 2f * p1 - p2;
        Vector3 p3 = pSegment + 2 <= lLast ? lPoints[pSegment + 2] : 2f * p2 - p1;
        // These are the coefficients of the cubic in pF. At pF 0 the position is p1, and at pF 1
        // the terms sum to p2, so neighbouring segments meet at the control points. The tangent
        // branch is the derivative and is not normalised.
        Vector3 c1 = 0.5f * (p2 - p0);
        Vector3 c2 = p0 - 2.5f * p1 + 2f * p2 - 0.5f * p3;
        Vector3 c3 = 0.5f * (3f * (p1 - p2) + p3 - p0);
        return pTangent ? c1 + 2f * pF * c2 + 3f * pF * pF * c3 : p1 + pF * (c1 + pF * (c2 + pF * c3));
    }
}
