// A time in the server's epoch milliseconds.
using System;

public static class DateTime_DateTimeToEpoch
{
    public static long DateTimeToEpoch(this DateTime time)
    {
        return FuzzNetTime.DateTimeToEpoch(time);
    }
}
