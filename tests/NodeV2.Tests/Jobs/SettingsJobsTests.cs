/*
 * Drives the running app through its controller settings pages and checks that each change reaches
 * the simulated controller, the app's device state and the local database. Every test starts from
 * OpenSettings, which connects to the first simulated controller with passcode 1234 and opens More
 * › Controller settings; Open, Flip, EnterPasscode and SaveAndCheck then tap commands and wait for
 * the page or value that should follow. State reads the controller's full JSON straight from the
 * simulator, so assertions do not rely on the app's copy. Tests put what they change back, through
 * Restore or a final toggle, because all tests share one started app and one set of controllers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Settings;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    /// <summary>
    /// xUnit gives every class in the "App" collection the same StartedApp fixture and does not run
    /// those classes in parallel, so one test's leftover settings are the next test's starting
    /// point.
    /// </summary>
    [Collection("App")]
    public class SettingsJobsTests
    {
        private readonly StartedApp _app;

        /// <summary>
        /// xUnit passes in the shared collection fixture; the class keeps no other state.
        /// </summary>
        public SettingsJobsTests(StartedApp app)
        {
            _app = app;
        }

        /// <summary>
        /// Resolved again on each access, so a test always sees the app's current registration.
        /// </summary>
        private IDeviceStateManager Device => _app.Resolve<IDeviceStateManager>();

        private IDataService Data => _app.Resolve<IDataService>();

        /// <summary>
        /// Each case flips the row to afterFirstFlip and then back, so the field ends where it
        /// began; this presumes it begins as the opposite, since Flip waits for the expected value
        /// and would time out otherwise.
        /// </summary>
        [Theory]
        [InlineData("System", "ControllerOff", true)]
        [InlineData("Rain sensor", "ClickSensorEnabled", true)]
        [InlineData("Pump/master valve", "PmvEnabled", true)]
        public void ToggleRows_ReachTheControllerAndBack(string title, string field, bool afterFirstFlip)
        {
            var settings = OpenSettings();
            foreach (var expected in new[] { afterFirstFlip, !afterFirstFlip })
            {
                Flip(settings, title, field, expected);
                // While off, the list folds to the system row; the rain delay row shows with the rain sensor on.
                _app.WaitUntil(() => settings.SectionsAndItems.Count == 1 == (field == "ControllerOff" && expected));
                // The rain delay row must be present exactly when the rain sensor was just turned
                // on; for the System and Pump rows it must be absent on both passes.
                Assert.Equal(field == "ClickSensorEnabled" && expected, _app.OnUi(() => settings.SectionsAndItems.SelectMany(s => s).OfType<StateNavListItem>().Any(i => i.Title == "Rain sensor delay")));
            }
        }

        [Fact]
        public void RainSensorOff_SystemOffAndOn_TheDelayRowStaysHiddenThenShowsOnce()
        {
            var settings = OpenSettings();
            // Counts the rain delay rows rather than testing for any, so a row added twice while
            // the system turns back on would show as 2.
            int DelayRows() => _app.OnUi(() => settings.SectionsAndItems.SelectMany(s => s).OfType<StateNavListItem>().Count(i => i.Title == "Rain sensor delay"));
            Flip(settings, "Rain sensor", "ClickSensorEnabled", true);
            // The page opened again is built with the sensor on.
            settings = OpenSettings();
            // With the sensor off, turning the system off and on rebuilds the list, and the delay
            // row must not come back on its own.
            Flip(settings, "Rain sensor", "ClickSensorEnabled", false);
            Flip(settings, "System", "ControllerOff", true);
            Flip(settings, "System", "ControllerOff", false);
            Assert.Equal(0, DelayRows());
            Flip(settings, "Rain sensor", "ClickSensorEnabled", true);
            // Exactly one row once the sensor is on again; the last flip leaves the sensor off as
            // the test found it.
            Assert.Equal(1, DelayRows());
            Flip(settings, "Rain sensor", "ClickSensorEnabled", false);
        }

        [Fact]
        public void RainDelay_SavesDays()
        {
            var page = Open<ClikDelayPageViewModel>(OpenSettings().NavigateToClikDelaySettingCommand);
            _app.OnUi(() => page.SelectedClikDelay = "3");
            // The picker holds days and the controller seconds: "3" days is 3 × 86400 = 259200;
            // the field is then reset to 0.
            SaveAndCheck(page.SaveCommand, "ClickDelaySeconds", 3 * 86400, 0);
        }

        [Fact]
        public void SoilMoistureSensor_ReadsTheLevel_SavesTriggerAndOn_ShowsHelp()
        {
            var page = Open<SoilMoistureSensorPageViewModel>(OpenSettings().NavigateToSoilMoistureSensorSettingCommand);
            // Waits until the page shows the same moisture reading, as text, that the controller
            // reports under Sensor.
            _app.WaitUntil(() => page.SoilMoistureLevel == State()["Sensor"]["MoistureSensor"].ToString());
            var help = Open<SoilMoistureSensorInfoPageViewModel>(page.MoistureLevelInfoPageCommand);
            _app.Tap(help.NavigateToSupportWebsiteCommand);
            // Leaves the help page through the app's navigation service, then waits until the
            // sensor page is the same instance on top again.
            _app.Tap(() => _app.Resolve<NodeV2.ViewModels.Infrastructure.INavigationService>().PopAsync());
            _app.WaitUntil(() => _app.Page<SoilMoistureSensorPageViewModel>() == page);
            _app.Tap(page.TurnOnSensorCommand);
            _app.OnUi(() => page.SelectedMoistureTriggerLevel = 40);
            // The trigger level is reset to 0 by SaveAndCheck; the sensor's on flag is put back
            // separately below.
            SaveAndCheck(page.SaveCommand, "SoilTriggerLevel", 40, 0);
            Assert.True((bool)State()["Controller"]["SoilSensorEnabled"]);
            Restore("{\"Set\":{\"Controller\":{\"SoilSensorEnabled\":false}}}");
        }

        [Fact]
        public void RenameProgram()
        {
            // The parameter "B" picks which program's name page opens; it starts with the
            // controller's default name.
            var page = Open<ProgramNameEditPageViewModel>(OpenSettings().NavigateToProgramCommand, "B");
            Assert.Equal("Program B", page.ProgramName);
            _app.OnUi(() => page.ProgramName = "Lawn");
            _app.Tap(page.SaveCommand);
            // The page goes back to the settings list once the controller has the name.
            _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
            Assert.Equal("Lawn", (string)State()["Program_B"]["Name"]);
            Restore("{\"Set\":{\"Program_B\":{\"Name\":\"Program B\"}}}");
        }

        [Fact]
        public void Station_NamePhotoCycleSoak_PhotoStoredUprightAndShownOnTheTile()
        {
            var photo = Path.Combine(_app.DataDir, "sideways.jpg");
            File.WriteAllBytes(photo, SidewaysJpeg(40, 20));
            // Set to the sideways photo's path before the image command is tapped, and cleared in
            // finally so later tests are not affected.
            Environment.SetEnvironmentVariable("NODEV2_PICK_FILE", photo);
            // Answers the app's prompts: picks "Choose photo" when that button is offered,
            // otherwise the first button.
            _app.Answer = (text, buttons) => buttons.Contains("Choose photo") ? "Choose photo" : buttons[0];
            try
            {
                var page = Open<StationSettingsPageViewModel>(OpenSettings().NavigateToStationCommand, 2);
                _app.Tap(page.ModifyStationImageCommand);
                _app.WaitUntil(() => page.StationImagePath != null);
                // The block must return a value to be used the way the single-assignment lambdas
                // are, so it returns the assigned flag.
                _app.OnUi(() => { page.StationName = "Roses"; return page.CycleSoakSetting = true; });
                // Each picker opens from the station page, takes its minutes and returns to the
                // same page instance before the next one opens.
                foreach (var (command, minutes) in new[] { (page.NavigateToCycleSettingCommand, 5), (page.NavigateToSoakSettingCommand, 10) })
                {
                    var picker = Open<CycleSoakTimePickerViewModel>(command);
                    _app.OnUi(() => picker.SelectedTimeSpan = TimeSpan.FromMinutes(minutes));
                    _app.Tap(picker.AcceptCommand);
                    _app.WaitUntil(() => _app.Page<StationSettingsPageViewModel>() == page);
                }
                _app.Tap(page.SaveCommand);
                _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
                // Five and ten minutes reach the controller as seconds: 5 × 60 = 300 and 10 × 60 =
                // 600.
                Assert.Equal("{\"Name\":\"Roses\",\"Cycle\":300,\"Soak\":600}", State()["Station_2"].ToString(Newtonsoft.Json.Formatting.None));
                var stored = _app.OnUi(() => Data.GetStationImageDataAsync(Device.Connection.Device.DeviceId, 2)).Result.ImagePath;
                using (var upright = SKBitmap.Decode(stored))
                {
                    // The source was written 40 wide and 20 high with a quarter-turn orientation,
                    // so the stored upright image must be 20 wide and 40 high.
                    Assert.Equal((20, 40), (upright.Width, upright.Height));
                }
                var dashboard = _app.Resolve<DashboardPageViewModel>();
                _app.Tap(() => dashboard.GetStationImagesAsync(Device.Current));
                // ElementAt(1) is the second dashboard tile, the one for station 2, and it must
                // point at the same stored file.
                Assert.Equal(stored, ((FileImageSource)dashboard.Stations.ElementAt(1).StationImagePath).File);
            }
            finally
            {
                // Restores the default answer and environment, and puts station 2's name, cycle
                // and soak back, even if an assertion failed.
                _app.Answer = (text, buttons) => buttons[0];
                Environment.SetEnvironmentVariable("NODEV2_PICK_FILE", null);
                Restore("{\"Set\":{\"Station_2\":{\"Name\":\"Station 2\",\"Cycle\":0,\"Soak\":0}}}");
            }
        }

        [Fact]
        public void DelayBetweenStations_OnSavesTheDelay_OffWritesZero()
        {
            var page = Open<DelayBetweenStationsPageViewModel>(OpenSettings().NavigateToDelayBetweenStationsCommand);
            _app.Tap(page.ToggleDelayCommand);
            _app.OnUi(() => page.SelectedTimeSpan = TimeSpan.FromMinutes(2));
            // No reset is passed here because the rest of the test turns the delay off, which must
            // itself write 0.
            SaveAndCheck(page.SaveCommand, "StationDelay", 120, null);
            page = Open<DelayBetweenStationsPageViewModel>(_app.Page<SettingsPageViewModel>().NavigateToDelayBetweenStationsCommand);
            _app.Tap(page.ToggleDelayCommand);
            // No save is tapped for the second toggle, so turning the delay off must write 0 on
            // its own, seen by both the controller and the app.
            _app.WaitUntil(() => (int)State()["Controller"]["StationDelay"] == 0 && Device.Current.Controller.StationDelay == 0);
        }

        [Fact]
        public void DefaultManualRunTime()
        {
            var page = Open<ManualRunTimePageViewModel>(OpenSettings().NavigateToManualRunTimeCommand);
            _app.OnUi(() => page.SelectedTimeSpan = new TimeSpan(1, 15, 0));
            // 1 h 15 min is 75 × 60 = 4500 seconds; afterwards the field is set back to 1800.
            SaveAndCheck(page.SaveCommand, "ManualRunTime", 4500, 1800);
        }

        [Fact]
        public void LastBatteryChange_OnTheControllerAndInTheDatabase()
        {
            var page = Open<LastBatteryChangeDatePageViewModel>(OpenSettings().NavigateToLastBatteryChangeDateCommand);
            var date = DateTime.Today.AddDays(-10);
            _app.OnUi(() => page.SelectedDate = date);
            // The date is compared as a Unix timestamp on the controller and as a DateTime in the
            // database.
            SaveAndCheck(page.SaveCommand, "BatteryChangeDate", date.ToUnixTimestamp(), 0);
            Assert.Equal((DateTime?)date, _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result.BatteryChangeDate);
        }

        [Fact]
        public void BatteryReminder_SavedInTheDatabaseAndKeptOnReconnect()
        {
            // Saves 6 months first and then 0, so the reminder ends off; only the nonzero pass
            // does the reconnect check.
            foreach (var months in new[] { 6, 0 })
            {
                var page = Open<BatteryChangeReminderPageViewModel>(OpenSettings().NavigateToBatteryChangeReminderCommand);
                _app.WaitUntil(() => page.ChangeReminderDurations.Count == 6);
                // Single throws unless exactly one listed duration equals months, which makes a
                // missing or doubled choice fail the test.
                _app.OnUi(() => page.SelectedReminder = page.ChangeReminderDurations.Single(r => r.Duration == months));
                _app.Tap(page.SaveCommand);
                _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
                if (months != 0)
                {
                    // The Connect tab refreshes the connected row from the database; connecting to another controller, then
                    // scanning and connecting back, takes a fresh broadcast and saves the row anew: the reminder and its date survive.
                    var connect = _app.Tabs();
                    _app.WaitUntil(() => connect.FoundDevices.Any(d => d.ConnectionState == DisplayedConnectionState.Connected && d.Peripheral.BatteryChangeDate != null));
                    _app.Connect(_app.Controllers[1].Name);
                    _app.Tap(_app.Tabs().ScanForDevicesCommand);
                    _app.Connect(_app.Controllers[0].Name, "1234");
                }
                // Read after the optional reconnect, so for 6 months this checks the row saved
                // anew on reconnect still holds the reminder.
                var stored = _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result;
                Assert.Equal(months, stored.BatteryReminderDuration);
                Assert.NotNull(stored.BatteryChangeDate);
            }
        }

        [Fact]
        public void RemoveController_DeletesLocalDataAndDisconnects()
        {
            var settings = OpenSettings();
            var id = Device.Connection.Device.DeviceId;
            _app.Tap(settings.RemoveControllerCommand);
            // The null-conditional compare is true only once the Connect page is on top and no row
            // shows as connected; up to 30 seconds are allowed.
            _app.WaitUntil(() => _app.Page<ConnectPageViewModel>()?.FoundDevices.All(d => d.ConnectionState != DisplayedConnectionState.Connected) == true, 30);
            Assert.Null(_app.OnUi(() => Data.GetConnectedDeviceAsync(id)).Result);
        }

        [Fact]
        public void FactoryReset_WipesTheControllerReadsItBackAndSetsTheClock()
        {
            var settings = OpenSettings();
            // Renames station 1 directly in the simulator, so reading "Station 1" back afterwards
            // shows the reset wiped it and the app re-read it.
            _app.Controller("Front Yard").Handle("{\"Set\":{\"Station_1\":{\"Name\":\"Old\"}}}");
            _app.Tap(settings.StartFactoryResetCommand);
            EnterPasscode("1234");
            _app.WaitUntil(() => _app.Page<FactoryResetPageViewModel>() != null);
            _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null, 60);
            Assert.Equal("Station 1", _app.OnUi(() => Device.Current.Station_1.Name));
            // The controller's clock must be within 60 seconds of the test machine's current time,
            // in Unix seconds.
            Assert.InRange((long)State()["Controller"]["CurrentTime"] - DateTime.Now.ToUnixTimestamp(), -60, 60);
            Assert.False(settings.PasscodeSucceeded);
            // Sets passcode 1234 again so later tests can still connect with it.
            _app.Tap(() => Device.SetPinAsync("1234"));
        }

        [Fact]
        public void ControllerPhotoAndLocation_Stored()
        {
            var page = Open<ControllerSettingsPageViewModel>(OpenSettings().NavigateToControllerCommand);
            _app.Tap(page.ModifyControllerImageCommand);
            _app.WaitUntil(() => !string.IsNullOrEmpty(page.ControllerImage));
            _app.OnUi(() => page.Location = "Near the shed");
            _app.Tap(page.SaveCommand);
            _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
            var saved = _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result;
            Assert.Equal("Near the shed", saved.Location);
            // Decode gives null when the file is not a readable image, so this checks a real image
            // was stored.
            Assert.NotNull(SKBitmap.Decode(saved.ImagePath));
        }

        [Fact]
        public void ControllerOnTheMap_SavesThePosition()
        {
            // Latitude and longitude separated by a comma; the same pair must end up in the
            // database.
            Environment.SetEnvironmentVariable("NODEV2_LOCATION", "40.5,-74.25");
            try
            {
                var page = Open<ControllerSettingsPageViewModel>(OpenSettings().NavigateToControllerCommand);
                var map = Open<MapPageViewModel>(page.AddOrEditMapLocationCommand);
                _app.WaitUntil(() => map.Pins.Count == 1);
                _app.Tap(map.SaveCommand);
                _app.WaitUntil(() => _app.Page<ControllerSettingsPageViewModel>() == page && page.HasPosition);
                var saved = _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result;
                Assert.Equal((40.5, -74.25), (saved.Latitude, saved.Longitude));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NODEV2_LOCATION", null);
            }
        }

        [Fact]
        public void RenameController_ReconnectsUnderTheNewName()
        {
            var settings = OpenSettings();
            // Renames to Garden and then back to Front Yard, the name another test here uses for
            // this controller.
            foreach (var name in new[] { "Garden", "Front Yard" })
            {
                var page = Open<ControllerSettingsPageViewModel>(settings.NavigateToControllerCommand);
                // Types once the page shows the controller's details, as a person would.
                _app.WaitUntil(() => page.SerialNumber != null);
                _app.OnUi(() => page.ControllerName = name);
                _app.Tap(page.SaveCommand);
                // The rename needs a reconnection, so this waits up to 60 seconds for both the new
                // name on the list and a connected link.
                _app.WaitUntil(() => _app.Page<SettingsPageViewModel>()?.ControllerName == name && Device.Connection.DeviceCommunication.State == BleConnectionState.Connected, 60);
                // Takes the settings page on top now for the next pass instead of keeping the
                // earlier instance.
                settings = _app.Page<SettingsPageViewModel>();
                Assert.Equal(name, _app.Controllers[0].Name);
                Assert.Equal(name, _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result.DeviceName);
            }
        }

        [Fact]
        public void Passcode_ChangeRemoveAdd_TheControllerTakesTheNewOne()
        {
            // Change 1234 to 5678, remove it, add 1234 again.
            foreach (var (current, next) in new[] { ("1234", "5678"), ("5678", "0"), (null, "1234") })
            {
                var details = Open<ControllerSettingsPageViewModel>(OpenSettings().NavigateToControllerCommand);
                // The button text shows whether a passcode is set: none is set only in the third
                // pass, where current is null.
                _app.WaitUntil(() => details.AddOrEditPasscodeText == (current != null ? "Edit passcode" : "Add passcode"));
                _app.Tap(details.AddOrEditPasscodeCommand);
                // Only an existing passcode must be entered before the edit page opens.
                if (current != null)
                {
                    EnterPasscode(current);
                }
                _app.WaitUntil(() => _app.Page<AddEditPasscodePageViewModel>() != null);
                var page = _app.Page<AddEditPasscodePageViewModel>();
                _app.OnUi(() => page.DevicePin = next);
                // "0" stands for removing the passcode, which also needs the toggle turned off
                // before saving.
                if (next == "0")
                {
                    _app.Tap(page.ToggleOffCommand);
                }
                _app.Tap(page.SavePinCommand);
                _app.WaitUntil(() => _app.Page<ControllerSettingsPageViewModel>() != null, 30);
                Assert.True(_app.OnUi(() => Device.LoginUsingPinAsync(next)).Result);
                // A removed passcode is read back from the database as null, which the ?? turns
                // into "0" for the comparison.
                Assert.Equal(next, _app.OnUi(() => Data.GetConnectedDeviceAsync(Device.Connection.Device.DeviceId)).Result.Passcode ?? "0");
            }
        }

        [Fact]
        public void SerialNumberAndFirmwareVersionsShown()
        {
            var page = Open<ControllerSettingsPageViewModel>(OpenSettings().NavigateToControllerCommand);
            _app.WaitUntil(() => page.ControllerFirmwareVersion != null);
            // The expected values are the simulator's fixed serial number and the three firmware
            // versions.
            Assert.Equal(("100001", "1.00", "1.02", "2.2 A"), (page.SerialNumber, page.BootloaderFirmwareVersion, page.BluetoothFirmwareVersion, page.ControllerFirmwareVersion));
        }

        /// <summary>Flips a toggle row of the settings list and waits until the controller and the app hold the field's new value.</summary>
        private void Flip(SettingsPageViewModel settings, string title, string field, bool expected)
        {
            // Single throws unless exactly one toggle row has this title.
            var row = _app.OnUi(() => settings.SectionsAndItems.SelectMany(s => s).OfType<ToggleListItem>().Single(t => t.Title == title));
            // Sets the switch's state as the UI would before running its command.
            _app.OnUi(() => row.IsOn = !row.IsOn);
            _app.Tap(row.ToggleCommand);
            // Flips back once the app has its own write's answer, as a person sees the switch settle.
            _app.WaitUntil(() => (bool)State()["Controller"][field] == expected && (bool)JObject.FromObject(Device.Current.Controller)[field] == expected);
        }

        /// <summary>Opens More › Controller settings connected to Front Yard and waits for its rows.</summary>
        private SettingsPageViewModel OpenSettings()
        {
            _app.Connect(_app.Controllers[0].Name, "1234");
            _app.Tap(() =>
            {
                // Uses the first tabbed page on screen, selects its last tab and pops that tab to
                // its root without animation, so More is on top whatever a previous test left
                // open.
                var tabs = StartedApp.Shown().OfType<TabbedPage>().First();
                tabs.CurrentPage = tabs.Children.Last();
                return tabs.CurrentPage.Navigation.PopToRootAsync(false);
            });
            _app.WaitUntil(() => _app.Page<MorePageViewModel>() != null);
            var settings = Open<SettingsPageViewModel>(_app.Page<MorePageViewModel>().ControllerSettingsCommand);
            // A non-null controller name means the page has loaded the controller's data.
            _app.WaitUntil(() => settings.ControllerName != null);
            return settings;
        }

        /// <summary>Taps a row or button and waits for the page it opens.</summary>
        private T Open<T>(ICommand command, object parameter = null) where T : class
        {
            _app.Tap(command, parameter);
            // A page that derives from BusyViewModelBase counts as opened only once it is no
            // longer busy; other pages count as soon as they are on top.
            _app.WaitUntil(() => _app.Page<T>() != null && !(_app.Page<T>() is BusyViewModelBase busy && busy.IsBusy));
            return _app.Page<T>();
        }

        /// <summary>Types the passcode into the passcode popup and confirms it.</summary>
        private void EnterPasscode(string passcode)
        {
            // The popup is opened by the command the caller tapped; this only waits for it.
            _app.WaitUntil(() => _app.Page<EnterPasscodePopupViewModel>() != null);
            var popup = _app.Page<EnterPasscodePopupViewModel>();
            _app.OnUi(() => popup.DevicePin = passcode);
            _app.Tap(popup.AcceptCommand);
        }

        /// <summary>Saves a value page, checks the field on the controller and back on the list, then sets the field back.</summary>
        private void SaveAndCheck(ICommand save, string field, long value, long? reset)
        {
            _app.Tap(save);
            // Waits for the app to return to the settings list, then reads the field from the
            // simulator and compares it as a long.
            _app.WaitUntil(() => _app.Page<SettingsPageViewModel>() != null);
            Assert.Equal(value, (long)State()["Controller"][field]);
            if (reset != null)
            {
                // Builds the set request by concatenation, e.g. ManualRunTime with 1800 gives
                // {"Set":{"Controller":{"ManualRunTime":1800}}}.
                Restore("{\"Set\":{\"Controller\":{\"" + field + "\":" + reset + "}}}");
            }
        }

        /// <summary>Puts a setting back on the controller and lets the app read it again.</summary>
        private void Restore(string set)
        {
            // Writes straight to the first controller in the simulator, bypassing the app, and
            // then has the app read everything again so its copy matches.
            _app.Controller(_app.Controllers[0].Name).Handle(set);
            _app.Tap(() => Device.ReadAllAsync());
        }

        /// <summary>What the Front Yard controller holds now.</summary>
        private JObject State() => JObject.Parse(_app.Controllers[0].Handle("{\"Read\":\"All\"}"));

        /// <summary>A JPEG stored sideways: its EXIF orientation says to turn it 90 degrees to show it upright.</summary>
        private static byte[] SidewaysJpeg(int width, int height)
        {
            // A blank bitmap of the given size is encoded as JPEG at quality 90.
            using (var bitmap = new SKBitmap(width, height))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                var jpeg = data.ToArray();
                var exif = new byte[] { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
                    0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0 };
                // The EXIF segment is inserted right after the first two bytes, the JPEG start
                // marker, ahead of everything the encoder wrote.
                return jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
            }
        }
    }
}
