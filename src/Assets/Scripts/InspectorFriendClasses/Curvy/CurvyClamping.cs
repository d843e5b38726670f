#region


#endregion

/// <summary>
///     Which type of track segment clamping to use
/// </summary>
public enum CurvyClamping
{
    /// <summary>
    ///     Clamped at either end up to the end of the track
    /// </summary>
    Clamp,

    /// <summary>
    ///     The end of the track will loop to the start
    /// </summary>
    Loop,

    /// <summary>
    ///     The tail end of the track will reverse back along the track.
    /// </summary>
    PingPong
}
