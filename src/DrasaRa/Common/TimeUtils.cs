using System;
using TorroLor;

namespace DrasaRa.Common
{
    public static class TimeUtils
    {
        private const long SecondsInMinute = 60;
        private const long SecondsInHour = 60 * SecondsInMinute;
        private const long SecondsInDay = 24 * SecondsInHour;

        private const string SecondsKey = "SECONDS";
        private const string MinutesKey = "MINUTES";
        private const string HoursKey = "HOURS";
        private const string DaysKey = "DAYS";

        /// <summary>
        /// The prefixed terms read with a leading "for": "FOR_HOURS" is "for {0} hours".
        /// </summary>
        private const string Prefix = "FOR_";

        /// <summary>
        /// Timers count down, so a part of a second still left shows as a whole one: 0.3 gives
        /// "00:00:01".
        /// </summary>
        public static string SecondsToHHMMSS(float seconds)
        {
            return SecondsToHHMMSS((long)Math.Ceiling(seconds));
        }

        /// <summary>
        /// Hours are not wrapped into days: 90000 gives "25:00:00". Negative time shows as zero.
        /// </summary>
        public static string SecondsToHHMMSS(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            return string.Format("{0:00}:{1:00}:{2:00}",
                seconds / SecondsInHour,
                seconds % SecondsInHour / SecondsInMinute,
                seconds % SecondsInMinute);
        }

        public static int SecondsToFullDays(long seconds)
        {
            return (int)(seconds / SecondsInDay);
        }

        public static int SecondsToFullMinutes(long seconds)
        {
            return (int)(seconds / SecondsInMinute);
        }

        /// <summary>
        /// Takes the largest unit that holds at least one whole: 5400 gives 1 "HOURS", 90 gives 1
        /// "MINUTES". The count is rounded down, or up with roundUp (5400 then gives 2 "HOURS").
        /// </summary>
        public static TimedMessage SecondsToTimedMessage(this float seconds, bool roundUp = false)
        {
            if (seconds >= SecondsInDay)
            {
                return ToMessage(DaysKey, seconds, SecondsInDay, roundUp);
            }
            if (seconds >= SecondsInHour)
            {
                return ToMessage(HoursKey, seconds, SecondsInHour, roundUp);
            }
            if (seconds >= SecondsInMinute)
            {
                return ToMessage(MinutesKey, seconds, SecondsInMinute, roundUp);
            }
            return ToMessage(SecondsKey, seconds, 1, roundUp);
        }

        public static TimedMessage SecondsToHourTimedMessage(float seconds)
        {
            return ToMessage(HoursKey, seconds, SecondsInHour, false);
        }

        public static TimedMessage SecondsToSecondsTimedMessage(float seconds)
        {
            return ToMessage(SecondsKey, seconds, 1, false);
        }

        public static TimedMessage SecondsToTimedMessageWithPrefix(float seconds)
        {
            TimedMessage message = SecondsToTimedMessage(seconds);
            return new TimedMessage(Prefix + message.key, message.valueCount);
        }

        private static TimedMessage ToMessage(string key, float seconds, long unit, bool roundUp)
        {
            double count = Math.Max(seconds, 0f) / (double)unit;
            return new TimedMessage(key, (long)(roundUp ? Math.Ceiling(count) : Math.Floor(count)));
        }
    }
}
