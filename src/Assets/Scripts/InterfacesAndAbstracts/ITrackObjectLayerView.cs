#region

using UnityEngine;

#endregion

/// <summary>
///     Methods specific to assets contained in a TrackObject Layer
///     Not to be confused with ITrackObjectData.
/// </summary>
public interface ITrackObjectLayerView
{
    TrackLayer parent { get; }
    MonoBehaviour viewMonoBehaviour { get; }
    bool enabled { get; }
    GameObject gameObject { get; }

    void SetData(ITrackObjectData pData);

    void RefreshAll(bool includeVisualisation);

    /// <summary>
    /// Range ends come back through out parameters, so each implementation must assign both min and
    /// max on every path.
    /// </summary>
    void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max);
}
