/// <summary>
/// Copies spline settings from another spline and tracks whether any setting affecting shape,
/// orientation or update behaviour differs. It refreshes the spline and returns true only in that
/// case.
/// </summary>
public static class CurvySpline_CopyProperties
{
	public static bool CopyPropertiesFrom(this CurvySpline spline, CurvySpline from, bool includeUpdateProps)
	{
		var changed = false;
		
		// Each value is compared before it is assigned, so changed reflects the target's previous
		// state.
		changed |= spline.Interpolation != from.Interpolation;
		changed |= spline.Closed != from.Closed;
		changed |= spline.AutoEndTangents != from.AutoEndTangents;
		changed |= spline.Granularity != from.Granularity;

		spline.Interpolation = from.Interpolation;
		spline.Closed = from.Closed;
		spline.AutoEndTangents = from.AutoEndTangents;
		spline.Granularity = from.Granularity;

		changed |= spline.Orientation != from.Orientation;
		changed |= spline.SetControlPointRotation != from.SetControlPointRotation;
		changed |= spline.InitialUpVector != from.InitialUpVector;
		changed |= spline.Swirl != from.Swirl;
		changed |= spline.SwirlTurns != from.SwirlTurns;

		spline.Orientation = from.Orientation;
		spline.SetControlPointRotation = from.SetControlPointRotation;
		spline.InitialUpVector = from.InitialUpVector;
		spline.Swirl = from.Swirl;
		spline.SwirlTurns = from.SwirlTurns;

		changed |= spline.UserValueSize != from.UserValueSize;
		spline.UserValueSize = from.UserValueSize;

		// The auto-refresh settings are compared and copied only when includeUpdateProps is true;
		// otherwise the target keeps its own.
		if (includeUpdateProps)
		{
			changed |= spline.AutoRefresh != from.AutoRefresh;
			changed |= spline.AutoRefreshLength != from.AutoRefreshLength;
			changed |= spline.AutoRefreshOrientation != from.AutoRefreshOrientation;

			spline.AutoRefresh = from.AutoRefresh;
			spline.AutoRefreshLength = from.AutoRefreshLength;
			spline.AutoRefreshOrientation = from.AutoRefreshOrientation;
		}

		// non changing properties
		spline.ShowApproximation = from.ShowApproximation;
		spline.ShowGizmos = from.ShowGizmos;
		spline.ShowOrientation = from.ShowOrientation;
		spline.ShowTangents = from.ShowTangents;
		
		if (changed)
			spline.Refresh();
		
		return changed;
	}
}
