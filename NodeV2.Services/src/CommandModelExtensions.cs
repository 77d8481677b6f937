/*
 * Extension helpers over the device's command model hand out the four fixed station slots and the
 * three program slots (A to C), either as collections or by key, and trim them to the controller's
 * station count where noted. They also derive status flags from the controller state byte, the
 * sensor readings and the sensor settings. The flag helpers build on each other through the
 * private SoilOrRainOff check. Past the null-model guards, most helpers read Controller, State or
 * Sensor directly, so those sections must be present.
 */
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NodeV2.Services
{
    public static class CommandModelExtensions
    {
        /// <summary>
        /// Lazy iterator: each station's Number is assigned just before that station is yielded. A
        /// caller that stops early, such as Take with a station count of 2, therefore leaves the
        /// later stations' numbers as they were.
        /// </summary>
        public static IEnumerable<StationState> GetStationStates(this State state)
        {
            state.Station_1.Number = 1;
            yield return state.Station_1;

            state.Station_2.Number = 2;
            yield return state.Station_2;

            state.Station_3.Number = 3;
            yield return state.Station_3;

            state.Station_4.Number = 4;
            yield return state.Station_4;
        }

        /// <summary>
        /// A null model or a missing State gives an empty array; otherwise the first StationCount
        /// states are returned, so a count of 3 gives stations 1 to 3 with their numbers set.
        /// </summary>
        public static StationState[] StationStates(this CommandModel model)
        {
            if (model?.State == null)
                return new StationState[0];

            return model.State.GetStationStates().Take(model.Controller.StationCount).ToArray();
        }

        public static Station[] Stations(this CommandModel model)
        {
            if (model == null)
                return new Station[0];

            var stations = new List<Station>
            {
                model.Station_1,
                model.Station_2,
                model.Station_3,
                model.Station_4,
            };

            return stations.Take(model.Controller.StationCount).ToArray();
        }

        /// <summary>
        /// Station numbers are 1-based; a null model or any number outside 1 to 4 gives null.
        /// </summary>
        public static Station GetStation(this CommandModel model, int stationNumber)
        {
            if (model == null)
                return null;

            return stationNumber switch
            {
                1 => model.Station_1,
                2 => model.Station_2,
                3 => model.Station_3,
                4 => model.Station_4,
                _ => null,
            };
        }

        public static Program GetProgram(this CommandModel model, char programLetter)
        {
            if (model == null)
                return null;

            return programLetter switch
            {
                'A' => model.Program_A,
                'B' => model.Program_B,
                'C' => model.Program_C,
                _ => null,
            };
        }

        /// <summary>
        /// Returns the station's run time from each program in A, B, C order; because stationNumber
        /// is 1-based, station 1 reads index 0 of every RunTime array.
        /// </summary>
        public static int[] StationDefaultRunTimes(this CommandModel model, int stationNumber) =>
            new[]
            {
                model.Program_A.RunTime[(stationNumber - 1)],
                model.Program_B.RunTime[(stationNumber - 1)],
                model.Program_C.RunTime[(stationNumber - 1)],
            };


        public static List<Program> Programs(this CommandModel model)
        {
            if (model == null)
                return null;

            var programs = new List<Program>
            {
                model.Program_A,
                model.Program_B,
                model.Program_C,
            };

            return programs;
        }

        /// <summary>
        /// A null model yields 100. With month-based adjustment enabled, the current local month
        /// picks the entry, so July (Month 7) reads index 6 and SeasonAdjustByMonth needs at least
        /// twelve entries; otherwise the single SeasonAdjust value is used.
        /// </summary>
        public static int GetSeasonalAdjust(this CommandModel model)
        {
            if (model == null)
                return 100;

            if (model.Controller.SeasonAdjustByMonthEnable)
                return model.Controller.SeasonAdjustByMonth[DateTime.Now.Month - 1];

            return model.Controller.SeasonAdjust;
        }

        /// <summary>
        /// Converts the stored restore timestamp with UnixTimestampToDateTime and adds the
        /// configured delay, so a delay of 600 gives a time ten minutes after the restore moment.
        /// </summary>
        public static DateTime GetClickDelayEndTime(this CommandModel readResult) =>
            readResult.Sensor.ClickSensorRestore
                .UnixTimestampToDateTime()
                .AddSeconds(readResult.Controller.ClickDelaySeconds);

        /// <summary>
        /// True when the state is unknown (null model or null State). Also true when the controller
        /// is soil-off, rain-off or system-off, or when an enabled soil or rain sensor is
        /// triggered. A rain delay alone does not count here.
        /// </summary>
        public static bool IsNextWateringTimeUnknown(this CommandModel readResult)
        {
            if (readResult?.State == null)
                return true;

            return readResult.SoilOrRainOff()
                || readResult.IsSoilMoistureSensorTriggered()
                || readResult.IsRainClikTriggered()
                || readResult.IsControllerOff();
        }

        public static bool IsControllerOff(this CommandModel readResult) =>
            readResult.State.ControllerState == (byte)ControllerState.SystemOff;

        /// <summary>
        /// Suspended means soil-off, rain-off or rain delay; unlike IsNextWateringTimeUnknown, it
        /// ignores live sensor readings and the system-off state.
        /// </summary>
        public static bool IsControllerSuspended(this CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;
            return readResult.SoilOrRainOff()
                || controllerState == ControllerState.RainDelay;
        }

        private static bool SoilOrRainOff(this CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;
            return controllerState == ControllerState.SoilOff
                || controllerState == ControllerState.RainOff;
        }

        public static bool IsSoilMoistureSensorTriggered(this CommandModel readResult)
        {
            var soilSensorEnabled = readResult.Controller.SoilSensorEnabled;
            var triggerLevel = readResult.Sensor.MoistureSensor >= readResult.Controller.SoilTriggerLevel;
            return soilSensorEnabled && triggerLevel;
        }

        public static bool IsRainClikTriggered(this CommandModel readResult)
        {
            var clikSensorEnabled = readResult.Controller.ClickSensorEnabled;
            var rainClicktriggerLevel = readResult.Sensor.ClickSensorActive;
            return rainClicktriggerLevel && clikSensorEnabled;
        }

        /// <summary>
        /// True in the window after the rain sensor has restored: the sensor is enabled, it no
        /// longer reports active, and the restore time plus the delay is still ahead of the current
        /// local time.
        /// </summary>
        public static bool IsClikDelayActive(this CommandModel readResult)
        {
            var clikSensorEnabled = readResult.Controller.ClickSensorEnabled;
            var isRainClikActive = readResult.Sensor.ClickSensorActive;
            var clikDelayIsInFuture = readResult.GetClikDelayFinishTime() > DateTime.Now;
            return clikSensorEnabled && !isRainClikActive && clikDelayIsInFuture;
        }

        public static DateTime GetClikDelayFinishTime(this CommandModel readResult) =>
            readResult.Sensor.ClickSensorRestore.UnixTimestampToDateTime()
                + TimeSpan.FromSeconds(readResult.Controller.ClickDelaySeconds);
    }
}
