#region


#endregion

/// <summary>
///     Orientation modes for CurvySpline.
/// </summary>
public enum CurvyOrientation
{
    /// <summary>
    ///     No orientation
    /// </summary>
    None,

    /// <summary>
    ///     Tangent based orientation
    /// </summary>
    Tangent,

    /// <summary>
    ///     Full control point orientation
    /// </summary>
    ControlPoints
}
