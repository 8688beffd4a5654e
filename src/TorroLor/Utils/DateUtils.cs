using System;

namespace TorroLor.Utils
{
    /// <summary>
    /// Unix time helpers; timestamps are whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static class DateUtils
    {
        private const long secondsInDay = 24L * 60L * 60L;

        public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The date is taken as UTC whatever its Kind; fractions of a second are dropped.
        /// </summary>
        public static long UnixTimestamp(this DateTime date)
        {
            return (long)(date - epoch).TotalSeconds;
        }

        public static DateTime FromUnixTimestamp(long timestamp)
        {
            return epoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// Midnight UTC of the timestamp's day.
        /// </summary>
        public static long GetDayStartTimestamp(long timestamp)
        {
            return timestamp - ((timestamp % secondsInDay) + secondsInDay) % secondsInDay;
        }

        /// <summary>
        /// Hours are not wrapped at a day (90000 gives "25:00:00"); negative values give
        /// "00:00:00".
        /// </summary>
        public static string SecondsToHHMMSS(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        /// <summary>
        /// Under a minute gives "JUST_NOW", then whole minutes, hours or days, rounded down:
        /// 2 h 50 min gives ("HOURS", 2).
        /// </summary>
        public static TimedMessage ToTimedMessage(this TimeSpan span)
        {
            if (span.TotalMinutes < 1)
            {
                return new TimedMessage("JUST_NOW", 0);
            }
            if (span.TotalHours < 1)
            {
                return new TimedMessage("MINUTES", (long)span.TotalMinutes);
            }
            if (span.TotalDays < 1)
            {
                return new TimedMessage("HOURS", (long)span.TotalHours);
            }
            return new TimedMessage("DAYS", (long)span.TotalDays);
        }
    }
}
