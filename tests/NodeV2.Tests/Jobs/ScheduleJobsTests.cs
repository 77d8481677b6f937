/*
 * Tests for the Schedule tab that edit program water days, start times and run times, save and
 * import schedules, and read the results back from the Front Yard controller with a Read All
 * command. Schedule() connects and opens the tab, Push taps a command and waits for the next page,
 * and Back returns to the schedule page. Update changes the controller through the app's device
 * state manager. Most tests work on program A and check the controller's Program_A once the save
 * has returned to the schedule page.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Schedule;
using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.UserControls;
using NodeV2.Views.Schedule;
using Xamarin.Forms;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    [Collection("App")]
    public class ScheduleJobsTests
    {
        private readonly StartedApp _app;

        public ScheduleJobsTests(StartedApp app)
        {
            _app = app;
        }

        /// <summary>Connects to Front Yard and taps the Schedule tab.</summary>
        private SchedulePageViewModel Schedule()
        {
            _app.Connect("Front Yard", "1234");
            _app.OnUi(() =>
            {
                // The tab is found by the type of its navigation root page rather than by its
                // position.
                var tabs = StartedApp.Shown().OfType<TabbedPage>().First();
                tabs.CurrentPage = tabs.Children.First(c => ((NavigationPage)c).RootPage is SchedulePage);
                return 0;
            });
            // Four station run times mean the schedule page has loaded the controller's program
            // data.
            _app.WaitUntil(() => _app.Page<SchedulePageViewModel>()?.StationRunTimes.Count == 4);
            return _app.Page<SchedulePageViewModel>();
        }

        /// <summary>
        /// Taps a command, optionally with a parameter, and returns the view model once a page of
        /// type T is shown.
        /// </summary>
        private T Push<T>(System.Windows.Input.ICommand command, object parameter = null) where T : class
        {
            _app.Tap(command, parameter);
            _app.WaitUntil(() => _app.Page<T>() != null);
            return _app.Page<T>();
        }

        private void Back()
        {
            _app.OnUi(() => Application.Current.MainPage.SendBackButtonPressed());
            // Waits until the schedule page's view model is shown again.
            _app.WaitUntil(() => _app.Page<SchedulePageViewModel>() != null);
        }

        private void Update(object command) => _app.Tap(() => _app.Resolve<IDeviceStateManager>().UpdateAsync(command));

        /// <summary>
        /// Reads the controller's whole state and returns the Program_ section for the given
        /// letter, e.g. 'A' gives Program_A.
        /// </summary>
        private JToken Program(char letter) => JObject.Parse(_app.Controller("Front Yard").Handle("{\"Read\":\"All\"}"))["Program_" + letter];

        [Fact]
        public void SwitchingProgramShowsItsWaterDaysStartAndRunTimes()
        {
            var schedule = Schedule();
            // Program C gets days 127 + 128, one start time of 360 with seven slots at 65535, and
            // 600 on its first station; the page is expected to show "Every day", a single start
            // time and "10 min", that is 600 seconds.
            Update(Commands.ProgramWaterDays('C', 0, 127 + 128, 0, 0));
            Update(Commands.ProgramStartTimes('C', new[] { 360, 65535, 65535, 65535, 65535, 65535, 65535, 65535 }));
            Update(Commands.ProgramRunTime('C', new[] { 600, 0, 0, 0 }));
            // Index 2 selects program C, A being 0; the test switches back to 0 at the end so
            // later tests find A selected.
            _app.Tap(schedule.ProgramChangedCommand, 2);
            Assert.Equal(2, schedule.SelectedProgramIndex);
            Assert.Equal("Every day", schedule.WaterDayTypeSummary);
            Assert.Single(schedule.StartTimes);
            Assert.Equal("10 min", schedule.ProgramWateringTime);
            Assert.NotEqual("--:--", schedule.NextStartTimeTime);
            _app.Tap(schedule.ProgramChangedCommand, 0);
        }

        /// <summary>
        /// Segment picks the watering mode and the expected ScheduleType equals it in both cases;
        /// the 5 in ScheduleDays comes from selecting day 0 (1) and day 2 (4), with 256 expected on
        /// top.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 5 + 256, 0)]
        [InlineData(2, 2, 5 + 256, 3)]
        public void WaterDaysAreSavedToTheController(int segment, int type, int days, int interval)
        {
            var waterDays = Push<WaterDaysPageViewModel>(Schedule().WaterDaysEditCommand);
            if (segment == 2)
            {
                // In interval mode, picking 3 days is expected to give three choices for the next
                // water day; index 1 is expected to be tomorrow, saved as IntervalDayNext.
                var picker = Push<WaterDaysDayPickerPageViewModel>(waterDays.OnWaterEveryClickedCommand);
                _app.OnUi(() => picker.DaySelected = 3);
                _app.WaitUntil(() => _app.Page<WaterDaysPageViewModel>()?.IntervalDaysNext.Count == 3);
                _app.OnUi(() => waterDays.SelectedDayUntilNextWaterIndex = 1);
            }
            // Select runs only for its side effect, selecting days 0 and 2 and clearing the
            // others; ToList forces it to run inside this UI call.
            _app.OnUi(() => waterDays.Days.Select((d, i) => d.IsSelected = i == 0 || i == 2).ToList());
            _app.OnUi(() => waterDays.IsOddSelected = false);
            _app.Tap(waterDays.ProgramChangedCommand, segment);
            _app.Tap(waterDays.SaveWateringModeCommand);
            _app.WaitUntil(() => _app.Page<SchedulePageViewModel>() != null);
            var program = Program('A');
            Assert.Equal(new[] { type, days }, new[] { (int)program["ScheduleType"], (int)program["ScheduleDays"] });
            if (segment == 2)
            {
                Assert.Equal(interval, (int)program["IntervalDayCount"]);
                // Tomorrow's local midnight as Unix seconds.
                Assert.Equal(new DateTimeOffset(DateTime.Today.AddDays(1)).ToUnixTimeSeconds(), (long)program["IntervalDayNext"]);
            }
        }

        [Fact]
        public void StartTimesAreAddedChangedDeletedAndSavedSortedAndPadded()
        {
            var startTimes = Push<StartTimesEditPageViewModel>(Schedule().StartTimeEditCommand);
            // All existing start times are removed first, the count being read again on the UI
            // thread before each delete of index 0.
            while (_app.OnUi(() => startTimes.StartTimes.Count) > 0)
            {
                _app.Tap(startTimes.DeleteStartTimeCommand, 0);
            }
            // Eight times are added out of order; afterwards the page is expected to refuse more.
            foreach (var minutes in new[] { 1080, 390, 720, 1, 2, 3, 4, 5 })
            {
                _app.Tap(startTimes.PrepareToAddNewStartTimeCommand);
                // The picker reports its time again: the new entry keeps it, wherever it was sorted to.
                _app.Tap(startTimes.TimeWasSetCommand, TimeSpan.FromMinutes(minutes));
                _app.Tap(startTimes.TimeWasSetCommand, TimeSpan.FromMinutes(minutes));
            }
            Assert.False(startTimes.CanAddStartTimes);
            // Deleting 1 to 5, changing 390 to 435 and deleting 720 leaves 435 and 1080, which the
            // save must send sorted and padded with 65535 to eight slots.
            foreach (var minutes in new[] { 1, 2, 3, 4, 5 })
            {
                TapRow(minutes, true);
            }
            // Tapping the time of the 390 row selects it, and the next TimeWasSet gives it 435.
            TapRow(390, false);
            _app.Tap(startTimes.TimeWasSetCommand, TimeSpan.FromMinutes(435));
            TapRow(720, true);
            _app.Tap(startTimes.SaveProgramCommand);
            _app.WaitUntil(() => _app.Page<SchedulePageViewModel>() != null);
            Assert.Equal(new[] { 435, 1080, 65535, 65535, 65535, 65535, 65535, 65535 }, Program('A')["StartTimes"].ToObject<int[]>());
        }

        /// <summary>Taps the button of the start-time row shown for these minutes: its Delete or its time.</summary>
        private void TapRow(int minutes, bool delete) => _app.OnUi(() =>
        {
            // The topmost shown page is taken as the start-times page; a button matches when its
            // binding context is the row for these minutes and its text equals the page's delete
            // label exactly when delete is asked for.
            var page = StartedApp.Shown().Last();
            page.Descendants().OfType<Button>().First(b => b.BindingContext is StationOperationTime t && t.Minutes == minutes
                && (b.Text == ((StartTimesEditPageViewModel)page.BindingContext).DeleteButtonLabel) == delete).SendClicked();
            return 0;
        });

        [Fact]
        public void RunTimeFromThePickerIsSaved()
        {
            var runTimes = Push<RunTimesEditPageViewModel>(Schedule().RunTimeEditCommand);
            // Parameter 1 picks the second station's run time.
            var picker = Push<StartStationTimePickerPageViewModel>(runTimes.SetRunTimeCommand, 1);
            _app.OnUi(() => picker.SelectedTimeSpan = TimeSpan.FromMinutes(12));
            _app.Tap(picker.AcceptCommand);
            _app.WaitUntil(() => _app.Page<RunTimesEditPageViewModel>() != null);
            _app.Tap(runTimes.SaveProgramRunTimesCommand);
            _app.WaitUntil(() => _app.Page<SchedulePageViewModel>() != null);
            // 12 minutes from the picker reach the controller as 720 seconds at RunTime[1].
            Assert.Equal(720, (int)Program('A')["RunTime"][1]);
        }

        [Fact]
        public async System.Threading.Tasks.Task ScheduleIsSavedUnderAUniqueName()
        {
            var schedule = Schedule();
            var name = "Saved " + Guid.NewGuid().ToString("N");
            // Three tries: an empty name is rejected, a new unique name is saved, and the same
            // name again is rejected, after which the list must hold it once.
            foreach (var (typed, saves) in new[] { ("", false), (name, true), (name, false) })
            {
                var popup = Push<SaveSchedulePopupViewModel>(schedule.SaveControllerDataCommand);
                _app.OnUi(() => popup.ScheduleName = typed);
                _app.Tap(popup.SaveCommand);
                // The wait ends either when the popup closes, meaning it saved, or when it shows a
                // validation error.
                _app.WaitUntil(() => _app.Page<SaveSchedulePopupViewModel>() == null || popup.ValidationError != null);
                Assert.Equal(saves, popup.ValidationError == null);
                if (!saves)
                {
                    // A rejected popup stays open and is cancelled before the next try.
                    _app.Tap(popup.CancelCommand);
                    _app.WaitUntil(() => _app.Page<SaveSchedulePopupViewModel>() == null);
                }
            }
            var list = await _app.Resolve<ICopyProgramService>().GetScheduleList();
            Assert.Single(list, s => s.Name == name);
        }

        [Fact]
        public void ImportingASavedScheduleReprogramsTheController()
        {
            var schedule = Schedule();
            var name = "Import " + Guid.NewGuid().ToString("N");
            // Program B's first start time is 100 when the schedule is saved and 200 afterwards,
            // so finding 100 after the copy shows the saved schedule was written back.
            Update(Commands.ProgramStartTimes('B', new[] { 100, 65535, 65535, 65535, 65535, 65535, 65535, 65535 }));
            _app.OnUi(() => { _app.Resolve<ICopyProgramService>().SaveScheduleWithNameAndCreatedDate(name, DateTime.Now); return 0; });
            Update(Commands.ProgramStartTimes('B', new[] { 200, 65535, 65535, 65535, 65535, 65535, 65535, 65535 }));
            var schedules = Push<SchedulesPageViewModel>(schedule.NavigateToSchedulesCommand);
            _app.WaitUntil(() => schedules.ScheduleItems?.Any(s => s.Name == name) == true);
            _app.Tap(schedules.CopyScheduleCommand, _app.OnUi(() => schedules.ScheduleItems.Single(s => s.Name == name)));
            // The copy is expected to produce two dialogs that mention the schedule's name.
            _app.WaitUntil(() => _app.Dialogs.Count(d => d.Contains(name)) == 2);
            Assert.Equal(100, (int)Program('B')["StartTimes"][0]);
            Back();
        }

        [Fact]
        public void ScheduleInfoShowsTheLastEditReadFromTheController()
        {
            var schedule = Schedule();
            // An edit made through the app now is expected to show today's date, formatted as
            // "ddd, MMM d, yyyy" in the current culture, in the last-edited toast.
            Update(Commands.ProgramRunTime('C', new[] { 60, 0, 0, 0 }));
            _app.Tap(schedule.DisplayLastEditedToastCommand);
            var today = DateTime.Now.ToString("ddd, MMM d, yyyy");
            _app.WaitUntil(() => _app.Dialogs.Any(d => d.Contains(today)));
        }

        [Fact]
        public void ControllerSettingsOpenFromTheScheduleTab()
        {
            // Opening settings from the Schedule tab and pressing back must lead to the schedule
            // page again.
            Push<SettingsPageViewModel>(Schedule().NavigateToSettingsCommand);
            Back();
        }
    }
}
