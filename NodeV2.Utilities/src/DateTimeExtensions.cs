using System;

namespace NodeV2.Utilities
{
    /// <summary>
    /// The controller has no time zone: its timestamps count the seconds of the wall clock it was
    /// set to (SetCurrentDateTime sends DateTime.Now), so both directions work on local clock time.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            return (long)(dateTime - TimeEpoch.UnixEpoch.EpochStart.DateTime).TotalSeconds;
        }

        public static DateTime UnixTimestampToDateTime(this long unixTimestamp)
        {
            return TimeEpoch.UnixEpoch.EpochStart.DateTime.AddSeconds(unixTimestamp);
        }

        public static DateTime UnixTimestampToDateTime(this int unixTimestamp)
        {
            return UnixTimestampToDateTime((long)unixTimestamp);
        }
    }
}
