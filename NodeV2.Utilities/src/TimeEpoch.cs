using System;

namespace NodeV2.Utilities
{
    /// <summary>
    /// The start of a timestamp count; the controller counts seconds from the Unix epoch.
    /// </summary>
    public sealed class TimeEpoch
    {
        public static readonly TimeEpoch UnixEpoch = new TimeEpoch(new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero));

        public DateTimeOffset EpochStart { get; }

        private TimeEpoch(DateTimeOffset epochStart)
        {
            EpochStart = epochStart;
        }
    }
}
