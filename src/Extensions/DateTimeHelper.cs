/*
 * Extension helpers that turn a UTC timestamp into a relative-age phrase, convert UTC to US
 * Pacific time, number Sunday-start weeks, and round a decimal into a double; none of them keeps
 * any state.
 */
using System;

namespace jalneLin.Filing.CommonLayer.Core.Extensions
{
    /// <summary>
    /// Extension methods for DateTime
    /// </summary>
    public static class DateTimeHelper
    {

        #region DateTime Extensions

        /// <summary>
        /// Recency in seconds / minutes / hours / days
        /// </summary>
        public static string Recency(this DateTime d)
        {
            TimeSpan ageLast = DateTime.UtcNow.Subtract(d);

            // Units are truncated, not rounded, and the largest unit reaching at least one wins:
            // 90 minutes gives TotalDays 0 and TotalHours 1.5, cast to 1, so "1 hour ago"; a
            // future d goes negative and ends at "0 seconds ago".
            if ((int)ageLast.TotalDays > 1)
                return string.Format("{0} days ago", (int)ageLast.TotalDays);
            if ((int)ageLast.TotalDays == 1)
                return "1 day ago";

            if ((int)ageLast.TotalHours > 1)
                return string.Format("{0} hours ago", (int)ageLast.TotalHours);
            if ((int)ageLast.TotalHours == 1)
                return "1 hour ago";

            if ((int)ageLast.TotalMinutes > 1)
                return string.Format("{0} minutes ago", (int)ageLast.TotalMinutes);
            if ((int)ageLast.TotalMinutes == 1)
                return "1 minute ago";

            if ((int)ageLast.TotalSeconds > 1)
                return string.Format("{0} seconds ago", (int)ageLast.TotalSeconds);
            if ((int)ageLast.TotalSeconds == 1)
                return "1 second ago";

            return "0 seconds ago";
        }

        public static DateTime ToPST(this DateTime d)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(d, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time"));
        }

        public static int WeekOfYear(this DateTime d)
        {
            // A late-December day whose Sunday-start week holds January 4 is week 1: a Monday the
            // 30th gives 30 - 1 = 29 > 28.
            if (d.Month == 12 && d.Day - (int)d.DayOfWeek > 28)
                return 1;

            // Week 1 starts on the Sunday on or before January 4, and earlier days fall into the
            // prior year's last week via December 31; if that Sunday is December 31, January 10
            // gives 10 / 7 + 1 = 2.
            DateTime dt = new DateTime(d.Year, 1, 4);
            while (dt.DayOfWeek != DayOfWeek.Sunday) { dt = dt.AddDays(-1); }

            if (d < dt)
                return new DateTime(d.Year - 1, 12, 31).WeekOfYear();

            return (d.Date.Subtract(dt).Days / 7) + 1;
        }

        #endregion

    }

    /// <summary>
    /// Extension methods for decimals
    /// </summary>
    public static class DecimalHelper
    {
        public static double ToDouble(this decimal d, int precision)
        {
            // Decimal rounding is half-to-even, so 2.345 at precision 2 gives 2.34.
            return Convert.ToDouble(Math.Round(d, precision));
        }
    }
}
