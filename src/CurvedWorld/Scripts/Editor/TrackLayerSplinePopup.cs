/*
 * Property attribute carrying one flag, onlyLaneSplines, which is set once through its constructor
 * and read-only afterwards.
 */
using UnityEngine;

public class TrackLayerSplinePopup : PropertyAttribute
{
    public bool onlyLaneSplines { get; private set; }

    public TrackLayerSplinePopup(bool onlyLaneSplines = false, bool useBuilderDir = false)
    {
        this.onlyLaneSplines = onlyLaneSplines;
    }
}
