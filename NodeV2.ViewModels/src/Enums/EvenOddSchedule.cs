/*
 * Both values, 128 and 256, lie above every DaysOfWeek bit.
 */
namespace NodeV2.ViewModels.Enums
{
    public enum EvenOddSchedule
    {
        OddDays = 128,
        EvenDays = 256
    }
}
