/*
 * Converts between millisecond timestamps, compact yyyyMMdd and HHmm integers, DateTime values and
 * localized display strings. Timestamps here count milliseconds from DateTime's tick origin
 * (DateTime.MinValue), not from the Unix epoch. The only exceptions are the two Unix helpers,
 * which take seconds. Several methods treat zero, negative values or -1 as "no time". Display
 * strings are built from I18n resources and culture settings, and most pass through
 * I18n.TranslateNumbers before being returned. Now() shifts the local clock by a server offset
 * stored in GlobalDataManager.
 */
using System;
using Com.Evletro.Common.Efa.Content;

namespace Com.Evletro.Common.Util.Helpers
{
    public class DateTimeHelper
    {
        /// <summary>
        /// Millisecond conversion factors. The day and hour factors are long, and the minute and
        /// second factors are int, so dividing a long duration still happens in long arithmetic.
        /// </summary>
        public const long MS_PER_DAY = 86400000;
        public const long MS_PER_HOUR = 3600000;
        public const int MS_PER_MIN = 60000;
        public const int MS_PER_SEC = 1000;



        /// <summary>
        /// Packs the calendar date of a millisecond timestamp into yyyyMMdd digits. The value -1
        /// means "no time" and returns the fixed value parsed from the string literal, without any
        /// conversion.
        /// </summary>
        public static int GetDateAsInt(long timestamp)
        {
            if (timestamp == -1)
            {
                return Convert.ToInt32("19700101");
            }
            // Multiplying by TicksPerMillisecond (10,000) turns milliseconds into ticks. Negative
            // values other than -1 make the DateTime constructor throw.
            DateTime dt = new DateTime(timestamp * TimeSpan.TicksPerMillisecond);
            // Example: year Y, month 3, day 5 gives Y*10000 + 300 + 5, which is the digits of Y
            // followed by 0305.
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        /// <summary>
        /// Formats the span between two millisecond timestamps. If to is earlier than from, a
        /// negative duration is passed on.
        /// </summary>
        public static string GetDurationStringFromDepartureToArrival(long from, long to)
        {

            return GetDurationStringFromDuration(to - from);

        }

        /// <summary>
        /// Builds a localized duration by filling the -hh-, -mm-, -hvalue- and -mvalue-
        /// placeholders of the Duration_Format resource. The minute tokens are always filled. The
        /// hour tokens are filled only when at least one full hour exists; otherwise they are
        /// blanked later, and Trim removes the leftover edge spaces.
        /// </summary>
        public static string GetDurationStringFromDuration(long duration)
        {
            string format = I18n.I18n.Get("Duration_Format");


            // Integer division drops the seconds. For example, 5,400,000 ms gives 90 min, which
            // then splits into 1 hour and 30 minutes; 59,999 ms gives 0 min.
            long dt_min = duration / MS_PER_MIN;
            string result = "";
            // calculate hours
            long dt_hours = dt_min / 60;
            dt_min = dt_min - (dt_hours * 60);
            // build string
            result = format.Replace("-mm-", I18n.I18n.Get("Duration_Minutes"));
            result = result.Replace("-mvalue-", Convert.ToString(dt_min));
            if (dt_hours > 0)
            {
                result = result.Replace("-hvalue-", Convert.ToString(dt_hours));
                result = result.Replace("-hh-", I18n.I18n.Get("Duration_Hours"));
            }
            // Clears whatever placeholders remain, so a duration under one hour shows only the
            // minute part. This clearing must run after the hour block, or it would erase the hour
            // tokens before they are filled.
            result = result.Replace("-hh-", "");
            result = result.Replace("-mm-", "");
            result = result.Replace("-hvalue-", "");
            result = result.Replace("-mvalue-", "");

            // Digits go through the I18n number translation before trimming.
            result = I18n.I18n.TranslateNumbers(result);
            return result.Trim();
        }
        /// <summary>
        /// Uses the same placeholder filling as GetDurationStringFromDuration, but the input is
        /// already whole minutes. For example, 135 gives hours 2 and minutes 15.
        /// </summary>
        public static string GetDurationStringFromDurationMin(long mins)
        {
            string format = I18n.I18n.Get("Duration_Format");


            string result = "";
            // calculate hours
            long dt_hours = mins / 60;
            mins = mins - (dt_hours * 60);
            // build string
            result = format.Replace("-mm-", I18n.I18n.Get("Duration_Minutes"));
            result = result.Replace("-mvalue-", Convert.ToString(mins));
            if (dt_hours > 0)
            {
                result = result.Replace("-hvalue-", Convert.ToString(dt_hours));
                result = result.Replace("-hh-", I18n.I18n.Get("Duration_Hours"));
            }
            result = result.Replace("-hh-", "");
            result = result.Replace("-mm-", "");
            result = result.Replace("-hvalue-", "");
            result = result.Replace("-mvalue-", "");

            result = I18n.I18n.TranslateNumbers(result);
            return result.Trim();
        }
        /// <summary>
        /// Variant for text readers that chooses singular or plural unit words by the exact value.
        /// For example, 1 h 1 min uses the Hour and Minute keys, while 0 min uses Minutes.
        /// </summary>
        public static string GetDurationStringFromDurationForTextReader(long duration)
        {
            string format = I18n.I18n.Get("Duration_Format");


            long dt_min = duration / MS_PER_MIN;
            string result = "";
            // calculate hours
            long dt_hours = dt_min / 60;
            dt_min = dt_min - (dt_hours * 60);
            // build string
            if (dt_min == 1)
            {
                result = format.Replace("-mm-", I18n.I18n.Get("Minute"));
            }
            else
            {
                result = format.Replace("-mm-", I18n.I18n.Get("Minutes"));
            }
            result = result.Replace("-mvalue-", Convert.ToString(dt_min));
            if (dt_hours > 0)
            {
                result = result.Replace("-hvalue-", Convert.ToString(dt_hours));
                if (dt_hours == 1)
                {
                    result = result.Replace("-hh-", I18n.I18n.Get("Hour"));
                }
                else
                {
                    result = result.Replace("-hh-", I18n.I18n.Get("Hours"));
                }
            }
            result = result.Replace("-hh-", "");
            result = result.Replace("-mm-", "");
            result = result.Replace("-hvalue-", "");
            result = result.Replace("-mvalue-", "");

            result = I18n.I18n.TranslateNumbers(result);
            return result.Trim();
        }
        /// <summary>
        /// Gets the time (format HHmm, e.g 1234 for 12:34) of the event.
        /// </summary>
        public static int GetTimeAsInt(long time)
        {
            // No time-zone conversion is applied, and seconds are discarded.
            DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
            return dt.Hour * 100 + dt.Minute;
        }

        /// <summary>
        /// Gets the timestamp of the given time.
        /// </summary>
        public static long GetStamp(int year, int month, int day, int hour, int minute)
        {
            // Hour 24 is accepted as midnight of the following day. It becomes hour 0, and
            // AddDays(1) moves to the next date, rolling over month and year ends. Any other
            // out-of-range part makes the DateTime constructor throw ArgumentOutOfRangeException.
            int calculatedHour = hour;
            int dayOffset = 0;
            if (hour == 24)
            {
                calculatedHour = 0;
                dayOffset = 1;
            }
            DateTime dt = new DateTime(year, month, day, calculatedHour, minute, 0).AddDays(dayOffset);
            // The result is milliseconds since DateTime.MinValue, the same scale that the reading
            // methods of this class expect.
            return dt.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Gets the timestamp of the given date int and time int. (format HHmm, e.g 1234 for 12:34)
        /// </summary>
        public static long GetStamp(int date, int time)
        {
            // Non-positive dates and negative times return -1 without any splitting.
            if (date > 0 && time >= 0)
            {
                try
                {
                    // The date int is split as yyyyMMdd and the time int as HHmm. For example,
                    // time 1234 gives hour 12 and minute 34. Time 2400 gives hour 24, which the
                    // overload turns into next-day midnight.
                    int year = date / 10000;
                    int month = (date % 10000) / 100;
                    int day = (date % 100);
                    int dtHh = time / 100;
                    int dtMm = time % 100;
                    return GetStamp(year, month, day, dtHh, dtMm);
                }
                catch (Exception)
                {
                    // Invalid components, such as month 13 or minute 75, end up here through the
                    // DateTime constructor exception. The error is logged and -1 is returned.
                    EvletroLogger.e("Error calculating dateTime: date=" + date + ", time=" + time);
                }
            }
            return -1;
        }
        /// <summary>
        /// Gets the timestamp of the given date and time string. (format HHmm, e.g. 1234 for 12:34)
        /// </summary>
        public static long GetStamp(string dateString, string timeString)
        {
            try
            {
                int date = -1;
                int time = -1;
                // int.TryParse writes 0 to its out argument on failure, replacing the -1 start
                // values. An empty or unparsable time string therefore becomes 0 and passes the
                // check as 00:00. An unparsable date also becomes 0 and leads to -1.
                int.TryParse(dateString, out date);
                int.TryParse(timeString, out time);
                if (date > 0 && time >= 0)
                {
                    return GetStamp(date, time);
                }
            }
            catch (Exception)
            {
                EvletroLogger.e("Error parsing dateTime: date='" + dateString + "', time='" + timeString + "'");
            }
            return -1;
        }

        /// <summary>
        /// Returns null for zero or negative timestamps.
        /// </summary>
        public static DateTime? ToDateTime(long time)
        {
            if (time > 0)
            {
                return new DateTime(time * TimeSpan.TicksPerMillisecond);
            }
            return null;
        }

        /// <summary>
        /// Uses the short date pattern "d" of the app culture I18n.I18n.CULTURE. Non-positive input
        /// returns null, whereas the overload that takes a format string returns an empty string.
        /// </summary>
        public static string GetDateString(long time)
        {
            if (time > 0)
            {
                DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
                System.Globalization.CultureInfo locale = I18n.I18n.CULTURE;
                return I18n.I18n.TranslateNumbers(dt.ToString("d", locale));
            }
            return null;
        }

        /// <summary>
        /// Builds dd.MM.yyyy regardless of culture, padding day and month to two digits. For
        /// example, day 3 and month 7 give "03.07." followed by the year, which is not padded.
        /// </summary>
        public static string GetDateString(int yyyy, int mm, int dd)
        {
            string yy = yyyy + "";
            string mmm = mm + "";
            string ddd = dd + "";
            if (mmm.Length < 2)
            {
                mmm = "0" + mmm;
            }
            if (ddd.Length < 2)
            {
                ddd = "0" + ddd;
            }

            return I18n.I18n.TranslateNumbers(ddd + "." + mmm + "." + yy);
        }

        public static string GetDateTimeString(DateTimeSetting dts)
        {
            string result = "";
            System.Globalization.CultureInfo locale = I18n.I18n.CULTURE;
            // Date and Time must both be present, because their Value properties are read.
            // Otherwise the localized Now text is returned.
            if (dts != null && dts.Date != null && dts.Time != null)
            {
                DateTime dt = new DateTime(dts.Date.Value.Year, dts.Date.Value.Month, dts.Date.Value.Day, dts.Time.Value.Hours, dts.Time.Value.Minutes, 0);
                // In a .NET custom format, '/' is replaced by the culture's own date separator.
                // Only the German culture name switches the format to literal dots.
                var format_curlang = "dd/MM/yy";
                if (locale.Name.Equals(I18n.I18n.CULTURENAME_DE))
                {
                    format_curlang = "dd.MM.yy";
                }
                string date_local = dt.ToString(format_curlang, locale);
                // The result has this shape: abbreviated weekday, comma, two-digit-year date, the
                // AtTime word, then the culture's short time pattern.
                result = dt.ToString("ddd", locale) + ", " + date_local + " " + I18n.I18n.Get("AtTime") + " " + dt.ToString("t", locale);
            }
            else
            {
                result = I18n.I18n.Get("Now");
            }

            return I18n.I18n.TranslateNumbers(result);
        }

        /// <summary>
        /// Returns whole days, truncated toward zero. For example, 129,600,000 ms (1.5 days) gives
        /// 1.
        /// </summary>
        public static long GetDays(long milliSeconds)
        {
            return (int)(milliSeconds / MS_PER_DAY);
        }

        /// <summary>
        /// Produces H:mm with the hour unpadded, such as 9:05. Non-positive input returns an empty
        /// string, which GetTimeString(long, bool) checks for.
        /// </summary>
        public static string GetTimeString(long time)
        {
            if (time > 0)
            {
                DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
                string mm = dt.Minute + "";

                if (mm.Length < 2)
                {
                    mm = "0" + mm;
                }

                return I18n.I18n.TranslateNumbers(dt.Hour + ":" + mm);
            }
            return "";
        }

        /// <summary>
        /// No culture argument is passed, so ToString uses the current thread culture, unlike
        /// GetDateString(long).
        /// </summary>
        public static string GetDateString(long time, string format)
        {
            if (time > 0)
            {
                DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
                return I18n.I18n.TranslateNumbers(dt.ToString(format));
            }
            return "";
        }

        public static string GetTimeString(long time, string format)
        {
            if (time > 0)
            {
                DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
                return I18n.I18n.TranslateNumbers(dt.ToString(format));
            }
            return "";
        }
        /// <summary>
        /// Pads a single-digit hour by checking the length. For example, "9:05" has 4 characters
        /// and becomes "09:05". The check runs on text that has already been number-translated.
        /// </summary>
        public static string GetTimeString(long time, bool addLeadingZero)
        {
            string retVal = GetTimeString(time);
            if (retVal.Equals(string.Empty))
            {
                return retVal;
            }
            if (addLeadingZero)
            {
                if (retVal.Length < 5)
                {
                    retVal = "0" + retVal;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Truncates toward zero. For example, 5,399,999 ms gives 89 from GetMinutes and 1 from
        /// GetHours.
        /// </summary>
        public static int GetMinutes(long milliSeconds)
        {
            return (int)(milliSeconds / MS_PER_MIN);
        }
        public static int GetHours(long milliSeconds)
        {
            return (int)(milliSeconds / MS_PER_HOUR);
        }
        /// <summary>
        /// Gets the millis-timestamp of "Now".
        /// </summary>
        public static long Now()
        {
            // The offset is read from the process-wide GlobalDataManager value
            // ServerTimeDifference and subtracted from the local clock. It is used only when
            // stored as a boxed long; any other type leaves the offset at 0. For example, a stored
            // 2000 makes the result 2 s earlier than DateTime.Now.
            long serverDiff = 0;
            object testDiffObject = GlobalDataManager.Instance.GetGlobalValue("ServerTimeDifference");
            if (testDiffObject != null && testDiffObject is long)
            {
                serverDiff = (long)testDiffObject;
            }
            return (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - serverDiff;
        }

        public static bool HasServerTimeDifference
        {
            get
            {
                // Returns true whenever any value is stored under the key, even a value that Now()
                // ignores because it is not a long.
                return (GlobalDataManager.Instance.GetGlobalValue("ServerTimeDifference") != null);
            }
        }

        public static long ParseDate(string dateStr)
        {
            // Expects the exact yyyyMMdd-HHmm form, where the part after the dash (for example
            // 0930) is hours and minutes. On failure this method returns 0 instead of -1; the
            // two-argument overload has already logged the error.
            long retVal = ParseDate(dateStr, "yyyyMMdd-HHmm");
            if (retVal != -1)
            {
                return retVal;
            }


            // default return value
            return 0;
        }

        public static long ParseDate(string dateStr, string format)
        {
            try
            {
                // Parsing is exact and invariant-culture. Null input, a wrong layout or impossible
                // values throw, which is logged and yields -1.
                var dt = DateTime.ParseExact(dateStr, format, System.Globalization.CultureInfo.InvariantCulture);
                return dt.Ticks / TimeSpan.TicksPerMillisecond;
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);
            }
            return -1;
        }

        /// <summary>
        /// Resets values smaller than the rounding interval.
        /// </summary>
        /// <param name="time">Timestamp to be rounded</param>
        /// <param name="roundTicks">Round to interval (in ticks)</param>
        /// <returns>Rounded timestamp</returns>
        public static long Trim(long time, long roundTicks)
        {
            // time is in milliseconds, but roundTicks is in 100 ns ticks. For example, with
            // TimeSpan.TicksPerMinute, 90,500 ms (905,000,000 ticks) drops its 305,000,000-tick
            // remainder and becomes 60,000 ms. A roundTicks of 0 throws DivideByZeroException.
            DateTime dt = new DateTime(time * TimeSpan.TicksPerMillisecond);
            DateTime dtRounded = new DateTime(dt.Ticks - (dt.Ticks % roundTicks), dt.Kind);
            return dtRounded.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// unixTimeStamp is in seconds (fractions allowed) since the Unix epoch in UTC. The result
        /// is converted to device local time, while the Utc variant below returns it unconverted
        /// with Kind Utc.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }
        public static DateTime UnixTimeStampToDateTimeUtc(double unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp);
            return dateTime;
        }

        /// <summary>
        /// Rounds up to the next multiple of d counted from tick 0 and keeps Kind; a value already
        /// on a multiple is unchanged. For example, with d of 15 minutes, 10:07 becomes 10:15 and
        /// 10:15 stays. A d of zero throws DivideByZeroException.
        /// </summary>
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            // Round up to TimeSpan's resolution
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// Unlike ToDateTime, there is no positivity check. An input of 0 gives DateTime.MinValue,
        /// and negative values throw.
        /// </summary>
        public static DateTime GetDateTime(long timeStamp)
        {
            return new DateTime(timeStamp * TimeSpan.TicksPerMillisecond);
        }
    }
}
