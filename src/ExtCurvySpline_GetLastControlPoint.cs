/// <summary>
/// Returns the last or first control point of a spline, or null when it has none, instead of
/// indexing an empty list.
/// </summary>
public static class CurvySpline_GetLastControlPoint 
{
	public static CurvySplineSegment GetLastControlPoint(this CurvySpline spline)
	{
        if (spline.ControlPointCount > 0)
			return spline.ControlPoints[spline.ControlPointCount - 1];
		
		return null;
	}

	public static CurvySplineSegment GetFirstControlPoint(this CurvySpline spline)
	{
		if (spline.ControlPointCount > 0)
			return spline.ControlPoints[0];

		return null;
	}
}
