/*
 * Two ways to define a spline's initial up direction: from a control point or from the minimum
 * axis.
 */
#region


#endregion

public enum CurvyInitialUpDefinition
{
    ControlPoint,
    MinAxis
}
