using System;

namespace Pelbenix.Time
{
    /// <summary>
    /// Unix timestamps (seconds) to and from local time.
    /// </summary>
    public static class TimeConvert
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime TimeFromUnixTimestamp(long timestamp)
        {
            return Epoch.AddSeconds(timestamp).ToLocalTime();
        }

        public static long UnixTimestampFromDateTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
