// Replacement for the game's eTrackObjectBehaviour: whether a track object shows or hides.
public enum eTrackObjectBehaviour
{
    Show,
    Hide
}
