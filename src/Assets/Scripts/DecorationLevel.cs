#region


#endregion

/// <summary>
///     Quality level of track decoration.
/// </summary>
public enum DecorationLevel
{
    /// <summary>
    /// Declared cheapest to richest; inserting or reordering shifts the implicit integer of every
    /// later level.
    /// </summary>
    Fastest,
    Fast,
    Simple,
    Good,
    Beautiful,
    Fantastic
}
