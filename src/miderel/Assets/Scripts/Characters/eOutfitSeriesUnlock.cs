// Replacement for the game's eOutfitSeriesUnlock: the outfit name that marks an outfit series with no unlock.
public enum eOutfitSeriesUnlock
{
    No
}
