// Replacement for the part of the game's TrackRefBase that the first commit lacks: which kinds of track reference may
// join (any, unless a kind says otherwise) and the making of the track piece, which each kind does its own way.
using UnityEngine;

public partial class TrackRefBase
{
    public virtual bool CanConnectToType(TrackRefBase target)
    {
        return true;
    }

    public virtual TrackBase CreateTrackPiece()
    {
        Debug.LogError(GetType().Name + " cannot make a track piece");
        return null;
    }
}
