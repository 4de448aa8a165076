using System;

namespace Toolbox.Time
{
    /// <summary>
    /// Conversions between device time stamps and DateTime.
    /// </summary>
    public static class TimeConverter
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 00:00:00 UTC as a UTC DateTime.
        /// </summary>
        public static DateTime FromUnixTime(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }
    }
}
