#region

using UnityEngine;

#endregion

/// <summary>
///     Common base interface for all track/decoration views.
///     View objects are readily disposable/reusable.
/// </summary>
public interface ITrackView
{
    /// <summary>
    /// Both members match Unity's Component accessors, so any MonoBehaviour already provides them.
    /// </summary>
    Transform transform { get; }
    GameObject gameObject { get; }
}
