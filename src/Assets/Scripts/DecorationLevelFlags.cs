#region

using System;

#endregion

/// <summary>
///     Set of decoration quality levels.
/// </summary>
[Flags]
public enum DecorationLevelFlags
{
    NotSet = 0,
    /// <summary>
    /// All 31 non-sign bits are set, so this value contains every level flag below.
    /// </summary>
    kEverywhereEverySetting = int.MaxValue,
    /// <summary>
    /// Each flag is 1 shifted by the matching DecorationLevel value, e.g. Good is 1 &lt;&lt; 3 =
    /// 0x0008 and Fantastic is 1 &lt;&lt; 5 = 0x0020.
    /// </summary>
    Fastest = 0x0001,
    Fast = 0x0002,
    Simple = 0x0004,
    Good = 0x0008,
    Beautiful = 0x0010,
    Fantastic = 0x0020
}
