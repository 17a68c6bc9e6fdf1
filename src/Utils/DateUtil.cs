/*
 * Static helpers for converting between DateTime, epoch milliseconds or seconds and Julian day
 * numbers, plus fixed date and time formats.
 */
using System;

namespace SolraZo.Utils
{
    public class DateUtil
    {
        private static readonly DateTime Jan1st1970 = new DateTime
            (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime Jan1st2000 = new DateTime
            (2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The timestamp is in milliseconds since 1970. The base date has unspecified kind, which
        /// ToLocalTime treats as UTC, so the result is local time.
        /// </summary>
        public static DateTime ConvertFromUnixToDateTime(long timestamp)
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dt = dt.AddMilliseconds(timestamp).ToLocalTime();

            return dt;
        }

        /// <summary>
        /// Returns whole seconds, not milliseconds, counted after converting date to UTC.
        /// </summary>
        public static double ConvertFromDateTimeToUnix(DateTime date)
        {

            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Math.Floor((date.ToUniversalTime() - time).TotalSeconds);
        }

        public static long ConvertToJulian(DateTime Date)
        {
            int Month = Date.Month;
            int Day = Date.Day;
            int Year = Date.Year;

            if (Month < 3)
            {
                Month = Month + 12;
                Year--;
            }
            // January and February count as months 13 and 14 of the previous year. For 2000-01-01
            // this gives 1 + 306 + 729635 + 499 - 19 + 4 + 1721119 = 2451545.
            long JD = Day + (153 * Month - 457) / 5 + 365 * Year + (Year / 4) - (Year / 100) + (Year / 400) + 1721119;

            return JD;
        }

        public static long ConvertFromUnixToJulian(long time)
        {
            // The day number is taken from the local date of the instant.
            return ConvertToJulian(ConvertFromUnixToDateTime(time));
        }

        public static string formatDate(DateTime dt)
        {
            return String.Format("{0:yyyy-MM-dd}", dt);
        }
        public static string formatTime(DateTime dt)
        {
            return String.Format("{0:yyyy-MM-dd HH:mm:ss}", dt);
        }

        public static long Year2000Time()
        {
            // Milliseconds from 1970 to 2000 in UTC, which is 946684800000.
            return (long)(Jan1st2000 - Jan1st1970).TotalMilliseconds;
        }

        public static long CurrentTimeMillis()
        {
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }

        public static DateTime zeroDateTime(DateTime dt)
        {
            // Formatting to yyyy-MM-dd and parsing back gives midnight of the same date.
            return DateTime.Parse(formatDate(dt));
        }

        public static DateTime getDateTime(string dateStr)
        {
            return DateTime.Parse(dateStr);
        }

    }
}
