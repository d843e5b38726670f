// The outfit name that marks an outfit series with no unlock.
public enum eOutfitSeriesUnlock
{
    No
}
