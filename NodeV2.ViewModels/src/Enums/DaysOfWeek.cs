/*
 * Each day is its own bit, so several days combine with bitwise OR; Default means no days.
 */
using System;

namespace NodeV2.ViewModels.Enums
{
    [Flags]
    public enum DaysOfWeek
    {
        Default = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }
}
