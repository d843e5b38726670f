// Replacement for CurvySpline (Curvy splines): a curve through the world positions of its child control points, by
// tf (0..1, each segment an equal share) and by distance. Linear interpolation is linear, any other is Catmull-Rom
// (the callers set no handles or TCB values), with mirrored end neighbours. A refresh samples each segment
// Granularity times; the length, the distances and the Fast calls read those samples.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : CurvySplineBase
{
    public enum GizmoVisibility
    {
        Never,
        OnlySelected,
        Always
    }

    // The enums of these settings (CurvyInterpolation, CurvyOrientation, CurvyInitialUpDefinition, CurvyOrientationSwirl)
    // are the project's own, which this assembly cannot see: the settings hold them as Enum, and null is Curvy's default.
    // Interpolation: "Linear" or else Catmull-Rom.
    public Enum Interpolation;
    public bool Closed;
    public int Granularity = 20;
    // Orientation: with "ControlPoints" the up vector turns from each point's rotation to the next's; otherwise it is carried along the curve from the first point's.
    public Enum Orientation;
    // When set, a change of the control points refreshes the spline at the next update.
    public bool AutoRefresh = true;
    // Keeps the samples when the spline is disabled.
    public bool skipDeinitialiseOnDisable;

    // Held only.
    public bool AutoEndTangents = true;
    public bool SetControlPointRotation;
    public Enum InitialUpVector;
    public Enum Swirl;
    public float SwirlTurns;
    public int UserValueSize;
    public bool AutoRefreshLength = true;
    public bool AutoRefreshOrientation = true;
    public GizmoVisibility ShowGizmos;
    public bool ShowApproximation;
    public bool ShowOrientation;
    public bool ShowTangents;
    public bool ShowControlPoints;
    public bool ShowConnections;

    public event Action<CurvySplineBase> OnRefresh;

    private readonly List<CurvySplineSegment> m_ControlPoints = new List<CurvySplineSegment>();
    private readonly List<Vector3> m_RefreshedPositions = new List<Vector3>();
    private readonly List<Quaternion> m_RefreshedRotations = new List<Quaternion>();
    private bool m_Initialized;
    private float m_Length;

    public Transform Transform
    {
        get { return transform; }
    }

    public bool IsInitialized
    {
        get { return m_Initialized; }
    }

    // The child control points in order. The list is only rebuilt when the children changed, so a caller's loop over it stays valid.
    public List<CurvySplineSegment> ControlPoints
    {
        get
        {
            int lIndex = 0;
            bool lChanged = false;
            foreach (Transform lChild in transform)
            {
                CurvySplineSegment lPoint = lChild.GetComponent<CurvySplineSegment>();
                if (lPoint != null)
                {
                    lChanged |= lIndex >= m_ControlPoints.Count || !ReferenceEquals(m_ControlPoints[lIndex], lPoint);
                    lIndex++;
                }
            }
            if (lChanged || lIndex != m_ControlPoints.Count)
            {
                m_ControlPoints.Clear();
                foreach (Transform lChild in transform)
                {
                    CurvySplineSegment lPoint = lChild.GetComponent<CurvySplineSegment>();
                    if (lPoint != null)
                    {
                        m_ControlPoints.Add(lPoint);
                    }
                }
            }
            return m_ControlPoints;
        }
    }

    public int ControlPointCount
    {
        get { return ControlPoints.Count; }
    }

    // The number of segments.
    public int Count
    {
        get
        {
            int lPoints = ControlPointCount;
            return lPoints < 2 ? 0 : Closed ? lPoints : lPoints - 1;
        }
    }

    // The segment that starts at control point idx.
    public CurvySplineSegment this[int idx]
    {
        get { return ControlPoints[idx]; }
    }

    public float Length
    {
        get
        {
            Initialize();
            return m_Length;
        }
    }

    // Adds a control point after insertAfter (at the end when null), where that point is.
    public CurvySplineSegment Add(CurvySplineSegment insertAfter, bool refresh)
    {
        List<CurvySplineSegment> lPoints = ControlPoints;
        CurvySplineSegment lFollowed = insertAfter != null ? insertAfter : lPoints.Count > 0 ? lPoints[lPoints.Count - 1] : null;
        GameObject lObject = new GameObject("CP");
        lObject.transform.SetParent(transform, false);
        if (lFollowed != null)
        {
            lObject.transform.position = lFollowed.Position;
            transform.m_Children.Remove(lObject.transform);
            transform.m_Children.Insert(transform.m_Children.IndexOf(lFollowed.transform) + 1, lObject.transform);
        }
        CurvySplineSegment lPoint = lObject.AddComponent<CurvySplineSegment>();
        Changed(refresh);
        return lPoint;
    }

    // Adds control points at the given positions, relative to the spline.
    public void Add(params Vector3[] controlPoints)
    {
        foreach (Vector3 lPosition in controlPoints)
        {
            Add(null, false).transform.localPosition = lPosition;
        }
    }

    public void Delete(CurvySplineSegment controlPoint, bool refresh)
    {
        controlPoint.ClearConnections();
        DestroyImmediate(controlPoint.gameObject);
        Changed(refresh);
    }

    public void Clear()
    {
        foreach (CurvySplineSegment lPoint in ControlPoints.ToArray())
        {
            Delete(lPoint, false);
        }
    }

    private void Changed(bool pRefresh)
    {
        if (pRefresh)
        {
            RefreshImmediately();
        }
        else
        {
            m_Initialized = false;
        }
    }

    // Curvy refreshes at the next update; this does it at once.
    public void Refresh()
    {
        RefreshImmediately();
    }

    public void RefreshImmediately(bool refreshLength, bool refreshOrientation, bool skipIfInitialized)
    {
        if (!skipIfInitialized || !m_Initialized)
        {
            RefreshImmediately();
        }
    }

    // Samples every segment: positions, unit tangents, up vectors and the distance from the start.
    public void RefreshImmediately()
    {
        List<CurvySplineSegment> lPoints = ControlPoints;
        int lSamples = Mathf.Max(Granularity, 1);
        float lDistance = 0f;
        Vector3 lUp = lPoints.Count > 0 ? lPoints[0].transform.up : Vector3.up;
        for (int lSegment = 0; lSegment < Count; lSegment++)
        {
            CurvySplineSegment lPoint = lPoints[lSegment];
            Quaternion lFrom = lPoint.transform.rotation;
            Quaternion lTo = lPoints[(lSegment + 1) % lPoints.Count].transform.rotation;
            lPoint.Approximation = new Vector3[lSamples + 1];
            lPoint.ApproximationT = new Vector3[lSamples + 1];
            lPoint.ApproximationUp = new Vector3[lSamples + 1];
            lPoint.m_Distances = new float[lSamples + 1];
            for (int i = 0; i <= lSamples; i++)
            {
                float lF = (float)i / lSamples;
                Vector3 lPosition = Point(lSegment, lF, false);
                Vector3 lTangent = Point(lSegment, lF, true);
                lTangent.Normalize();
                lUp = Is(Orientation, "ControlPoints") ? Quaternion.Slerp(lFrom, lTo, lF) * Vector3.up : lUp - Vector3.Dot(lUp, lTangent) * lTangent;
                lUp.Normalize();
                if (i > 0)
                {
                    lDistance += Vector3.Distance(lPoint.Approximation[i - 1], lPosition);
                }
                lPoint.Approximation[i] = lPosition;
                lPoint.ApproximationT[i] = lTangent;
                lPoint.ApproximationUp[i] = lUp;
                lPoint.m_Distances[i] = lDistance;
            }
        }
        m_Length = lDistance;
        m_RefreshedPositions.Clear();
        m_RefreshedRotations.Clear();
        foreach (CurvySplineSegment lPoint in lPoints)
        {
            m_RefreshedPositions.Add(lPoint.Position);
            m_RefreshedRotations.Add(lPoint.transform.rotation);
        }
        m_Initialized = true;
        OnRefresh?.Invoke(this);
    }

    private void Initialize()
    {
        if (!m_Initialized)
        {
            RefreshImmediately();
        }
    }

    private void Update()
    {
        if (!AutoRefresh || !m_Initialized)
        {
            return;
        }
        List<CurvySplineSegment> lPoints = ControlPoints;
        bool lMoved = lPoints.Count != m_RefreshedPositions.Count;
        for (int i = 0; i < lPoints.Count && !lMoved; i++)
        {
            lMoved = lPoints[i].Position != m_RefreshedPositions[i] || lPoints[i].transform.rotation != m_RefreshedRotations[i];
        }
        if (lMoved)
        {
            RefreshImmediately();
        }
    }

    private void OnDisable()
    {
        m_Initialized &= skipDeinitialiseOnDisable;
    }

    private static bool Is(Enum pSetting, string pValue)
    {
        return pSetting != null && pSetting.ToString() == pValue;
    }

    // The position (or the derivative) at localF of a segment, from the control points.
    private Vector3 Point(int pSegment, float pF, bool pTangent)
    {
        List<CurvySplineSegment> lPoints = ControlPoints;
        int lCount = lPoints.Count;
        Vector3 p1 = lPoints[pSegment].Position;
        Vector3 p2 = lPoints[(pSegment + 1) % lCount].Position;
        if (Is(Interpolation, "Linear"))
        {
            return pTangent ? p2 - p1 : Vector3.Lerp(p1, p2, pF);
        }
        Vector3 p0 = Closed ? lPoints[(pSegment + lCount - 1) % lCount].Position : pSegment > 0 ? lPoints[pSegment - 1].Position : 2f * p1 - p2;
        Vector3 p3 = Closed ? lPoints[(pSegment + 2) % lCount].Position : pSegment + 2 < lCount ? lPoints[pSegment + 2].Position : 2f * p2 - p1;
        Vector3 c1 = 0.5f * (p2 - p0);
        Vector3 c2 = p0 - 2.5f * p1 + 2f * p2 - 0.5f * p3;
        Vector3 c3 = 0.5f * (3f * (p1 - p2) + p3 - p0);
        return pTangent ? c1 + 2f * pF * c2 + 3f * pF * pF * c3 : p1 + pF * (c1 + pF * (c2 + pF * c3));
    }

    // The segment at tf, and the local f in it.
    private int Segment(float pTF, out float pLocalF)
    {
        float lF = Mathf.Clamp01(pTF) * Count;
        int lSegment = Mathf.Max(Mathf.Min((int)lF, Count - 1), 0);
        pLocalF = lF - lSegment;
        return lSegment;
    }

    // The samples around tf: the segment, the sample before tf and the fraction from it to the next.
    private CurvySplineSegment Sample(float pTF, out int pIndex, out float pFraction)
    {
        Initialize();
        CurvySplineSegment lPoint = this[Segment(pTF, out float lF)];
        float lSample = lF * (lPoint.Approximation.Length - 1);
        pIndex = Mathf.Min((int)lSample, lPoint.Approximation.Length - 2);
        pFraction = lSample - pIndex;
        return lPoint;
    }

    public Vector3 Interpolate(float tf)
    {
        int lSegment = Segment(tf, out float lF);
        return Point(lSegment, lF, false);
    }

    public Vector3 InterpolateFast(float tf)
    {
        CurvySplineSegment lPoint = Sample(tf, out int i, out float lF);
        return Vector3.Lerp(lPoint.Approximation[i], lPoint.Approximation[i + 1], lF);
    }

    public Quaternion GetOrientationFast(float tf)
    {
        CurvySplineSegment lPoint = Sample(tf, out int i, out float lF);
        return Quaternion.LookRotation(Vector3.Lerp(lPoint.ApproximationT[i], lPoint.ApproximationT[i + 1], lF), Vector3.Lerp(lPoint.ApproximationUp[i], lPoint.ApproximationUp[i + 1], lF));
    }

    public float TFToDistance(float tf)
    {
        CurvySplineSegment lPoint = Sample(tf, out int i, out float lF);
        return Mathf.Lerp(lPoint.m_Distances[i], lPoint.m_Distances[i + 1], lF);
    }

    public float DistanceToTF(float distance)
    {
        Initialize();
        int lCount = Count;
        for (int lSegment = 0; lSegment < lCount; lSegment++)
        {
            float[] d = this[lSegment].m_Distances;
            for (int i = 1; i < d.Length; i++)
            {
                if (distance <= d[i] || (i == d.Length - 1 && lSegment == lCount - 1))
                {
                    float lF = d[i] > d[i - 1] ? Mathf.Clamp01((distance - d[i - 1]) / (d[i] - d[i - 1])) : 0f;
                    return (lSegment + (i - 1 + lF) / (d.Length - 1)) / lCount;
                }
            }
        }
        return 0f;
    }

    // The tf where a control point's segment starts (1 for the end of an open spline).
    public float SegmentToTF(CurvySplineSegment segment)
    {
        return (float)segment.ControlPointIndex / Count;
    }
}
