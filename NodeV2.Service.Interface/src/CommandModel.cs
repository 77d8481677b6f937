/*
 * Models the controller's data as JSON sections and builds the command objects that read or change
 * it. CommandModel mirrors a full read with Controller, Sensor, HunterCustom, four programs, four
 * stations, Manual and State sections, while each wrapper class holds one section. Commands
 * returns anonymous objects: reads are { Read = name }, and writes nest only the fields to change
 * under Set and a section name. BuildProgram and BuildStation pick the section key from a letter
 * or a number. MainRestoreCommand and RestoreAllStations rebuild writes from a model read earlier.
 */
using System.Linq;
using Newtonsoft.Json;

namespace NodeV2.Service.Interface
{
    /// <summary>
    /// Single-section envelopes, each matching a reply whose top level holds just that one section
    /// key.
    /// </summary>
    public class ControllerWrapper
    {
        public Controller Controller { get; set; }
    }

    public class SensorWrapper
    {
        public Sensor Sensor { get; set; }
    }

    public class StateWrapper
    {
        public State State { get; set; }
    }

    /// <summary>
    /// Property names are the JSON section keys, so renaming one breaks matching, and sections
    /// missing from a reply stay null. Program_T exists here although BuildProgram accepts only A,
    /// B and C.
    /// </summary>
    public class CommandModel
    {
        public Controller Controller { get; set; }
        public Sensor Sensor { get; set; }
        public HunterCustom HunterCustom { get; set; }
        public Program Program_A { get; set; }
        public Program Program_B { get; set; }
        public Program Program_C { get; set; }
        public Program Program_T { get; set; }
        public Station Station_1 { get; set; }
        public Station Station_2 { get; set; }
        public Station Station_3 { get; set; }
        public Station Station_4 { get; set; }
        public Manual Manual { get; set; }
        public State State { get; set; }
    }

    public class Controller
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string VersionLetter { get; set; }

        /// <summary>
        /// JsonProperty maps the wire key BLVersion onto this longer name, so the C# name can
        /// change freely but the attribute value cannot. BluetoothVersion below works the same way
        /// with BTVersion.
        /// </summary>
        [JsonProperty(PropertyName = "BLVersion")]
        public string BootloaderVersion { get; set; }

        [JsonProperty(PropertyName = "BTVersion")]
        public string BluetoothVersion { get; set; }

