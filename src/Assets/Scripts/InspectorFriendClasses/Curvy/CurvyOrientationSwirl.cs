#region


#endregion

/// <summary>
///     Describes how the Orientation roll rotates
/// </summary>
public enum CurvyOrientationSwirl
{
    /// <summary>
    ///     The track orientation doesn't swirl
    /// </summary>
    None,

    /// <summary>
    ///     The swirl of the track is offset by the segment
    /// </summary>
    Segment,

    /// <summary>
    ///     The swirl is continued across the whole spline
    /// </summary>
    Spline,
}
