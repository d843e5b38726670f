#region

using System;

#endregion

/// <summary>
///     Which components to encapsulate when calling <see cref="CurvyCommon.EncapsulateComponent" />.  Default is MeshFilter
///     and Colliders.
/// </summary>
[Flags]
public enum EncapsulateFlags
{
    /// <summary>
    /// Each is a distinct bit so both combine: MeshFilters | Colliders is 0x0003, the stated
    /// default.
    /// </summary>
    MeshFilters = 0x0001,
    Colliders = 0x0002
}
