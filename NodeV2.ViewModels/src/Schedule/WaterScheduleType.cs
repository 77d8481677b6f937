/*
 * Three watering schedule kinds, numbered from zero in declaration order.
 */
namespace NodeV2.ViewModels.Schedule
{
    public enum WaterScheduleType
    {
        Day,
        OddEven,
        Interval
    }
}
