/*
 * Walks the graph of splines linked through control point connections and collects each reachable
 * spline of type TSpline into one list, in the order found. uniqueSet doubles as the visited set,
 * so a spline already in it is not walked again and cycles end. The walk never recurses into
 * splines of other types. The third overload stops inside a spline at the first control point that
 * is one of the given end points.
 */
using System.Collections.Generic;

public static class CurvySpline_FindAllConnected 
{
	public static List<TSpline> FindAllConnectedSplinesOfType<TSpline>(this CurvySpline spline) where TSpline : CurvySpline
	{
		var uniqueSet = new List<TSpline>();
		spline.FindAllConnectedSplinesOfType(ref uniqueSet);
		return uniqueSet;
	}

	public static void FindAllConnectedSplinesOfType<TSpline>(this CurvySpline spline, ref List<TSpline> uniqueSet) where TSpline: CurvySpline
	{
		// A starting spline that is not a TSpline is still walked but is not added to the list.
		if (spline as TSpline != null)
		{
			if (uniqueSet.Contains((TSpline)spline))
				return;

			uniqueSet.Add((TSpline)spline);
		}

		// Splines that are not initialized are refreshed before their control points are read.
		if (spline.IsInitialized == false)
			spline.RefreshImmediately();

		foreach (var cp in spline.ControlPoints)
		{
			CurvySplineSegment counterpart = null;
			if (cp.Connection != null)
				counterpart = cp.Connection.GetCounterpart(cp);

			// Starting at -1 lets the first pass handle the point's own Connection counterpart,
			// and each later pass handle one entry of ConnectedBy.
			var i = -1;
			while (true)
			{
				if (counterpart != null && counterpart.Spline is TSpline)
				{
					var s = (TSpline)counterpart.Spline;
					if (uniqueSet.Contains(s) == false)
						FindAllConnectedSplinesOfType(s, ref uniqueSet);
				}

				if (++i >= cp.ConnectedBy.Count)
					break;

				counterpart = cp.ConnectedBy[i];
			}
		}
	}

	public static void FindAllConnectedSplinesOfType<TSpline>(this CurvySpline spline, ref List<TSpline> uniqueSet, CurvySplineSegment[] endPoints) where TSpline: CurvySpline
	{
		if (spline as TSpline != null)
		{
			if (uniqueSet.Contains((TSpline)spline))
				return;

			uniqueSet.Add((TSpline)spline);
		}

		if (spline.IsInitialized == false)
			spline.RefreshImmediately();

		foreach (var cp in spline.ControlPoints)
		{
			foreach (var endPoint in endPoints)
			{
				// The return leaves this spline entirely, so control points after an end point,
				// and the end point's own links, are not followed.
				if (endPoint == cp)
					return;
			}

			CurvySplineSegment counterpart = null;
			if (cp.Connection != null)
				counterpart = cp.Connection.GetCounterpart(cp);

			var i = -1;
			while (true)
			{
				if (counterpart != null && counterpart.Spline as TSpline != null)
				{
					// There is no Contains check here; the one at the top of the recursive call
					// stops revisits.
					FindAllConnectedSplinesOfType((TSpline)counterpart.Spline, ref uniqueSet, endPoints);
				}

				if (++i >= cp.ConnectedBy.Count)
					break;

				counterpart = cp.ConnectedBy[i];
			}
		}
	}
}
