using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The track's splines. AlignSpline bends a spline out of the end of one track spline and into the start of the next.
    public class AlignSplineTests : Player
    {
        [Fact]
        public void TheAlignedSplineLeavesAlongTheIncomingCurveAndMeetsTheOutgoingOne()
        {
            // The incoming curve's last leg runs from (0,0,10) to (10,0,20), which is 45 degrees
            // to the right of +z.
            CurvySpline lIncoming = Spline("In", new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 10f), new Vector3(10f, 0f, 20f));
            // The end point faces along the curve, as the track orients its end points.
            lIncoming.GetLastControlPoint().transform.rotation = lIncoming.GetOrientationFast(1f);
            CurvySpline lOutgoing = Spline("Out", new Vector3(40f, 0f, 60f), new Vector3(40f, 0f, 80f));
            // Two placeholder points; Align rebuilds the link, which ends with 6 control points.
            CurvySpline lLink = Spline("Link", Vector3.zero, Vector3.zero);

            // With 10 here, the link runs 10 units straight out of the incoming end and 10 units
            // straight into the outgoing start.
            AlignSpline.Align(lLink, lIncoming, lOutgoing, 10f);

            // The incoming curve ends heading 45 degrees to the right; the link starts there, on that heading.
            Vector3 lEnd = new Vector3(10f, 0f, 20f);
            // Unit heading, about (0.707, 0, 0.707).
            Vector3 lHeading = new Vector3(1f, 0f, 1f) / Mathf.Sqrt(2f);
            Assert.Equal(6, lLink.ControlPointCount);
            AssertNear(lEnd, lLink.Interpolate(0f));
            AssertNear(lEnd + 2.5f * lHeading, lLink.Interpolate(0.2f));
            AssertNear(lEnd + 10f * lHeading, lLink.Interpolate(0.4f));
            Vector3 lBetween = lLink.Interpolate(0.1f) - lEnd;
            // The offset at TF 0.1 must equal its own projection on the heading, so the link
            // leaves with no sideways drift.
            AssertNear(Vector3.Dot(lBetween, lHeading) * lHeading, lBetween);
            // It arrives straight at the start of the outgoing spline, and is longer than the straight line.
            AssertNear(new Vector3(40f, 0f, 50f), lLink.Interpolate(0.6f));
            AssertNear(new Vector3(40f, 0f, 60f), lLink.Interpolate(1f));
            // The straight line is a 30-40-50 triangle, so 50 units; the bend adds length but
            // stays under 60.
            Assert.InRange(lLink.Length, Vector3.Distance(lEnd, new Vector3(40f, 0f, 60f)), 60f);
            // TF to distance and back must give the same TF to 3 decimal places.
            Assert.Equal(0.4f, lLink.DistanceToTF(lLink.TFToDistance(0.4f)), 3);
        }

        private static CurvySpline Spline(string pName, params Vector3[] pPoints)
        {
            CurvySpline lSpline = new GameObject(pName).AddComponent<CurvySpline>();
            foreach (Vector3 lPoint in pPoints)
            {
                GameObject lControlPoint = new GameObject("CP", typeof(CurvySplineSegment));
                // Each point becomes a child of the spline, in the order given.
                lControlPoint.transform.SetParent(lSpline.transform);
                lControlPoint.transform.position = lPoint;
            }
            return lSpline;
        }

        private static void AssertNear(Vector3 pExpected, Vector3 pActual)
        {
            // Positions count as equal within 0.01 units.
            Assert.True(Vector3.Distance(pExpected, pActual) < 0.01f, "expected " + pExpected + ", got " + pActual);
        }
    }
}
