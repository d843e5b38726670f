/*
 * Makes one spline's control points match another's in count and local transform, then refreshes
 * the target only if anything changed.
 */
using UnityEngine;

public static class CurvySpline_CopyControlPoints
{
	public static void CopyControlPointsFrom(this CurvySpline target, CurvySpline from)
	{
		var changed = false;
		
		// Each pass relies on Add raising ControlPointCount, otherwise this loop never ends.
		while (target.ControlPointCount < from.ControlPointCount)
		{
            CurvySplineSegment cp = null;
            target.Add(cp, false);
			changed = true;
		}

		while (target.ControlPointCount > from.ControlPointCount)
		{
			// Extra points are removed from the end and destroyed, so the leading points keep
			// their objects.
			var cp = target.ControlPoints[target.ControlPointCount - 1];
			target.Delete(cp, false);
			Object.DestroyImmediate(cp);
			changed = true;
		}
			
		for (var i = 0; i < target.ControlPointCount; i++)
		{
			// Connections are cleared on every target point, but this does not set changed, so
			// clearing alone never triggers Refresh.
			target.ControlPoints[i].ClearConnections();

			var t = target.ControlPoints[i].transform;
			var f = from.ControlPoints[i].transform;

			changed |= t.localPosition != f.localPosition;
			changed |= t.localRotation != f.localRotation;
			changed |= t.localScale != f.localScale;

			t.localPosition = f.localPosition;
			t.localRotation = f.localRotation;
			t.localScale = f.localScale;
		}
		
		if (changed)
			target.Refresh();
	}
}
