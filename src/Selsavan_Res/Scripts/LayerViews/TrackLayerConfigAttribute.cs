using UnityEngine;

/// <summary>
/// Carries no data; it only tags a field so Unity can pick a property drawer for it.
/// </summary>
public class TrackLayerConfigAttribute : PropertyAttribute
{
    public TrackLayerConfigAttribute() : base()
    {
    }
}
