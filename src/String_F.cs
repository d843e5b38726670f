// String.Format on the format string.
public static class String_F
{
    public static string F(this string format, params object[] args)
    {
        return string.Format(format, args);
    }
}
