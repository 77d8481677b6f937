/*
 * Builds watering calendars as date-to-bool dictionaries. The forward view merges programs A, B
 * and C of a CommandModel over 90 days. It marks each qualifying day true, or false when it falls
 * in the controller's days off or click delay. The backward view reads the static HistoricalLogs,
 * which must be set first, and marks logged watering events of the last six months. DoesDayQualify
 * holds the weekday, odd/even and interval rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeV2.Services;
using NodeV2.Services.Data;
using NodeV2.Utilities;
using NodeV2.Service.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NodeV2.ViewModels.Services
{
    public static class WateringScheduleService
    {
        public static Logs HistoricalLogs { get; set; }


        public static Dictionary<DateTime, bool> Get90DayWateringSchedule(CommandModel commandModel, DateTime startDate)
        {
            var wateringCalendar = new Dictionary<DateTime, bool>();
            AddDaysFromProgram(wateringCalendar, commandModel.Program_A, startDate, commandModel);
            AddDaysFromProgram(wateringCalendar, commandModel.Program_B, startDate,commandModel);
            AddDaysFromProgram(wateringCalendar, commandModel.Program_C, startDate,commandModel);

            return wateringCalendar;
        }

        public static Dictionary<DateTime, bool> Get6MonthHistoricalWateringSchedule()
        {
            var wateringCalendar = new Dictionary<DateTime, bool>();
            if (HistoricalLogs == null || !HistoricalLogs.Log.Any())
            {
                return wateringCalendar;
            }

            var wateringEvents = new List<int> {1, 2, 3};

            // Only entries whose first event code is in wateringEvents count; keys are full
            // timestamps, so two events on one day give two keys, and TryAdd drops exact repeats.
            HistoricalLogs.Log
                .Where(l => wateringEvents.Contains(l.Event.First()) && l.Time.UnixTimestampToDateTime() >= DateTime.Now.AddMonths(-6))
                .OrderByDescending(l => l.Time)
                .ForEach(l => wateringCalendar.TryAdd(l.Time.UnixTimestampToDateTime(), true));

            return wateringCalendar;
        }
 
        private static void AddDaysFromProgram(Dictionary<DateTime, bool> wateringCalendar, Program program, DateTime startDate, CommandModel commandModel)
        {
            // Dates an earlier program already added are skipped; the value depends only on the
            // date and commandModel, so which program supplies a date doesn't change it.
            foreach (var kvp in Get90DayWateringSchedule(program, startDate).Where(d => !wateringCalendar.ContainsKey(d.Key)))
            {
                wateringCalendar.Add(kvp.Key, !IsDayOff(commandModel, kvp.Key));
            }
        }

        public static Dictionary<DateTime, bool> Get90DayWateringSchedule(Program program, DateTime startDate)
        {
            var wateringCalendar = new Dictionary<DateTime, bool>();
            // Offsets 0 to 89 from startDate; keys keep startDate's time of day and only
            // qualifying days are stored.
            for (int i = 0; i < 90; i++)
            {
                if (DoesDayQualify(program, startDate.AddDays(i)))
                {
                    wateringCalendar.Add(startDate.AddDays(i),true);
                }
            }

            return wateringCalendar;
        }

        public static DateTime NextWateringDay(Program program, DateTime startDate)
        {
            // Days to the next Monday, counting today: a Wednesday (3) gives (1 - 3 + 7) % 7 = 5,
            // a Monday gives 0.
            var differenceBetweenWeek = (((int)DayOfWeek.Monday - (int)startDate.DayOfWeek) + 7) % 7;
            return startDate.AddDays(differenceBetweenWeek);
        }

        /// <summary>
        /// Determine if the specific day passed in qualifies.
        /// </summary>
        /// <returns><c>true</c>, if day qualifies was doesed, <c>false</c> otherwise.</returns>
        /// <param name="program">Program.</param>
        /// <param name="date">Date.</param>
        public static bool DoesDayQualify(Program program, DateTime date)
        {
            if (program == null)
            {
                return false;
            }

            // A program with every start time at the placeholder or every run time zero never
            // waters.
            if (program.StartTimes.All(t => t == CalculationService.StartTimePlaceholder) || program.RunTime.All(t => t == 0))
            {
                return false;
            }

            switch (program?.ScheduleType)
            {
                //days of the week
                case 0:
                    // One bit per weekday, Monday lowest: (DayOfWeek + 6) % 7 maps Monday to 0 and
                    // Sunday to 6, so Wednesday tests the bit of value 4 and Sunday the bit of
                    // value 64.
                    var ret0 = program.ScheduleDays & (int)Math.Pow(2, (((int)date.DayOfWeek + 6) % 7));
                    return ret0 != 0;
                //Odd & Even days
                case 1:

                    // OddDays = 128
                    //EvenDays = 256
                    if ((program.ScheduleDays & 256) != 0)
                    {
                        return date.Day % 2 == 0;
                    }

                    // Even is tested first, so with both flags set only even days of the month
                    // qualify.
                    if ((program.ScheduleDays & 128) != 0)
                    {
                        return date.Day % 2 == 1;
                    }

                    return false;
                //interval scheduling
                case 2:
                    // The anchor is the UTC date of the IntervalDayNext Unix time; days before it
                    // never qualify.
                    var intervalStartDate = DateTimeOffset.FromUnixTimeSeconds(program.IntervalDayNext).Date;

                    if (intervalStartDate > date)
                    {
                        return false;
                    }

					return NextWaterDayCount(date, intervalStartDate, program.IntervalDayCount) == 0;

            }

            return false;
        }

        private static int NextWaterDayCount(DateTime startDate, DateTime intervalStartDate, int intervalDayCount)
        {
            // An anchor equal to the epoch start makes every day from it onward qualify.
            if (intervalStartDate == TimeEpoch.UnixEpoch.EpochStart.DateTime) return 0;
            // With a count of 3, day 6 after the anchor gives 0 and qualifies, while day 7 gives
            // 1, which becomes 3 - 1 = 2 days to wait; the int cast drops any time-of-day
            // fraction.
            var daysPassedFromIntervalStartDate = (int)((startDate - intervalStartDate).TotalDays % intervalDayCount);
            daysPassedFromIntervalStartDate = daysPassedFromIntervalStartDate > 0 ? intervalDayCount - daysPassedFromIntervalStartDate : daysPassedFromIntervalStartDate; 
			return daysPassedFromIntervalStartDate;
        }

        private static bool IsDayOff(Controller controller, DateTime date)
        {
            return date.Date < controller.ProgrammableDaysOff.UnixTimestampToDateTime();
        }

        public static bool IsDayOff(CommandModel commandModel, DateTime date)
        {
            // A day is off if it is before the ProgrammableDaysOff date or before the click delay
            // end, which is compared at full time rather than by date.
            return IsDayOff(commandModel.Controller, date) || date < commandModel.GetClickDelayEndTime();
        }
    }
}
