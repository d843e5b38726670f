/*
 * Formats TimeSpan values as text: whole years for an age, a zero-padded hours:minutes:seconds
 * clock, or a localised day count once the span reaches a day.
 */
using UnityEngine;

public static class TimespanExtension
{
    public static string ToReadableAgeString(this System.TimeSpan span)
    {
        // Dividing by 365.25 and formatting with {0:0} rounds rather than truncates, so 548 days
        // (1.5003) prints 2.
        return string.Format("{0:0}", span.Days / 365.25);
    }

    public static string ToReadableString(this System.TimeSpan span)
    {
        // Whole days are folded into the hours, so 1 day 2h 3m 4s prints 26:03:04.
        return string.Format("{0}{1}{2}", string.Format("{0:00}:", span.Hours + (span.Days * 24)), string.Format("{0:00}:", span.Minutes), string.Format("{0:00}", span.Seconds));
    }

    public static string ToReadableStringWithDays(this System.TimeSpan span)
    {
        string inDayString;

        // 1 Day or greater, display days only!'
        if(span.TotalDays >= 1f)
        {
            // Make sure we have the localisation stuff.
            if(LocalisationManager.Instance != null)
            {
                inDayString = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Days.ToString()), span.Days);
            }
            else
            {
                // With no LocalisationManager the result is empty, not the clock string.
                inDayString = "";
            }
        }
        else
        {
            inDayString = string.Format("{0}{1}{2}", string.Format("{0:00}:", span.Hours + (span.Days * 24)), string.Format("{0:00}:", span.Minutes), string.Format("{0:00}", span.Seconds));
        }

        return inDayString;
    }
}
