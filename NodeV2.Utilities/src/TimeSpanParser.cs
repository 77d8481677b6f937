/*
 * Turns space-separated value-and-unit text into a TimeSpan. It reads either one pair with full
 * unit names, or any number of pairs with abbreviated units that are summed.
 */
using System;

namespace NodeV2.Utilities
{
    public static class TimeSpanParser
    {
        /// <summary>
        /// Only the first two tokens are read: "3 hours extra" gives three hours, and an
        /// unrecognised unit gives zero.
        /// </summary>
        public static TimeSpan ParseSingleUnitString(string time)
        {
            return ParseSingleUnit(time.Split(' '), 0);
        }
        
        /// <summary>
        /// For example, "1 d 2 hr 30 min" adds 1 day, 2 hours and 30 minutes to give 1.02:30:00.
        /// Null or empty text gives zero.
        /// </summary>
        public static TimeSpan ParseMultipleUnitsString(string time)
        {
            if (string.IsNullOrEmpty(time)) return TimeSpan.Zero;
            
            var timeSpan = TimeSpan.Zero;
            var parts = time.Split(' ');
            for (var p = 0; p < parts.Length; p += 2)
            {           
                timeSpan += ParseSingleUnitAbbreviation(parts, p);
            }

            return timeSpan;
        }

        private static TimeSpan ParseSingleUnit(string[] parts, int index)
        {
            // A non-numeric value token makes Convert.ToInt32 throw, and a value with no unit
            // token after it puts parts[index + 1] out of range.
            var value = Convert.ToInt32(parts[index]);
            var ts = TimeSpan.Zero;
            if (parts[index + 1] == "days") return ts.Add(TimeSpan.FromDays(value));
            if (parts[index + 1] == "hours") return ts.Add(TimeSpan.FromHours(value));
            if (parts[index + 1] == "minutes") return ts.Add(TimeSpan.FromMinutes(value));
            if (parts[index + 1] == "seconds") return ts.Add(TimeSpan.FromSeconds(value));
            return ts;
        }

        private static TimeSpan ParseSingleUnitAbbreviation(string[] parts, int index)
        {
            var value = Convert.ToInt32(parts[index]);
            var ts = TimeSpan.Zero;
            if (parts[index + 1] == "d") return ts.Add(TimeSpan.FromDays(value));
            if (parts[index + 1] == "hr") return ts.Add(TimeSpan.FromHours(value));
            if (parts[index + 1] == "min") return ts.Add(TimeSpan.FromMinutes(value));
            if (parts[index + 1] == "sec") return ts.Add(TimeSpan.FromSeconds(value));
            return ts;
        }
    }
}
