using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Services;
using Xunit;

namespace NodeV2.Tests.ViewModels
{
    public class ScheduleRulesTests
    {
        private const int Empty = CalculationService.StartTimePlaceholder;

        private static CommandModel Model(Program programA, int seasonAdjust = 100, long daysOffUntil = 0) => new CommandModel
        {
            Controller = new Controller { StationCount = 4, SeasonAdjust = seasonAdjust, ProgrammableDaysOff = daysOffUntil },
            Sensor = new Sensor(),
            State = new State(),
            Program_A = programA,
            Program_B = new Program { StartTimes = new[] { Empty }, RunTime = new[] { 0 } },
            Program_C = new Program { StartTimes = new[] { Empty }, RunTime = new[] { 0 } },
        };

        private static DateTime At(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

        [Theory]
        // Monday and Wednesday, two starts, 3 x 600 s at 150 %: 5400 s a day, twice a week.
        [InlineData(0, 5, 0, new[] { 600, 600, 600 }, 5400, 10800)]
        // Odd days: one station capped at 18 h per run, two runs capped at 24 h a day, 3.5 days a week.
        [InlineData(1, 128, 0, new[] { 50000 }, 86400, 302400)]
        // Every third day: two runs of 900 s, 7/3 days a week.
        [InlineData(2, 0, 3, new[] { 600 }, 1800, 4200)]
        public void DailyAndWeeklyWatering_AdjustSeasonallyAndCap(int scheduleType, int scheduleDays, int interval, int[] runTimes, int daily, double weekly)
        {
            var model = Model(new Program
            {
                ScheduleType = scheduleType,
                ScheduleDays = scheduleDays,
                IntervalDayCount = interval,
                StartTimes = new[] { 360, 1080, Empty },
                RunTime = runTimes,
            }, seasonAdjust: 150);

            Assert.Equal(daily, CalculationService.CalculateProgramDailyWateringTime(model, 'A'));
            Assert.Equal(weekly, CalculationService.GetWeeklyTimeInSeconds(model), 0);
        }

        [Theory]
        // Monday and Friday, asked on Wednesday: Friday's first start.
        [InlineData(0, 17, 0, "2024-05-15 10:00", "2024-05-17 08:00")]
        // Odd days, asked on the 30th: the 31st is skipped, so the 1st.
        [InlineData(1, 128, 0, "2024-05-30 10:00", "2024-06-01 08:00")]
        // Even days, asked on the 15th after today's start: the 16th.
        [InlineData(1, 256, 0, "2024-05-15 10:00", "2024-05-16 08:00")]
        // Every third day from the 10th, asked on the 15th: the 16th.
        [InlineData(2, 0, 3, "2024-05-15 10:00", "2024-05-16 08:00")]
        // Every third day from the 10th, asked on the 16th after today's start: the 19th.
        [InlineData(2, 0, 3, "2024-05-16 10:00", "2024-05-19 08:00")]
        public void NextStartTime_FollowsTheScheduleType(int scheduleType, int scheduleDays, int interval, string now, string expected)
        {
            var model = Model(new Program
            {
                ScheduleType = scheduleType,
                ScheduleDays = scheduleDays,
                IntervalDayCount = interval,
                IntervalDayNext = new DateTimeOffset(2024, 5, 10, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(),
                StartTimes = new[] { 480, Empty },
                RunTime = new[] { 600 },
            });

            Assert.Equal(At(expected), CalculationService.CalculateNextStartTime(model, 'A', At(now)));
        }

        [Fact]
        public void WateringCalendar_Plans90DaysAndReadsWateringFromTheLogs()
        {
            var mondays = new Program { ScheduleType = 0, ScheduleDays = 1, StartTimes = new[] { 480 }, RunTime = new[] { 600 } };
            var model = Model(mondays, daysOffUntil: At("2024-05-21").ToUnixTimestamp());

            var plan = WateringScheduleService.Get90DayWateringSchedule(model, At("2024-05-13"));

            Assert.Equal(13, plan.Count);
            Assert.All(plan.Keys, d => Assert.Equal(DayOfWeek.Monday, d.DayOfWeek));
            Assert.False(plan[At("2024-05-20")]);
            Assert.True(plan[At("2024-05-27")]);

            var recent = DateTime.Now.AddDays(-3).Date;
            WateringScheduleService.HistoricalLogs = new Logs
            {
                Log = new List<LogEntry>
                {
                    new LogEntry { Time = recent.ToUnixTimestamp(), Event = new List<int> { 1 } },
                    new LogEntry { Time = recent.AddHours(1).ToUnixTimestamp(), Event = new List<int> { 11 } },
                    new LogEntry { Time = DateTime.Now.AddMonths(-7).ToUnixTimestamp(), Event = new List<int> { 2 } },
                },
            };

            Assert.Equal(new[] { recent }, WateringScheduleService.Get6MonthHistoricalWateringSchedule().Keys.ToArray());
        }
    }
}
