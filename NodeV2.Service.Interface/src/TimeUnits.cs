/*
 * Enumerates time units, whose values are not in size order, since Months is 5.
 */
namespace NodeV2.Service.Interface
{
    public enum TimeUnits
    {
        Unknown = 0,
        Days = 1,
        Hours = 2,
        Minutes = 3,
        Seconds = 4,
        Months = 5
    }
}
