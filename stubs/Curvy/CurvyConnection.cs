// Replacement for CurvyConnection (Curvy splines): the link from a control point (its owner) to a control point of another spline.
public class CurvyConnection
{
    public enum HeadingMode
    {
        Sharp
    }

    public enum SyncMode
    {
        SyncPos
    }

    private readonly CurvySplineSegment m_Owner;

    internal CurvyConnection(CurvySplineSegment pOwner, CurvySplineSegment pOther)
    {
        m_Owner = pOwner;
        Other = pOther;
    }

    // The control point that the owner connects to.
    public CurvySplineSegment Other { get; }

    public CurvySplineSegment GetCounterpart(CurvySplineSegment controlPoint)
    {
        return controlPoint == m_Owner ? Other : m_Owner;
    }

    public void Disconnect()
    {
        m_Owner.Unlink();
    }
}
