using System;

namespace Obvabex.Application.Helpers;

public static class DateTimeExtensions
{
    /// <summary>
    /// Whole calendar days from the date to today.
    /// </summary>
    public static int DaysElapsedUntilToday(this DateTime date)
    {
        return (int)(DateTime.Today - date.Date).TotalDays;
    }
}
