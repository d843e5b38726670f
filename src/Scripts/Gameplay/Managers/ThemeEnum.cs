// The track themes that ThemeData holds a context for.
public enum ThemeEnum
{
    None,
    Day,
    DayBridge,
    Night,
    NightBridge
}
