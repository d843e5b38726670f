#region


#endregion

/// <summary>
/// Member order fixes the implicit integer values; add new modes after Bezier.
/// </summary>
public enum CurvyInterpolation
{
    /// <summary>
    ///     Linear interpolation
    /// </summary>
    Linear,

    /// <summary>
    ///     Catmul-Rom splines
    /// </summary>
    CatmulRom,

    /// <summary>
    ///     TCB splines
    /// </summary>
    TCB,

    /// <summary>
    ///     Bezier interpolation
    /// </summary>
    Bezier
}
