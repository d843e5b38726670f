#region


#endregion

/// <summary>
/// Tracks the chunk currently in use: SetCurrentNode replaces it, and FindActiveNodeWithTrack maps
/// a spawned track prefab back to its owning chunk.
/// </summary>
public interface ITrackController
{
    /// <summary>
    /// Track Chunk that is currently associated with the controller.
    /// </summary>
    TrackNode currentNode { get; }

    /// <summary>
    /// Set the current node for us
    /// </summary>
    /// <param name="pNode">Track chunk node model we're interested in</param>
    void SetCurrentNode(TrackNode pNode);

    /// <summary>
    /// Reset all the track objects back to default state
    /// </summary>
    void ResetLaneItems();

    /// <summary>
    /// Returns the TrackNode (TrackChunk) that contains (or spawned) the given Track Prefab Instance
    /// </summary>
    /// <param name="pTrackInstance">The Track instance we wish to query for</param>
    /// <returns>The track chunk parent</returns>
    TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance);
}
