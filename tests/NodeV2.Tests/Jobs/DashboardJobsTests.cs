/*
 * UI-level tests that drive the dashboard's view models through the shared app while checking the
 * Front Yard controller through its JSON command interface. Each test opens the dashboard with
 * Dashboard(), which connects and waits for "Auto". It then either taps commands or sends JSON
 * straight to the controller, and polls with WaitUntil until app and controller agree. The app and
 * controller state outlive each test, so runs are ended with StopAll, and changed program, season
 * adjust or days-off values are put back before the test returns.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.UserControls;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so these tests take turns on the
    /// app and controller state they share.
    /// </summary>
    [Collection("App")]
    public class DashboardJobsTests
    {
        /// <summary>
        /// JSON Set command that ends the manual run on the controller; tests send it after
        /// starting a run so the dashboard returns to "Auto".
        /// </summary>
        private const string StopAll = "{\"Set\":{\"Manual\":{\"StopAll\":true}}}";

        private readonly StartedApp _app;

        public DashboardJobsTests(StartedApp app)
        {
            _app = app;
        }

        [Fact]
        public void LiveStatus_FollowsARunStartedAtTheController()
        {
            var dashboard = Dashboard();
            // The starting dashboard is expected to show Front Yard at 100% battery, a seasonal
            // adjust label of "100" and four station tiles, each tile's number matching its
            // station state.
            Assert.Equal(("Front Yard", "100%", "100", 4), (dashboard.Heading, dashboard.BatteryPercentage, dashboard.SeasonalAdjustLabel, dashboard.Stations.Count()));
            Assert.All(dashboard.Stations, s => Assert.Equal(s.StationNumber, s.StationState.Number));

            // The run is started at the controller, not in the app, so the dashboard must pick it
            // up through its status polling.
            Controller("{\"Set\":{\"Manual\":{\"StationNumber\":3,\"RunTime\":120}}}");
            _app.WaitUntil(() => dashboard.StateText == "Manual run" && dashboard.CurrentRunningStationName == "Station 3");
            // The remaining time is read once on the UI thread; the next wait passes only when
            // both the dashboard's countdown and the controller's Remaining for station 3 have
            // dropped below their starting values, the latter below the RunTime of 120.
            var remaining = _app.OnUi(() => dashboard.RemainingTimeSpan);
            _app.WaitUntil(() => dashboard.RemainingTimeSpan < remaining && (int)State()["Station_3"]["Remaining"] < 120);
            Controller(StopAll);
            // After the stop the dashboard should report Auto and a last-run line naming station
            // 3.
            _app.WaitUntil(() => dashboard.StateText == "Auto" && dashboard.LastRunTime.StartsWith("Last run: Station 3 for"));
        }

        /// <summary>
        /// Each case pairs a choice on the run page with the ControllerState the controller is
        /// expected to reach: "A" starts program A, "0" and "3" go through the station picker.
        /// </summary>
        [Theory]
        [InlineData("A", 11)]
        [InlineData("3", 1)]
        [InlineData("0", 10)]
        public void ManualRun_OfAProgramAStationOrAllStations(string choice, int controllerState)
        {
            var dashboard = Dashboard();
            // Program A gets a run time on its second station only, so starting it has something
            // to run; the array is zeroed again at the end.
            Controller("{\"Set\":{\"Program_A\":{\"RunTime\":[0,60,0,0]}}}");
            _app.Tap(dashboard.RunOrStopCommand);
            var run = Shown<RunPageViewModel>();
            // The paths differ: "A" selects a program, "0" goes straight to the time picker, and a
            // station number opens the single-station page first.
            if (choice == "A")
            {
                _app.Tap(run.SelectProgramCommand, choice);
                _app.Tap(run.StartCommand);
            }
            else if (choice == "0")
            {
                _app.Tap(run.SelectStationCommand, choice);
                var picker = Shown<StartStationTimePickerPageViewModel>();
                _app.OnUi(() => picker.SelectedTimeSpan = TimeSpan.FromSeconds(60));
                _app.Tap(picker.AcceptCommand);
            }
            else
            {
                _app.Tap(run.SelectStationCommand, choice);
                var station = Shown<StartStationPageViewModel>();
                // The wait lets the station page's own run time arrive, any value above zero,
                // before the test replaces it with 60 seconds.
                _app.WaitUntil(() => station.SelectedRunTime > TimeSpan.Zero);
                _app.OnUi(() => station.SelectedRunTime = TimeSpan.FromSeconds(60));
                _app.Tap(station.RunCommand);
            }
            Shown<DashboardPageViewModel>();
            // Polls the controller's Section_State until ControllerState equals the case's value,
            // e.g. 11 for "A", while the dashboard shows "Manual run".
            _app.WaitUntil(() => (int)Controller("{\"Read\":\"Section_State\"}")["State"]["ControllerState"] == controllerState && dashboard.StateText == "Manual run");
            Controller(StopAll);
            // Restores program A's run times to zero so later tests start from the same program.
            Controller("{\"Set\":{\"Program_A\":{\"RunTime\":[0,0,0,0]}}}");
        }

        [Fact]
        public void StationTile_StartsWithTheControllersDefaultTimeAndStops()
        {
            var dashboard = Dashboard();
            // Tapping the tile for station 2 opens its start page, which is expected to propose
            // 1800 seconds before the test changes it.
            _app.Tap(dashboard.SelectStationCommand, 2);
            var station = Shown<StartStationPageViewModel>();
            _app.WaitUntil(() => station.SelectedRunTime == TimeSpan.FromSeconds(1800));
            _app.Tap(station.SetTimerCommand);
            var picker = Shown<StartStationTimePickerPageViewModel>();
            _app.OnUi(() => picker.SelectedTimeSpan = TimeSpan.FromSeconds(90));
            _app.Tap(picker.AcceptCommand);
            // The picker must close and its 90 seconds reach the station page before Run is
            // tapped.
            _app.WaitUntil(() => _app.Page<StartStationTimePickerPageViewModel>() == null && station.SelectedRunTime == TimeSpan.FromSeconds(90));
            _app.Tap(station.RunCommand);
            // The run counts as started once station 2's controller state reads 3, the dashboard
            // is shown again and names Station 2; Remaining must then lie between 1 and 90 because
            // the run was 90 seconds.
            _app.WaitUntil(() => (int)State()["Station_2"]["State"] == 3 && _app.Page<DashboardPageViewModel>() != null && dashboard.CurrentRunningStationName == "Station 2");
            Assert.InRange((int)State()["Station_2"]["Remaining"], 1, 90);

            // Reopening the same tile while it runs turns RunCommand into a stop: once
            // IsStationRunning is true, tapping it brings ControllerState back to 0.
            _app.Tap(dashboard.SelectStationCommand, 2);
            station = Shown<StartStationPageViewModel>();
            _app.WaitUntil(() => station.IsStationRunning);
            _app.Tap(station.RunCommand);
            _app.WaitUntil(() => (int)State()["ControllerState"] == 0 && _app.Page<DashboardPageViewModel>() != null);
        }

        [Fact]
        public void StopAll_StopsTheControllerAndTheDashboardFollows()
        {
            var dashboard = Dashboard();
            Controller("{\"Set\":{\"Manual\":{\"ProgramLetter\":\"T\",\"RunTime\":120}}}");
            // A manual run of program letter "T" set at the controller should change the
            // dashboard's button label to "Stop", so RunOrStopCommand then stops instead of
            // opening the run page.
            _app.WaitUntil(() => dashboard.IsStationRunning && dashboard.RunButtonLabel == "Stop");
            _app.Tap(dashboard.RunOrStopCommand);
            _app.WaitUntil(() => (int)State()["ControllerState"] == 0 && dashboard.StateText == "Auto" && dashboard.RunButtonLabel == "Run");
        }

        [Fact]
        public void SuspendUntilADate_AndRemoveTheSuspension()
        {
            var dashboard = Dashboard();
            // The suspension ends three days from today; the controller's ProgrammableDaysOff is
            // expected to equal day.ToUnixTimestamp(), and the suspend page later reports Duration
            // 3.
            var day = DateTime.Today.AddDays(3);
            _app.Tap(dashboard.SuspendCommand);
            _app.Tap(Shown<SuspendPageViewModel>().ShowCalendarCommand);
            var calendar = Shown<SuspendPageCalendarPickerViewModel>();
            _app.OnUi(() => calendar.SelectedDate = day);
            _app.Tap(calendar.DateSelectedCommand);
            _app.Tap(calendar.SaveDaysOffCommand);
            _app.WaitUntil(() => DaysOff() == day.ToUnixTimestamp() && dashboard.StateText == "System off" && _app.Page<DashboardPageViewModel>() != null);

            _app.Tap(dashboard.SuspendCommand);
            var suspend = Shown<SuspendPageViewModel>();
            _app.WaitUntil(() => suspend.Duration == 3);
            // Leaving the calendar with back keeps the suspend page open.
            _app.Tap(suspend.ShowCalendarCommand);
            Shown<SuspendPageCalendarPickerViewModel>();
            _app.OnUi(() => Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed());
            _app.WaitUntil(() => _app.Page<SuspendPageCalendarPickerViewModel>() == null && suspend.Duration == 3);
            // Tapping a one-second delay gives any late navigation time to happen, so the Same
            // check below catches a suspend page that was closed or replaced.
            _app.Tap(() => System.Threading.Tasks.Task.Delay(1000));
            Assert.Same(suspend, _app.Page<SuspendPageViewModel>());
            _app.Tap(suspend.RemoveDaysOffCommand);
            _app.Tap(suspend.SaveDaysOffCommand);
            // Removing the days off leaves ProgrammableDaysOff negative and the dashboard back in
            // Auto.
            _app.WaitUntil(() => DaysOff() < 0 && dashboard.StateText == "Auto" && _app.Page<DashboardPageViewModel>() != null);
        }

        [Fact]
        public void Logs_ListedNewestFirst_SharedAndCleared()
        {
            var dashboard = Dashboard();
            // A start and stop at the controller give the log a "Manual start" entry for station
            // 4.
            Controller("{\"Set\":{\"Manual\":{\"StationNumber\":4,\"RunTime\":60}}}");
            Controller(StopAll);
            _app.Tap(dashboard.ReadLogsCommand);
            var logs = Shown<LogsPageViewModel>();
            _app.WaitUntil(() => logs.Logs.Count > 0);
            // Comparing the list with its own descending sort by DateTime proves newest-first
            // order without knowing the entries.
            Assert.Equal(logs.Logs.OrderByDescending(l => l.DateTime), logs.Logs);
            Assert.Contains(logs.Logs, l => l.Text == "Manual start" && l.Detail.Contains("Station: 4"));

            // Share output is expected on the console, so Console.Out is redirected to a
            // StringWriter until text containing the serial-number line appears, then restored.
            var shared = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shared);
            _app.Tap(logs.ShareLogsCommand);
            _app.WaitUntil(() => shared.ToString().Contains("Controller Serial Number"));
            Console.SetOut(console);
            Assert.Contains("[Share] would share \"Share Logs\"", shared.ToString());
            Assert.Contains("[Manual start]", shared.ToString());

            _app.Tap(logs.ClearLogsCommand);
            // Clearing leaves exactly one entry in the app's list and one in the controller's log,
            // whose first Event value must be 252.
            _app.WaitUntil(() => logs.Logs.Count == 1 && ((JArray)Controller("{\"Read\":\"Log\"}")["Log"]).Single()["Event"][0].Value<int>() == 252);
        }

        [Fact]
        public void WateringCalendar_MarksThePlannedAndThePastDays()
        {
            var dashboard = Dashboard();
            // Program A gets ScheduleDays 127, a first start time of 360 with the other seven at
            // 65535, and a run time of 60 on station 1, so the calendar has days ahead to plan.
            var program = new { Set = new { Program_A = new { ScheduleType = 0, ScheduleDays = 127, StartTimes = new[] { 360, 65535, 65535, 65535, 65535, 65535, 65535, 65535 }, RunTime = new[] { 60, 0, 0, 0 } } } };
            var stateManager = _app.Resolve<NodeV2.Service.Interface.IDeviceStateManager>();
            _app.Tap(() => stateManager.UpdateAsync(program));
            // Program A runs and stops: the controller's log holds its start.
            _app.Tap(dashboard.RunOrStopCommand);
            var run = Shown<RunPageViewModel>();
            _app.Tap(run.SelectProgramCommand, "A");
            _app.Tap(run.StartCommand);
            Shown<DashboardPageViewModel>();
            _app.WaitUntil(() => dashboard.StateText == "Manual run");
            Controller(StopAll);
            _app.WaitUntil(() => dashboard.StateText == "Auto");
            // Calendar events keyed before this moment count as past days; the run just made is in
            // the controller's log for them to come from.
            var opened = DateTime.Now;
            _app.Tap(dashboard.MyCalCommand);
            var calendar = Shown<VisualWateringScheduleViewModel>();
            // More than 90 events is the point at which the calendar is taken as filled, before
            // checking that tomorrow is planned and some day lies in the past.
            _app.WaitUntil(() => calendar.Events.Count > 90);
            Assert.Contains(calendar.Events.Keys, day => day.Date == DateTime.Today.AddDays(1));
            Assert.Contains(calendar.Events.Keys, day => day < opened);
            // Clears program A's days, start times and run times so later tests find it
            // unscheduled.
            _app.Tap(() => stateManager.UpdateAsync(new { Set = new { Program_A = new { ScheduleDays = 0, StartTimes = Enumerable.Repeat(65535, 8).ToArray(), RunTime = new int[4] } } }));
        }

        [Fact]
        public void SeasonalAdjust_GlobalAndMonthly_ReachTheControllerAndTheDashboard()
        {
            var dashboard = Dashboard();
            _app.Tap(dashboard.NavigateToSeasonalAdjustCommand);
            var seasonal = Shown<SeasonalAdjustPageViewModel>();
            // The global adjust starts at 100%; a slider value of 15 is expected to reach the
            // controller as SeasonAdjust 150 and the dashboard label as "150", ten times the
            // slider.
            _app.WaitUntil(() => seasonal.GlobalSeasonalAdjust == "100%");
            _app.Tap(seasonal.ToggleGlobalAdjustVisibleCommand);
            _app.OnUi(() => seasonal.SeasonalAdjustSliderValue = 15);
            _app.Tap(seasonal.SaveCommand);
            _app.WaitUntil(() => (int)Controller("{\"Read\":\"Section_Controller\"}")["Controller"]["SeasonAdjust"] == 150 && dashboard.SeasonalAdjustLabel == "150");

            _app.Tap(dashboard.NavigateToSeasonalAdjustCommand);
            _app.Tap(Shown<SeasonalAdjustPageViewModel>().NavigateToMonthlySeasonalAdjustCommand);
            var monthly = Shown<MonthlySeasonalAdjustPageViewModel>();
            _app.WaitUntil(() => monthly.MonthlyAdjustmentList.Count == 12);
            // Only the current month's entry is changed, to 5; with monthly adjust enabled the
            // dashboard is expected to show "50", again ten times the value.
            _app.OnUi(() => monthly.MonthlyAdjustmentList[DateTime.Today.Month - 1].AdjustmentValue = 5);
            _app.Tap(monthly.SaveSeasonalAdjustCommand);
            _app.WaitUntil(() => (bool)Controller("{\"Read\":\"Section_Controller\"}")["Controller"]["SeasonAdjustByMonthEnable"] && dashboard.SeasonalAdjustLabel == "50");

            var stateManager = _app.Resolve<NodeV2.Service.Interface.IDeviceStateManager>();
            // Restores the global adjust to 100, turns monthly adjust off and sets every month
            // back to 100.
            _app.Tap(() => stateManager.UpdateAsync(new { Set = new { Controller = new { SeasonAdjust = 100, SeasonAdjustByMonthEnable = false, SeasonAdjustByMonth = Enumerable.Repeat(100, 12).ToArray() } } }));
        }

        /// <summary>Connects to Front Yard and shows the Dashboard tab at its first page.</summary>
        private DashboardPageViewModel Dashboard()
        {
            _app.Connect("Front Yard", "1234");
            // Not waited for: the dashboard's navigation ends only when its status polls stop.
            _app.OnUi(() => _app.Resolve<INavigationService>().SwitchTabPageAsync<DashboardPageViewModel>());
            var dashboard = Shown<DashboardPageViewModel>();
            // Callers start from a dashboard that already shows "Auto".
            _app.WaitUntil(() => dashboard.StateText == "Auto");
            return dashboard;
        }

        /// <summary>
        /// Returns the view model of the shown page of type T once WaitUntil sees one; it waits for
        /// such a page but does not check that it is a new one.
        /// </summary>
        private T Shown<T>() where T : class
        {
            _app.WaitUntil(() => _app.Page<T>() != null);
            return _app.Page<T>();
        }

        /// <summary>Sends a command to the Front Yard controller stand-in and returns its answer.</summary>
        private JObject Controller(string command) => JObject.Parse(_app.Controller("Front Yard").Handle(command));

        /// <summary>
        /// Reads the controller's Section_State and returns its State object, from which tests read
        /// ControllerState and entries such as Station_2.
        /// </summary>
        private JToken State() => Controller("{\"Read\":\"Section_State\"}")["State"];

        /// <summary>
        /// ProgrammableDaysOff from the controller section: a day's Unix timestamp while suspended,
        /// negative once the suspension is removed.
        /// </summary>
        private long DaysOff() => (long)Controller("{\"Read\":\"Section_Controller\"}")["Controller"]["ProgrammableDaysOff"];
    }
}
