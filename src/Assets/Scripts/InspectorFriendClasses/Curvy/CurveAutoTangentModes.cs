#region


#endregion

/// <summary>
///     Options for automatically modifing a curve bases on the position of any keyframes.
/// </summary>
public enum CurveAutoTangentModes
{
    None,
    Smooth,
    Flatten,
    RightLinear,
    RightConstant,
    LeftLinear,
    LeftConstant,
    BothLinear,
    BothConstant,
    /// <summary>
    /// Count stays last so its value equals the number of modes: None is 0, BothConstant is 8,
    /// Count is 9.
    /// </summary>
    Count
}
