// The categories a track section carries, tested as flags by TrackBase.
using System;

[Flags]
public enum TrackCategory
{
    None = 0x0,
    Start = 0x1,
    Random = 0x2,
    ManuallyAdded = 0x4
}
