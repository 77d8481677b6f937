/*
 * Three programming modes, numbered from zero in declaration order.
 */
namespace NodeV2.ViewModels
{
    public enum ProgrammingModeTypes
    {
        DayOfWeek,
        OddEven,
        WaterSkip
    }
}
