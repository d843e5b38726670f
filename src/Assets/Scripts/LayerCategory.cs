#region

using System;

#endregion

/// <summary>
/// All track layers will have a category that will be selected from. Categories are selected from
/// </summary>
[Flags]
public enum LayerCategory
{
    None = 0x0,
    DuckJump = 0x00000001,
    Grind = 0x00000002,
    Trains = 0x00000004,

    SetPiece = 0x00000008,
    Chicanes = 0x00000010,

    /// <summary>
    /// Values jump from 0x10 to 0x10000; each member is still a single bit, so categories combine
    /// with |.
    /// </summary>
    TrackSpacer = 0x00010000,

    ManuallyAdded = 0x00040000,
    Tutorial = 0x00080000,
    StartingTrack = 0x00100000
}