        /// <summary>
        /// RestoreAllStations accepts a station count of 1, 2 or 4 but not 3, although BuildStation
        /// allows station 3.
        /// </summary>
        public int StationCount { get; set; }
        public int SerialNumber { get; set; }
        /// <summary>
        /// Written by SetCurrentDateTime, and by MainRestoreCommand, which takes the value from its
        /// argument rather than from this field.
        /// </summary>
        public long CurrentTime { get; set; }
        public int LogCount { get; set; }
        public int SeasonAdjust { get; set; }
        public bool SeasonAdjustByMonthEnable { get; set; }
        /// <summary>
        /// MonthlySeasonAdjust rejects any array whose length is not 12, one entry per month.
        /// </summary>
        public int[] SeasonAdjustByMonth { get; set; }
        public int StationDelay { get; set; }
        public bool PmvEnabled { get; set; }
        /// <summary>
        /// Written by SetProgrammableDaysOff and restored by MainRestoreCommand.
        /// </summary>
        public long ProgrammableDaysOff { get; set; }
        public bool ControllerOff { get; set; }
        public bool ClickSensorEnabled { get; set; }
        public int ClickDelaySeconds { get; set; }
        public bool SoilSensorEnabled { get; set; }
        public int SoilTriggerLevel { get; set; }
        public bool SensorBypassEnabled { get; set; }
        /// <summary>
        /// Written alone by UpdateLastBatteryChangedDate and also restored by MainRestoreCommand.
        /// </summary>
        public long BatteryChangeDate { get; set; }
        public long SettingsChangeDate { get; set; }
        public int ManualRunTime { get; set; }
    }

    public class Sensor
    {
        public int Battery { get; set; }
        public int MoistureSensor { get; set; }
        public bool ClickSensorActive { get; set; }
        public long ClickSensorRestore { get; set; }
        public long ProgrammableOffRestore { get; set; }
    }

    public class HunterCustom
    {
        public int DebugBits { get; set; }
        public bool FastClock { get; set; }
        public bool FactoryReset { get; set; }
    }

    /// <summary>
    /// Commands writes StartTimes and RunTime as whole arrays, so a change sends the full array
    /// rather than one element.
    /// </summary>
    public class Program
    {
        public string Name { get; set; }
        public int ScheduleType { get; set; }
        public int ScheduleDays { get; set; }
        public int IntervalDayCount { get; set; }
        public long IntervalDayNext { get; set; }
        public int[] StartTimes { get; set; }
        public int[] RunTime { get; set; }
    }

    /// <summary>
    /// Commands.Station writes all three fields together, while StationName writes only Name.
    /// </summary>
    public class Station
    {
        public string Name { get; set; }
        public int Cycle { get; set; }
        public int Soak { get; set; }
    }

    /// <summary>
    /// Each manual command fills only some fields: ManualProgram sets the letter, ManualStation the
    /// number and run time, ManualRunAll letter "T" with a run time, and Stop only StopAll.
    /// </summary>
    public class Manual
    {
        public string ProgramLetter { get; set; }
        public int StationNumber { get; set; }
        public int RunTime { get; set; }
        public bool StopAll { get; set; }
    }

    /// <summary>
    /// Live status section, with one StationState per fixed station slot.
    /// </summary>
    public class State
    {
        public int ControllerState { get; set; }
        public bool ClickSensorState { get; set; }
        public int SoilSensorPercentage { get; set; }
        public int NextWaterTime { get; set; }
        public long DailyRunTime { get; set; }
        public StationState Station_1 { get; set; }
        public StationState Station_2 { get; set; }
        public StationState Station_3 { get; set; }
        public StationState Station_4 { get; set; }
    }

    /// <summary>
    /// One slot's live status, held as three plain integers.
    /// </summary>
    public class StationState
    {
        public int Number { get; set; }
        public int State { get; set; }
        public int Remaining { get; set; }
    }

    /// <summary>
    /// Every member builds a fresh anonymous object on each call or get. The property names become
    /// the JSON keys, so their spelling must match exactly.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// ReadAll asks for every section, while the Section_ reads below each ask for one section,
        /// and Log and LastRun ask for those records.
        /// </summary>
        public static object ReadAll
        {
            get { return new { Read = "All" }; }
        }

        public static object ReadSensor
        {
            get { return new { Read = "Section_Sensor" }; }
        }

        public static object ReadController
        {
            get { return new { Read = "Section_Controller" }; }
        }

        public static object ReadLog
        {
            get { return new { Read = "Log" }; }
        }

        public static object ReadState
        {
            get { return new { Read = "Section_State" }; }
        }

        /// <summary>
        /// Also sends SeasonAdjustByMonthEnable = false in the same write, so choosing one global
        /// value turns the per-month flag off.
        /// </summary>
        public static object GlobalSeasonAdjust(int val)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        SeasonAdjust = val,
                        SeasonAdjustByMonthEnable = false
                    }
                }
            };
        }

        public static object ControllerName(string name)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        Name = name
                    }
                }
            };
        }

        public static object ControllerOff(bool setting)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        ControllerOff = setting
                    }
                }
            };
        }

        /// <summary>
        /// Writes only CurrentTime, passing the value as given with no conversion.
        /// </summary>
        public static object SetCurrentDateTime(long unixDateTime)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        CurrentTime = unixDateTime
                    }
                }
            };
        }

        public static object ClickSensor(bool setting)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        ClickSensorEnabled = setting
                    }
                }
            };
        }

        /// <summary>
        /// Clearing is expressed as a write of LogCount = 0 in the Controller section, not as a
        /// separate command.
        /// </summary>
        public static object ClearLog
        {
            get
            {
                return new
                {
                    Set = new
                    {
                        Controller = new
                        {
                            LogCount = 0
                        }
                    }
                };
            }
        }

        public static object SensorBypass(bool setting)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        SensorBypassEnabled = setting
                    }
                }
            };
        }

        public static object PumpMasterValve(bool setting)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        PmvEnabled = setting
                    }
                }
            };
        }

        public static object DelayBetweenStations(int numberOfSeconds)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        StationDelay = numberOfSeconds
                    }
                }
            };
        }

        /// <summary>
        /// Goes to the HunterCustom section, unlike the Controller settings above.
        /// </summary>
        public static object FactoryReset
        {
            get
            {
                return new
                {
                    Set = new
                    {
                        HunterCustom = new
                        {
                            FactoryReset = true
                        }
                    }
                };
            }
        }

        public static object ReadLastRun
        {
            get { return new { Read = "LastRun" }; }
        }
        
        /// <summary>
        /// Copies the saved Controller settings and the whole Sensor section into one write.
        /// CurrentTime comes from the argument instead of the saved value, so an old clock is not
        /// written back. Name, the versions, StationCount, SerialNumber, LogCount and ManualRunTime
        /// are left out. A null commandModel or Controller throws NullReferenceException when the
        /// fields are read.
        /// </summary>
        public static object MainRestoreCommand(CommandModel commandModel, long currentTime)
        {
            return new 
            {
                Set = new 
                { 
                    Controller = new
                    {
                        CurrentTime = currentTime,
                        SeasonAdjust = commandModel.Controller.SeasonAdjust,
                        SeasonAdjustByMonthEnable = commandModel.Controller.SeasonAdjustByMonthEnable,
                        SeasonAdjustByMonth = commandModel.Controller.SeasonAdjustByMonth,
                        StationDelay = commandModel.Controller.StationDelay,
                        PmvEnabled = commandModel.Controller.PmvEnabled,
                        ProgrammableDaysOff = commandModel.Controller.ProgrammableDaysOff,
                        ControllerOff = commandModel.Controller.ControllerOff,
                        ClickSensorEnabled = commandModel.Controller.ClickSensorEnabled,
                        ClickDelaySeconds = commandModel.Controller.ClickDelaySeconds,
                        SoilSensorEnabled = commandModel.Controller.SoilSensorEnabled,
                        SoilTriggerLevel = commandModel.Controller.SoilTriggerLevel,
                        SensorBypassEnabled = commandModel.Controller.SensorBypassEnabled,
                        BatteryChangeDate = commandModel.Controller.BatteryChangeDate,
                        SettingsChangeDate = commandModel.Controller.SettingsChangeDate
                    },
                    Sensor = commandModel.Sensor
                }
            };
        }

        public static object UpdateLastBatteryChangedDate(long selectedDate)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        BatteryChangeDate = selectedDate
                    }
                }
            };
        }

        /// <summary>
        /// The four Program setters delegate to BuildProgram, so each one throws for any letter
        /// other than upper-case A, B or C.
        /// </summary>
        public static object ProgramName(char program, string name)
        {
            return BuildProgram(program, new { Name = name });
        }

        public static object ProgramStartTimes(char program, int[] startTimesInMinutes)
        {
            return BuildProgram(program, new { StartTimes = startTimesInMinutes });
        }

        public static object ProgramRunTime(char program, int[] runTimesInSeconds)
        {
            return BuildProgram(program, new { RunTime = runTimesInSeconds });
        }

        /// <summary>
        /// Sends all four watering-day fields together, so the schedule type and its day data
        /// change in one write.
        /// </summary>
        public static object ProgramWaterDays(char program, int scheduleType, int scheduleDays, int intervalDayCount, long intervalDayNext)
        {
            return BuildProgram(program, new { ScheduleType = scheduleType, ScheduleDays = scheduleDays, IntervalDayCount = intervalDayCount, IntervalDayNext = intervalDayNext });
        }

        /// <summary>
        /// stationCount sets how many Station_n keys are written: 1, 2 or 4, while 3 or any other
        /// value throws. Stations are taken in argument order, so at least stationCount must be
        /// passed or indexing throws, and extras are ignored. For example, stationCount 2 with
        /// three stations writes Station_1 and Station_2 only.
        /// </summary>
        public static object RestoreAllStations(int stationCount, params Station[] stations)
        {
            // Copies the params array, so a null array throws here before the switch is reached.
            var stationsInOrder = stations.ToArray();
            switch (stationCount)
            {
                case 1:
                    return new
                    {
                        Set = new
                        {
                            Station_1 = stationsInOrder[0]
                        }
                    };

                case 2:
                    return new
                    {
                        Set = new
                        {
                            Station_1 = stationsInOrder[0],
                            Station_2 = stationsInOrder[1]
                        }
                    };

                case 4:
                    return new
                    {
                        Set = new
                        {
                            Station_1 = stationsInOrder[0],
                            Station_2 = stationsInOrder[1],
                            Station_3 = stationsInOrder[2],
                            Station_4 = stationsInOrder[3]
                        }
                    };

                default:
                    throw new System.Exception("Controller should either have 1, 2, or 4 stations.");
            }
        }

        /// <summary>
        /// Sends name, cycle and soak together, unlike StationName, and the station number goes
        /// through BuildStation.
        /// </summary>
        public static object Station(int stationNumber, string name, int cycleSeconds, int soakSeconds)
        {
            return BuildStation(stationNumber, new { Name = name, Cycle = cycleSeconds, Soak = soakSeconds });
        }

        public static object StationName(int stationNumber, string name)
        {
            return BuildStation(stationNumber, new { Name = name });
        }

        /// <summary>
        /// Wraps a partial program object under its section key. The match is case-sensitive, so
        /// 'a' throws like any other unknown letter, and 'T' has no case.
        /// </summary>
        internal static object BuildProgram(char program, object setObject)
        {
            switch (program)
            {
                case 'A':
                    return new { Set = new { Program_A = setObject } };
                case 'B':
                    return new { Set = new { Program_B = setObject } };
                case 'C':
                    return new { Set = new { Program_C = setObject } };
                default: throw new System.Exception("Bad program letter");
            }
        }

        /// <summary>
        /// Maps station numbers 1 to 4 to their section keys and throws for any other number,
        /// including 0.
        /// </summary>
        internal static object BuildStation(int station, object setObject)
        {
            switch (station)
            {
                case 1: return new { Set = new { Station_1 = setObject } };
                case 2: return new { Set = new { Station_2 = setObject } };
                case 3: return new { Set = new { Station_3 = setObject } };
                case 4: return new { Set = new { Station_4 = setObject } };
                default : throw new System.Exception("Bad station number");
            }
        }

        /// <summary>
        /// The program letters ManualProgram takes.
        /// </summary>
        public static class ManualPrograms
        {
            /// <summary>
            /// These match the letters BuildProgram accepts, while ManualRunAll uses "T" directly.
            /// </summary>
            public const string A = "A", B = "B", C = "C";
        }

        /// <summary>
        /// The letter is passed through without checking, unlike BuildProgram.
        /// </summary>
        public static object ManualProgram(string programLetter)
        {
            return new { Set = new { Manual = new { ProgramLetter = programLetter } } };
        }

        /// <summary>
        /// stationNumber goes into the payload unchecked, unlike BuildStation.
        /// </summary>
        public static object ManualStation(int stationNumber, int runTimeInSeconds)
        {
            return new { Set = new { Manual = new { StationNumber = stationNumber, RunTime = runTimeInSeconds } } };
        }

        public static object ManualRunAll(int runTimeInSeconds)
        {
            return new { Set = new { Manual = new { ProgramLetter = "T", RunTime = runTimeInSeconds } } };
        }

        /// <summary>
        /// Sends only StopAll, with no program or station.
        /// </summary>
        public static object Stop()
        {
            return new { Set = new { Manual = new { StopAll = true } } };
        }

        public static object SetProgrammableDaysOff(long unixDateTime)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        ProgrammableDaysOff = unixDateTime
                    }
                }
            };
        }

        /// <summary>
        /// Toggles the per-month flag alone, whereas GlobalSeasonAdjust also clears it.
        /// </summary>
        public static object EnableMonthlySeasonalAdjust(bool enable)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        SeasonAdjustByMonthEnable = enable
                    }
                }
            };
        }

        /// <summary>
        /// Throws before building anything unless exactly 12 values are given, and a null array
        /// throws NullReferenceException on Length. The array is referenced, not copied, so
        /// changing it before the payload is used changes the payload.
        /// </summary>
        public static object MonthlySeasonAdjust(int[] seasonalAdjust)
        {
            if (seasonalAdjust.Length != 12)
            {
                throw new System.Exception("Bad monthly seasonal adjust data");
            }

            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        SeasonAdjustByMonth = seasonalAdjust
                    }
                }
            };
        }

        public static object ClickDelay(int selectedClikDelay)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        ClickDelaySeconds = selectedClikDelay
                    }
                }
            };
        }

        /// <summary>
        /// Sends the trigger level and the enable flag in one write.
        /// </summary>
        public static object SetMoistureLevelTrigger(int selectedMoistureLevel, bool sensorEnabled)
        {
            return new
            {
                Set = new
                {
                    Controller = new
                    {
                        SoilTriggerLevel = selectedMoistureLevel,
                        SoilSensorEnabled = sensorEnabled
                    }
                }
            };
        }

        public static object SetManualRuntime(int numberOfSeconds)
        {
            return new
            {
                Set = new 
                {
                    Controller = new
                    {
                        ManualRunTime = numberOfSeconds
                    }
                }
            };
        }
    }
}
