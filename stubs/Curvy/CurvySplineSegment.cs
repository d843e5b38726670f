// Replacement for CurvySplineSegment (Curvy splines): a control point (a child of its spline) and the segment that starts at it, with its sampled approximation.
using System.Collections.Generic;
using UnityEngine;

public class CurvySplineSegment : MonoBehaviour
{
    // Samples of the segment at localF = i / Granularity (world space), written by the spline's refresh.
    public Vector3[] Approximation = new Vector3[0];
    public Vector3[] ApproximationT = new Vector3[0];
    public Vector3[] ApproximationUp = new Vector3[0];

    // Distance from the spline's start to each sample.
    internal float[] m_Distances = new float[0];

    [SerializeField]
    private CurvySplineSegment m_ConnectedTo;
    [SerializeField]
    private List<CurvySplineSegment> m_ConnectedBy = new List<CurvySplineSegment>();

    public CurvySpline Spline
    {
        get { return transform.parent == null ? null : transform.parent.GetComponent<CurvySpline>(); }
    }

    public Transform Transform
    {
        get { return transform; }
    }

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public int ControlPointIndex
    {
        get { return Spline.ControlPoints.IndexOf(this); }
    }

    public float LocalFToTF(float localF)
    {
        return (ControlPointIndex + localF) / Spline.Count;
    }

    // The connection that this point owns; null when it connects to nothing.
    public CurvyConnection Connection
    {
        get { return m_ConnectedTo == null ? null : new CurvyConnection(this, m_ConnectedTo); }
    }

    // The points whose connection leads here.
    public List<CurvySplineSegment> ConnectedBy
    {
        get { return m_ConnectedBy; }
    }

    // Heading and sync are not applied: the points stay where their callers put them.
    public void ConnectTo(CurvySplineSegment targetCP, CurvyConnection.HeadingMode heading, CurvyConnection.SyncMode sync)
    {
        Unlink();
        m_ConnectedTo = targetCP;
        targetCP.m_ConnectedBy.Add(this);
    }

    public void ClearConnections()
    {
        Unlink();
        foreach (CurvySplineSegment lOwner in m_ConnectedBy.ToArray())
        {
            lOwner.Unlink();
        }
    }

    internal void Unlink()
    {
        if (m_ConnectedTo != null)
        {
            m_ConnectedTo.m_ConnectedBy.Remove(this);
        }
        m_ConnectedTo = null;
    }
}
