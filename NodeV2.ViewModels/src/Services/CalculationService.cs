/*
 * Computes watering times and next start times for a controller's three programs, A, B and C, from
 * the state held in a CommandModel. Daily totals take each station's run time, season-adjust it,
 * cap it at 18 h, sum the results and multiply by the number of used start slots. Weekly totals
 * scale that daily figure by how many days a week the program's schedule type waters. Next-start
 * searches first push the reference time past any programmable days off and click delay. They then
 * hand a date by ref to a per-schedule helper (weekday set, odd/even day or interval), which moves
 * it forward and returns a start minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Enums;
using ScheduleType = NodeV2.ViewModels.Schedule.WaterScheduleType;

namespace NodeV2.ViewModels.Services
{
    /// <summary>
    /// Keeps no state of its own, but the watering-day test reads the system clock rather than a
    /// passed time.
    /// </summary>
    public static class CalculationService
    {
        /// <summary>
        /// Value in a start-time slot meaning the slot is unused; the count of daily runs and
        /// several start-time searches skip it.
        /// </summary>
        public const int StartTimePlaceholder = 65535;

        /// <summary>
        /// Cap on one station's season-adjusted run: 18 h is 64,800 s.
        /// </summary>
        public const int MaxSingleRunAdjustedHours = 18;
        public const int MaxSingleRunAdjustedSeconds = MaxSingleRunAdjustedHours * 60 * 60;

        /// <summary>
        /// 24 h is 86,400 s, the cap on one program's daily total.
        /// </summary>
        public const int MaxDailyWateringHours = 24;
        public const int MaxDailyWateringSeconds = MaxDailyWateringHours * 60 * 60;

        /// <summary>
        /// Combined daily cap across programs, set equal to the single-program daily cap.
        /// </summary>
        public const int MaxDailyCombinedWateringHours = MaxDailyWateringHours;
        public const int MaxDailyCombinedWateringSeconds = MaxDailyWateringSeconds;

        /// <summary>
        /// Returns the seconds one program waters on a day it runs; e.g. run times 600 and 300,
        /// seasonal adjust 150 and two used starts give (900 + 450) × 2 = 2,700.
        /// </summary>
        public static int CalculateProgramDailyWateringTime(CommandModel readResult, char programCode,
            bool useSensorData = true)
        {
            // An unknown next watering time counts as no watering only while sensor data is
            // honoured; passing useSensorData false ignores that state.
            if (readResult.IsNextWateringTimeUnknown() && useSensorData)
            {
                return 0;
            }

            var programData = readResult.GetProgram(programCode);

            // Schedule type 0 with no day bits in the low seven bits (ScheduleDays % 128) yields
            // nothing.
            if (programData.ScheduleType == 0 && programData.ScheduleDays % 128 == 0)
            {
                return 0;
            }
            // A null StartTimes array counts as no starts, so the result becomes 0.
            var dailyWateringNumber = programData.StartTimes?.Count(x => x != StartTimePlaceholder) ?? 0;
            var stationRunTimes = programData.RunTime;
            // With PmvEnabled the first run-time entry is left out of the station sum.
            if (readResult.Controller.PmvEnabled)
            {
                stationRunTimes = programData.RunTime.Skip(1).ToArray();
            }
            var seasonAdjust = readResult.GetSeasonalAdjust();
            var dailyWateringSeconds = stationRunTimes.Sum(r => r.ToSingleStationCappedAdjustedTime(seasonAdjust)) * dailyWateringNumber;

            // Only the total is capped here; e.g. three starts of 10 h each give 108,000 s, cut to
            // 86,400.
            return Math.Min(MaxDailyWateringSeconds, dailyWateringSeconds);
        }

        /// <summary>
        /// Gives today's seconds per program, 0 for every program when the controller is off and 0
        /// for a program whose schedule does not water on the system's current date.
        /// </summary>
        public static (int totalSecondsPrA, int totalSecondsPrB, int totalSecondsPrC)
            GetTodaysWateringTime(CommandModel readResult)
        {
            if (readResult.Controller.ControllerOff)
            {
                return (0, 0, 0);
            }

            // An unknown schedule type makes IsTodayAWateringDay throw, and this method passes the
            // exception on.
            var programADailyWateringTime = IsTodayAWateringDay(readResult, 'A') ? CalculateProgramDailyWateringTime(readResult, 'A') : 0;
            var programBDailyWateringTime = IsTodayAWateringDay(readResult, 'B') ? CalculateProgramDailyWateringTime(readResult, 'B') : 0;
            var programCDailyWateringTime = IsTodayAWateringDay(readResult, 'C') ? CalculateProgramDailyWateringTime(readResult, 'C') : 0;
            return (programADailyWateringTime, programBDailyWateringTime, programCDailyWateringTime);
        }

        /// <summary>
        /// The result is a double because odd/even and interval schedules water a fractional number
        /// of days per week; it is not capped here.
        /// </summary>
        public static double GetWeeklyTimeInSeconds(CommandModel commandModel, bool useSensorData = true)
        {
            if (commandModel.IsNextWateringTimeUnknown() && useSensorData)
            {
                return 0;
            }

            var programATimeInSeconds = GetWeeklyProgramTimeInSeconds(commandModel, 'A', useSensorData);
            var programBTimeInSeconds = GetWeeklyProgramTimeInSeconds(commandModel, 'B', useSensorData);
            var programCTimeInSeconds = GetWeeklyProgramTimeInSeconds(commandModel, 'C', useSensorData);
            var totalTimeInSeconds = programATimeInSeconds + programBTimeInSeconds + programCTimeInSeconds;
            return totalTimeInSeconds;
        }

        /// <summary>
        /// Finds the next start of one program at or after now, as a date plus start minutes;
        /// DateTime.MaxValue means no start can be found.
        /// </summary>
        public static DateTime CalculateNextStartTime(CommandModel readResult, char programLetter, DateTime now, bool useSensorData = true)
        {
            var programData = readResult.GetProgram(programLetter);

            // A program never starts when every start slot is the placeholder or its run times sum
            // to 0; an empty start array also passes this All test.
            if (readResult.IsNextWateringTimeUnknown() && useSensorData ||
                programData.StartTimes.All(x => x == StartTimePlaceholder || programData.RunTime.Sum() == 0))
            {
                return DateTime.MaxValue;
            }

            var programmableDaysOff = readResult.Controller.ProgrammableDaysOff.UnixTimestampToDateTime();

            if (programData?.StartTimes == null || programData.StartTimes.Length == 0)
            {
                return DateTime.MinValue;
            }

            var clickDelayEndTime = readResult.GetClickDelayEndTime();

            // The search begins at the latest of the three times; e.g. with now at 08:00 and a
            // click delay ending at 14:30 that day, earlier start times that day are skipped.
            now = new[] { clickDelayEndTime, programmableDaysOff, now }.Max();
            // startDate is passed by ref to the helpers, which move it forward and return the
            // start minute; some set it to DateTime.MaxValue to mean no day qualifies.
            var startDate = now.Date;
            var startTime = 0;

            // An unlisted schedule type leaves startTime at 0, giving midnight of startDate.
            switch ((ScheduleType)programData.ScheduleType)
            {
                case ScheduleType.Day:
                    startTime = GetDaysOfWeekStartDateTime(programData, now, ref startDate);
                    break;
                case ScheduleType.OddEven:
                    startTime = GetNextOddEvenStartDateTime(programData, now, ref startDate);
                    break;
                case ScheduleType.Interval:
                    startTime = GetNextIntervalStartDateTime(programData, now, ref startDate);
                    break;
                default:
                    break;
            }

            if (startTime == StartTimePlaceholder || startDate == DateTime.MaxValue)
            {
                return DateTime.MaxValue;
            }

            // Rebuilding from year, month and day drops any time part before the minutes are
            // added; e.g. startTime 390 gives 06:30 on startDate.
            var dateTime = new DateTime(startDate.Year, startDate.Month, startDate.Day).AddMinutes(startTime);
            return dateTime;
        }

        /// <summary>
        /// A stored ManualRunTime of 0 is replaced by 1,800 s (30 min); any other value is returned
        /// as is.
        /// </summary>
        public static int GetDefaultManualStationRunTimeInSeconds(CommandModel readResult)
        {
            if (readResult.Controller.ManualRunTime == 0)
            {
                return 30 * 60;
            }

            return readResult.Controller.ManualRunTime;
        }

        /// <summary>
        /// Weekly seconds for one program are its daily total times the number of days a week its
        /// schedule waters.
        /// </summary>
        internal static double GetWeeklyProgramTimeInSeconds(CommandModel commandModel, char programCode, bool useSensorData = true)
        {
            var program = commandModel.GetProgram(programCode);
            double count = 0;
            switch (program.ScheduleType)
            {
                case (int)ScheduleType.Day:
                    // The low seven bits hold the weekday flags, and the count is the number of
                    // comma-separated names in the enum text; e.g. two set flags give two names
                    // and a count of 2.
                    var days = program.ScheduleDays % 128;
                    count = days == 0 ? 0 : ((DaysOfWeek)days).ToString().Split(',').Length;
                    break;
                case (int)ScheduleType.OddEven:
                    // Odd/even watering averages half of a seven-day week.
                    count = 3.5;
                    break;
                case (int)ScheduleType.Interval:
                    // An interval of 3 days waters 7 / 3 ≈ 2.33 times a week; a 0 interval divides
                    // to positive infinity in float, which the next line turns into 0.
                    count = (7 / (float)program.IntervalDayCount);
                    count = double.IsPositiveInfinity(count) ? 0 : count;
                    break;
                default:
                    break;
            }

            // useSensorData passes through, so an unknown next watering time also zeroes the daily
            // figure.
            var singleProgramDailyTotalTime = CalculateProgramDailyWateringTime(commandModel, programCode, useSensorData);
            var programWeeklyTotalTime = singleProgramDailyTotalTime * count;
            return programWeeklyTotalTime;
        }

        /// <summary>
        /// Returns false for a missing program, and while days off or a click delay are still in
        /// force.
        /// </summary>
        private static bool IsTodayAWateringDay(CommandModel readResult, char programCode)
        {
            var programData = readResult.GetProgram(programCode);
            if (programData == null)
            {
                return false;
            }
            var programmableDaysOff = readResult.Controller.ProgrammableDaysOff.UnixTimestampToDateTime();
            var clickDelayEndTime = readResult.GetClickDelayEndTime();

            var today = DateTime.Today;

            // Today's midnight is compared with the days-off end, so a days-off end later today
            // still blocks the whole day.
            if (today < programmableDaysOff || DateTime.Now < clickDelayEndTime)
            {
                return false;
            }

            switch ((ScheduleType)programData.ScheduleType)
            {
                case ScheduleType.Day:
                    return GetWateringDaysOfWeek(programData).Contains(today.GetTodayDaysOfWeek());
                case ScheduleType.OddEven:
                    return IsTodayOddEvenWateringDay(programData, today);
                case ScheduleType.Interval:
                    return IsTodayAnIntervalWateringDay(programData, today);
                default:
                    // An unknown schedule type throws rather than returning false.
                    throw new ArgumentException(programData.ScheduleType.ToString());
            }
        }

        /// <summary>
        /// Today is a watering day when it lies a whole number of intervals after the date of
        /// IntervalDayNext.
        /// </summary>
        private static bool IsTodayAnIntervalWateringDay(Program programData, DateTime today)
        {
            // IntervalDayNext is in Unix seconds, and only the UTC date part is kept.
            var intervalStartDate = DateTimeOffset.FromUnixTimeSeconds(programData.IntervalDayNext).Date;

            // An interval whose first date is still ahead has not begun, and a zero interval waters
            // on no day, so today is not a watering day.
            if (intervalStartDate > today || programData.IntervalDayCount == 0)
            {
                return false;
            }
            return NextWaterDayCount(today, intervalStartDate, programData.IntervalDayCount) == 0;
        }

        /// <summary>
        /// For weekday schedules, returns the start minute and moves startDate to the next watering
        /// weekday, wrapping into the next week; with no weekday bits set, startDate becomes
        /// DateTime.MaxValue.
        /// </summary>
        private static int GetDaysOfWeekStartDateTime(Program programData, DateTime now, ref DateTime startDate)
        {
            int startTime = 0;
            if (programData.ScheduleDays % 128 == 0)
            {
                startDate = DateTime.MaxValue;
                return startTime;
            }

            var todayDayOfWeek = now.GetTodayDaysOfWeek();

            var daysOfWeek = GetWateringDaysOfWeek(programData);

            DaysOfWeek nextDayOfWeek = new DaysOfWeek();
            // If a used start remains later today, today itself may be chosen (>=); otherwise only
            // later weekdays (>) qualify, compared by their enum values.
            if (programData.StartTimes.Any(t => t > now.TimeOfDay.TotalMinutes && t != StartTimePlaceholder))
            {
                nextDayOfWeek = daysOfWeek.FirstOrDefault(x => x >= todayDayOfWeek);
            }
            else
            {
                // FirstOrDefault gives default(DaysOfWeek) when no watering weekday follows within
                // this week.
                nextDayOfWeek = daysOfWeek.FirstOrDefault(x => x > todayDayOfWeek);
            }

            // When today is chosen, startDate is left unchanged and the earliest used start not
            // before now's minute is returned.
            if (nextDayOfWeek == todayDayOfWeek)
            {
                startTime = programData.StartTimes
                .OrderBy(x => x)
                .First(x => x >= now.TimeOfDay.TotalMinutes && x != StartTimePlaceholder);

                return startTime;
            }

            if (nextDayOfWeek == default(DaysOfWeek))
            {
                //starting over in the following week, getting first day of week
                nextDayOfWeek = daysOfWeek.First();
            }

            // The date is stepped one day at a time until the weekday matches; e.g. on a Friday
            // with only Monday set, three steps reach Monday.
            do
            {
                startDate = startDate.AddDays(1);
            } while (startDate.GetTodayDaysOfWeek() != nextDayOfWeek);

            // On a later day, the earliest start slot by value is used.
            startTime = programData.StartTimes.OrderBy(x => x).First();
            return startTime;
        }

        /// <summary>
        /// Maps System.DayOfWeek to DaysOfWeek by name, so the two enums must share day names or
        /// Enum.Parse throws.
        /// </summary>
        private static DaysOfWeek GetTodayDaysOfWeek(this DateTime today)
        {
            return (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), today.DayOfWeek.ToString());
        }

        /// <summary>
        /// Splits the weekday flags in the low seven bits into single values, in the order the enum
        /// text lists them.
        /// </summary>
        private static List<DaysOfWeek> GetWateringDaysOfWeek(Program programData)
        {
            return ((DaysOfWeek)(programData.ScheduleDays % 128)).ToString()
                .Split(',')
                .Select(x => (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), x))
                .ToList();
        }

        /// <summary>
        /// For odd/even schedules, returns the start minute and may move startDate to the next
        /// matching day; the default start is the earliest used slot, or 0 when every slot is the
        /// placeholder.
        /// </summary>
        internal static int GetNextOddEvenStartDateTime(Program programData, DateTime now, ref DateTime startDate)
        {
            var startTime = programData.StartTimes
                .OrderBy(x => x)
                .FirstOrDefault(x => x != StartTimePlaceholder);
            if (IsTodayOddEvenWateringDay(programData, now))
            {
                // If today qualifies and a used start is still ahead, the first later start is
                // returned with startDate unchanged; otherwise the date moves on and the earliest
                // used start applies.
                if (programData.StartTimes.Any(x => x > now.TimeOfDay.TotalMinutes && x != StartTimePlaceholder))
                {
                    startTime = programData.StartTimes
                        .OrderBy(x => x)
                        .First(x => x > now.TimeOfDay.TotalMinutes);
                }
                else
                {
                    startDate = GetNextOddEvenStartDate(programData, startDate);
                }
            }
            else
            {
                startDate = GetNextOddEvenStartDate(programData, startDate);
            }

            return startTime;
        }

        /// <summary>
        /// ScheduleDays at 256 or above selects even days and below 256 selects odd days; the 31st
        /// and 29 February qualify for neither.
        /// </summary>
        internal static bool IsTodayOddEvenWateringDay(Program programData, DateTime today)
        {
            var todayIsOddEvenWateringDay =
                programData.ScheduleDays >= 256 && today.Day % 2 == 0 ||
                programData.ScheduleDays < 256 && today.Day % 2 != 0;

            var isEndOfMonth = GetIsDateEndOfOddDayMonth(today);

            return todayIsOddEvenWateringDay && !isEndOfMonth;
        }

        /// <summary>
        /// True on the 31st and on 29 February, after which the next day has the same parity (31 →
        /// 1, 29 → 1 March).
        /// </summary>
        private static bool GetIsDateEndOfOddDayMonth(DateTime date)
        {
            return (date.Day == 29 && date.Month == 2) || date.Day == 31;
        }

        /// <summary>
        /// Moves startDate forward at least one day, to the next day of the program's parity; only
        /// odd/even programs are accepted.
        /// </summary>
        internal static DateTime GetNextOddEvenStartDate(Program programData, DateTime startDate)
        {
            if (programData.ScheduleType != (int)ScheduleType.OddEven)
            {
                throw new InvalidOperationException("Invalid schedule type");
            }

            // E.g. from the 7th, an even schedule advances to the 8th and an odd one to the 9th.
            if (programData.ScheduleDays >= 256)
            {
                do
                {
                    startDate = startDate.AddDays(1);

                } while (startDate.Day % 2 != 0);
            }
            else
            {
                do
                {
                    startDate = startDate.AddDays(1);

                } while (startDate.Day % 2 == 0);
            }

            // E.g. an odd schedule from the 30th of a 31-day month reaches the 31st, then moves to
            // the 1st.
            if (GetIsDateEndOfOddDayMonth(startDate))
            {
                //next day is also odd day
                startDate = startDate.AddDays(1);
            }
            return startDate;
        }

        /// <summary>
        /// For interval schedules, returns the start minute and sets startDate to the next interval
        /// day on or after now's date, counted from the date of IntervalDayNext in steps of
        /// IntervalDayCount.
        /// </summary>
        internal static int GetNextIntervalStartDateTime(Program programData, DateTime now, ref DateTime startDate)
        {
            int startTime;
            var today = now.Date;
            var intervalStartDate = DateTimeOffset.FromUnixTimeSeconds(programData.IntervalDayNext).Date;
            var dayCount = programData.IntervalDayCount;

            // A zero interval waters on no day, as in the weekly total.
            if (dayCount == 0)
            {
                startDate = DateTime.MaxValue;
                return 0;
            }

            // An interval that has not begun starts on its first date, at its earliest slot.
            if (intervalStartDate > today)
            {
                startDate = intervalStartDate;
                startTime = programData.StartTimes
                    .OrderBy(x => x)
                    .First();
                return startTime;
            }

            // Gives the days from now's date to the next interval day, or 0 when today is one.
            var nextWaterDayCount = NextWaterDayCount(startDate, intervalStartDate, dayCount);
            // A past interval start with today off-cycle jumps ahead; e.g. interval start on the
            // 1st, interval 3 and now on the 5th give 4 mod 3 = 1, so 2 days ahead, to the 7th.
            if (programData.IntervalDayNext != 0 && intervalStartDate < today && nextWaterDayCount != 0)
            {
                startDate = startDate.AddDays(nextWaterDayCount);

                startTime = programData.StartTimes
                    .OrderBy(x => x)
                    .First();
                return startTime;
            }

            // Otherwise today is the watering day: a later used start today wins, or else the next
            // cycle dayCount days on, at its earliest used slot (0 when there is none).
            if (programData.StartTimes
                .Any(x => x != StartTimePlaceholder && x > now.TimeOfDay.TotalMinutes))
            {
                startTime = programData.StartTimes
                    .OrderBy(x => x)
                    .First(x => x > now.TimeOfDay.TotalMinutes);
            }
            else
            {
                startDate = startDate.AddDays(dayCount);

                startTime = programData.StartTimes
                        .Where(x => x != StartTimePlaceholder)
                        .OrderBy(x => x)
                        .FirstOrDefault();
            }

            return startTime;
        }

        /// <summary>
        /// Turns the remainder of the day gap divided by the interval into the days left in the
        /// cycle; e.g. gap 7 with interval 3 leaves remainder 1 and returns 2, while gap 6 returns
        /// 0.
        /// </summary>
        private static int NextWaterDayCount(DateTime startDate, DateTime intervalStartDate, int intervalDayCount)
        {
            // An interval start equal to TimeEpoch's epoch start is treated as due today,
            // returning 0.
            if (intervalStartDate == TimeEpoch.UnixEpoch.EpochStart.DateTime)
            {
                return 0;
            }

            // Callers pass date-only values here, so TotalDays is a whole number and the cast
            // keeps it exact.
            var dayDifferenceMod = (int)((startDate - intervalStartDate).TotalDays % intervalDayCount);
            dayDifferenceMod = (dayDifferenceMod > 0)
                ? intervalDayCount - dayDifferenceMod
                : dayDifferenceMod;

            return dayDifferenceMod;
        }

        /// <summary>
        /// Time elapsed since the rain sensor's restore timestamp.
        /// </summary>
        internal static TimeSpan GetTimeSinceRainStopped(CommandModel readResult, DateTime now)
        {
            return now - readResult.Sensor.ClickSensorRestore.UnixTimestampToDateTime();
        }

        /// <summary>
        /// E.g. a 3,600 s click delay with 1,000 s elapsed since restore leaves 2,600; the result
        /// goes negative once the delay has passed.
        /// </summary>
        public static int GetRemainingSecondsInClikDelay(CommandModel readResult, DateTime now)
        {
            return readResult.Controller.ClickDelaySeconds - (int)GetTimeSinceRainStopped(readResult, now).TotalSeconds;
        }

        /// <summary>
        /// Adds the three programs' unadjusted run-time sums, then season-adjusts the total and
        /// caps it once at 24 h instead of capping each program.
        /// </summary>
        internal static int GetAllProgramRunTimesInSeconds(CommandModel commandModel)
        {
            return ToDailyCappedAdjustedTime(GetProgramRunTimeInSeconds(commandModel, 'A', false)
                   + GetProgramRunTimeInSeconds(commandModel, 'B', false)
                   + GetProgramRunTimeInSeconds(commandModel, 'C', false), commandModel.GetSeasonalAdjust());
        }

        /// <summary>
        /// With cap set, the sum is season-adjusted and capped at 24 h; without it, the raw sum is
        /// returned unadjusted.
        /// </summary>
        internal static int GetProgramRunTimeInSeconds(CommandModel commandModel, char programCode, bool cap = true)
        {
            var pRunTime = commandModel.GetProgram(programCode).RunTime.Sum();
            if (cap)
            {
                return ToDailyCappedAdjustedTime(pRunTime, commandModel.GetSeasonalAdjust());
            }
            else
            {
                return pRunTime;
            }
        }

        /// <summary>
        /// Scales a run time by a seasonal percentage and rounds to the nearest second; e.g. 600 s
        /// at 150 gives 900, while 5 s at 50 gives 2.5, which Math.Round's default to-even rounding
        /// makes 2.
        /// </summary>
        public static int ToAdjustedTime(this int runTime, int seasonAdjust)
        {
            double days = seasonAdjust / 100d;
            var seconds = runTime * days;
            return (int)Math.Round(seconds);
        }

        /// <summary>
        /// Caps one station's adjusted time at 64,800 s.
        /// </summary>
        public static int ToSingleStationCappedAdjustedTime(this int runTime, int seasonAdjust)
        {
            return ToCappedAdjustedTime(runTime, seasonAdjust, TimeSpan.FromHours(MaxSingleRunAdjustedHours));
        }

        internal static int GetCappedAdjustedWeeklyTimeInSeconds(CommandModel current, bool useSensorData)
        {
            var weeklyTotalSeconds = GetWeeklyTimeInSeconds(current, useSensorData);
            // Caps the weekly figure at one week, 604,800 s; the double is truncated to int before
            // the comparison.
            return Math.Min(7 * 24 * 60 * 60, (int)weeklyTotalSeconds);
        }

        /// <summary>
        /// E.g. 72,000 s at 150 becomes 108,000, which is cut to 86,400.
        /// </summary>
        public static int ToDailyCappedAdjustedTime(this int totalRunTime, int seasonAdjust)
        {
            return ToCappedAdjustedTime(totalRunTime, seasonAdjust, TimeSpan.FromHours(MaxDailyWateringHours));
        }

        /// <summary>
        /// Adjusts first and caps second, so the cap limits the adjusted time rather than the
        /// input.
        /// </summary>
        internal static int ToCappedAdjustedTime(this int runTime, int seasonAdjust, TimeSpan cap)
        {
            return (int)Math.Min(runTime.ToAdjustedTime(seasonAdjust), cap.TotalSeconds);
        }
    }
}
