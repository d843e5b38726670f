// Whether a track object shows or hides.
public enum eTrackObjectBehaviour
{
    Show,
    Hide
}
