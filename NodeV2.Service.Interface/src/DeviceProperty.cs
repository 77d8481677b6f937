namespace NodeV2.Service.Interface
{
    /// <summary>
    /// Builders that send a whole saved section back to the controller, in the same
    /// { Set = { Section = ... } } shape as the builders in Commands.
    /// </summary>
    public static class DeviceProperty
    {
        public static object Program_A(Program program) => Commands.BuildProgram('A', program);

        public static object Program_B(Program program) => Commands.BuildProgram('B', program);

        public static object Program_C(Program program) => Commands.BuildProgram('C', program);

        public static object Station_1(Station station) => Commands.BuildStation(1, station);

        public static object Station_2(Station station) => Commands.BuildStation(2, station);

        public static object Station_3(Station station) => Commands.BuildStation(3, station);

        public static object Station_4(Station station) => Commands.BuildStation(4, station);

        public static object Seasonal_Adjust(SeasonalAdjust seasonalAdjust) => new { Set = new { Controller = seasonalAdjust } };
    }

    /// <summary>
    /// The seasonal trio of the Controller section, named as its fields.
    /// </summary>
    public class SeasonalAdjust
    {
        public SeasonalAdjust(int seasonAdjust, int[] seasonAdjustByMonth, bool seasonAdjustByMonthEnable)
        {
            SeasonAdjust = seasonAdjust;
            SeasonAdjustByMonth = seasonAdjustByMonth;
            SeasonAdjustByMonthEnable = seasonAdjustByMonthEnable;
        }

        public int SeasonAdjust { get; }
        public int[] SeasonAdjustByMonth { get; }
        public bool SeasonAdjustByMonthEnable { get; }
    }
}
