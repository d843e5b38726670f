// Walks a distance along a track's spline and on through the splines
// connected at its ends, and reads the offset curves of a lane walker.
using UnityEngine;

public static class TrackSplineWalker
{
    // Walks pDelta (forward when positive) from pDistance along pSpline; returns what is left of pDelta past the last
    // connected spline (zero when the walk ends on a spline).
    public static float WalkSpline(TrackRefSpline pSpline, float pDistance, float pDelta, out TrackRefSpline pOutSpline, out float pOutDistance)
    {
        TrackRefSpline lSpline = pSpline;
        // Example: pDistance 8, pDelta 5, length 10 and nothing joined past the end give distance
        // 10 and return 3.
        float lDistance = pDistance + pDelta;
        while (lSpline != null)
        {
            float lLength = lSpline.Length;
            CurvySplineSegment lNext = null;
            if (lDistance > lLength)
            {
                lNext = Connected(lSpline.ControlPoints[lSpline.ControlPointCount - 1]);
                if (lNext == null || !(lNext.Spline is TrackRefSpline))
                {
                    pOutSpline = lSpline;
                    pOutDistance = lLength;
                    return lDistance - lLength;
                }
                // Forward overflow carries into the next spline; going back, the negative rest is
                // added to the entry distance.
                lDistance -= lLength;
            }
            else if (lDistance < 0f)
            {
                lNext = Connected(lSpline.ControlPoints[0]);
                if (lNext == null || !(lNext.Spline is TrackRefSpline))
                {
                    pOutSpline = lSpline;
                    pOutDistance = 0f;
                    return lDistance;
                }
            }
            // Reached without a next spline only when lDistance already lies on this spline, which
            // ends the walk.
            if (lNext == null || !(lNext.Spline is TrackRefSpline))
            {
                break;
            }
            TrackRefSpline lNextSpline = (TrackRefSpline)lNext.Spline;
            float lEntry = lNextSpline.TFToDistance(lNextSpline.SegmentToTF(lNext));
            lDistance += lEntry;
            lSpline = lNextSpline;
        }
        pOutSpline = lSpline;
        // A null pSpline skips the loop and gives a null spline at distance 0.
        pOutDistance = Mathf.Clamp(lDistance, 0f, lSpline != null ? lSpline.Length : 0f);
        return 0f;
    }

    // The offset (x across, y up) of the curves at pTravel, held at pMaxDistance when pCapped, and the turn of the path
    // that they draw.
    public static void GetCurvePosRot(AnimationCurve pCurveX, AnimationCurve pCurveY, float pTravel, float pMaxDistance, bool pCapped, out Vector2 pPosition, out Quaternion pRotation)
    {
        const float kStep = 0.1f;
        float lTravel = pCapped ? Mathf.Min(pTravel, pMaxDistance) : pTravel;
        pPosition = new Vector2(pCurveX.Evaluate(lTravel), pCurveY.Evaluate(lTravel));
        // Sampled kStep past lTravel, even past a cap; flat curves give (0, 0, kStep) and so no
        // turn.
        Vector3 lAhead = new Vector3(pCurveX.Evaluate(lTravel + kStep) - pPosition.x, pCurveY.Evaluate(lTravel + kStep) - pPosition.y, kStep);
        pRotation = Quaternion.LookRotation(lAhead);
    }

    // The control point of another spline that a spline's end point joins.
    private static CurvySplineSegment Connected(CurvySplineSegment pPoint)
    {
        if (pPoint.Connection != null)
        {
            return pPoint.Connection.GetCounterpart(pPoint);
        }
        return pPoint.ConnectedBy.Count > 0 ? pPoint.ConnectedBy[0] : null;
    }
}
