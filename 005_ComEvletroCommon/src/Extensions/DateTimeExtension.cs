using System;

namespace Com.Evletro.Common.Extensions
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The last day of the date's month, keeping the time of day.
        /// </summary>
        public static DateTime GetLastDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month), date.Hour, date.Minute, date.Second, date.Kind);
        }

        public static DateTime SetTimeOfDay(this DateTime date, int hours, int minutes, int seconds)
        {
            return new DateTime(date.Year, date.Month, date.Day, hours, minutes, seconds, date.Kind);
        }

        public static bool IsSameDay(this DateTime date, DateTime other)
        {
            return date.Date == other.Date;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, as Android's calendar expects.
        /// </summary>
        public static long GetUnixTimeStamp(this DateTime date)
        {
            return new DateTimeOffset(date).ToUnixTimeMilliseconds();
        }
    }
}
