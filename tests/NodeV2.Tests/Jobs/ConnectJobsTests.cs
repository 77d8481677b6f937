/*
 * Drives the running app's view models through the Connect tab and the pages it leads to: welcome,
 * scanning, connecting with and without a PIN, disconnecting, a dropped link, battery alerts,
 * forgetting old devices and the map. Every test shares one StartedApp from the "App" collection,
 * so connections, saved rows, preferences and dialogs carry from test to test. Each test therefore
 * first brings the app to the state it needs, for example through Disconnected or _app.Connect.
 * Reads of view-model lists go through OnUi, commands through Tap, and asynchronous outcomes are
 * waited for with WaitUntil.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.CustomControls;
using Plugin.BluetoothLE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    /// <summary>
    /// xUnit hands every class in this collection the same StartedApp and runs them one after
    /// another, not in parallel.
    /// </summary>
    [Collection("App")]
    public class ConnectJobsTests
    {
        private readonly StartedApp _app;

        public ConnectJobsTests(StartedApp app)
        {
            _app = app;
        }

        private IDataService Data => _app.Resolve<IDataService>();

        private string Text(string key) => _app.Resolve<ITranslationService>().Translate(key);

        /// <summary>
        /// Name and state must both match, so the same controller shown in another state gives
        /// null.
        /// </summary>
        private PeripheralViewModel Row(ConnectPageViewModel connect, string name, DisplayedConnectionState state) =>
            _app.OnUi(() => connect.FoundDevices.FirstOrDefault(d => d.DeviceName == name && d.ConnectionState == state));

        /// <summary>The Connect tab with nothing connected: a Connected row is disconnected from its prompt.</summary>
        private ConnectPageViewModel Disconnected()
        {
            var connect = _app.Tabs();
            // Only the first Connected row is disconnected.
            var connected = _app.OnUi(() => connect.FoundDevices.FirstOrDefault(d => d.ConnectionState == DisplayedConnectionState.Connected));
            if (connected != null)
            {
                _app.Tap(connected.ConnectionStateCommand);
                // Waits until the row shows Available again, so later scans and connects start
                // from a free controller.
                _app.WaitUntil(() => connected.ConnectionState == DisplayedConnectionState.Available);
            }
            return connect;
        }

        [Fact]
        public void FirstStartWelcomes_ContinueOpensTheTabs_LinkOpens()
        {
            _app.Tabs();
            // Tabs() has passed the welcome page, which is kept, and the first_run preference is
            // written by then.
            Assert.NotNull(_app.Welcome);
            Assert.Equal("HaveRunPreviously", Preferences.Get("first_run", null));
            var output = Console.Out;
            var opened = new StringWriter();
            // Console output is captured to catch the launcher's message and restored in finally
            // even if the tap throws.
            Console.SetOut(opened);
            try
            {
                _app.Tap(_app.Welcome.OpenLinkCommand);
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.Contains("[Launcher] would open https://", opened.ToString());
        }

        [Fact]
        public void ScanListsTheControllers_OrSaysWhyItCannot()
        {
            var connect = Disconnected();
            // Cleared so the dialog checks below see only this test's refusals.
            _app.Dialogs.Clear();
            // Waits for a running scan to end before the first tap.
            _app.WaitUntil(() => !connect.IsScanning, 30);
            var providers = Environment.GetEnvironmentVariable("NODEV2_LOCATION_PROVIDERS");
            // No location providers make this tap refuse with the location-off reason; the
            // variable is restored right after.
            Environment.SetEnvironmentVariable("NODEV2_LOCATION_PROVIDERS", "");
            _app.Tap(connect.ScanForDevicesCommand);
            Environment.SetEnvironmentVariable("NODEV2_LOCATION_PROVIDERS", providers);
            // The Bluetooth adapter is off only for the second tap, which must refuse with the
            // Bluetooth-off reason.
            CrossBleAdapter.Current.SetAdapterState(false);
            _app.Tap(connect.ScanForDevicesCommand);
            CrossBleAdapter.Current.SetAdapterState(true);
            _app.WaitUntil(() => _app.Dialogs.Any(d => d.Contains(Text("ConnectCanNotScanLocationOff"))) && _app.Dialogs.Any(d => d.Contains(Text("ConnectCanNotScanBluetoothOff"))));
            _app.Tap(connect.ScanForDevicesCommand);
            // The Available group must list exactly Back Yard then Front Yard, in that order.
            _app.WaitUntil(() => connect.GroupedFoundDevices.Where(g => g.Key == DisplayedConnectionState.Available).SelectMany(g => g)
                                        .Select(d => d.DeviceName).SequenceEqual(new[] { "Back Yard", "Front Yard" }));
        }

        [Theory]
        [InlineData("Back Yard", null)]
        [InlineData("Front Yard", "1234")]
        public void Connect_SetsTheClockSavesTheRowAndOpensTheDashboard(string name, string pin)
        {
            var connect = Disconnected();
            // Forgets the remembered passcode, so the passcode popup is asked for.
            Data.ClearAllPreviouslyConnectedDevicesAsync().GetAwaiter().GetResult();
            _app.WaitUntil(() => !connect.IsScanning, 30);
            _app.Tap(connect.ScanForDevicesCommand);
            _app.WaitUntil(() => Row(connect, name, DisplayedConnectionState.Available) != null);
            var controller = _app.Controller(name);
            // The clock starts at 0, so the later read proves the connection set it.
            controller.Handle("{\"Set\":{\"Controller\":{\"CurrentTime\":0}}}");
            // Got before the tap, and waited on once the connection is made.
            var loaded = _app.DashboardLoaded();
            _app.Tap(Row(connect, name, DisplayedConnectionState.Available).ConnectionStateCommand);
            if (pin != null)
            {
                _app.WaitUntil(() => _app.Page<EnterPasscodePopupViewModel>() != null, 30);
                var popup = _app.Page<EnterPasscodePopupViewModel>();
                // A wrong PIN first: the popup must show its invalid-PIN message and enable Accept
                // again before the right PIN goes in.
                _app.OnUi(() => popup.DevicePin = "9999");
                _app.Tap(popup.AcceptCommand);
                _app.WaitUntil(() => popup.ShowInvalidPinMessage && popup.AcceptCommand.CanExecute(null));
                _app.OnUi(() => popup.DevicePin = pin);
                _app.Tap(popup.AcceptCommand);
            }
            _app.WaitUntil(loaded, 30);
            var clock = (long)JObject.Parse(controller.Handle("{\"Read\":\"All\"}"))["Controller"]["CurrentTime"];
            // Within 10 seconds before to 1 second after now, by the app's own local-time Unix
            // conversion.
            Assert.InRange(clock, DateTime.Now.ToUnixTimestamp() - 10, DateTime.Now.ToUnixTimestamp() + 1);
            // The saved row keeps the PIN that was used: null for Back Yard, "1234" for Front
            // Yard.
            Assert.Equal(pin, Data.GetConnectedDeviceAsync(controller.Id).GetAwaiter().GetResult().Passcode);
        }

        [Fact]
        public void Disconnect_RowIsAvailableAndTheDashboardShowsDisconnected()
        {
            _app.Connect("Front Yard", "1234");
            var connect = _app.Tabs();
            var row = Row(connect, "Front Yard", DisplayedConnectionState.Connected);
            _app.Tap(row.ConnectionStateCommand);
            _app.WaitUntil(() => row.ConnectionState == DisplayedConnectionState.Available);
            // The last dialog is the disconnect prompt with the controller's name filled in.
            Assert.Contains(string.Format(Text("ConnectPageDisconnectPrompt"), "Front Yard"), _app.Dialogs.Last());
            // Switches to the second tab, whose dashboard must then report IsDisconnected.
            _app.OnUi(() => ((TabbedPage)Application.Current.MainPage).CurrentPage = ((TabbedPage)Application.Current.MainPage).Children[1]);
            _app.WaitUntil(() => _app.Page<DashboardPageViewModel>()?.IsDisconnected == true);
        }

        [Fact]
        public void ControllerDropsTheLink_AlertThenTheConnectTab()
        {
            _app.Connect("Front Yard", "1234");
            var connect = _app.Resolve<ConnectPageViewModel>();
            // The controller side ends the link, not the app.
            _app.Controller("Front Yard").Disconnect();
            // Waits both for the alert naming the controller and for the Connect page to be shown.
            _app.WaitUntil(() => _app.Dialogs.Any(d => d.Contains(string.Format(Text("DisconnectedDescription"), "Front Yard"))) && _app.Page<ConnectPageViewModel>() != null);
            Assert.NotNull(Row(connect, "Front Yard", DisplayedConnectionState.PreviouslyConnected));
        }

        [Fact]
        public void DueBatteryReminders_ClearingOneAndAllWritesTheRows()
        {
            _app.Connect("Back Yard");
            _app.Connect("Front Yard", "1234");
            var ids = _app.Controllers.Select(c => c.Id).ToArray();
            foreach (var id in ids)
            {
                var device = Data.GetConnectedDeviceAsync(id).GetAwaiter().GetResult();
                // A one-month reminder after a change two months ago makes the battery alert due
                // for both devices.
                device.BatteryChangeDate = DateTime.Now.AddMonths(-2);
                device.BatteryReminderDuration = 1;
                device.BatteryReminderTimeUnit = TimeUnits.Months;
                Data.SaveConnectedDeviceAsync(device).GetAwaiter().GetResult();
            }
            _app.Tap(_app.Tabs().AlertsCommand);
            _app.WaitUntil(() => _app.Page<AlertsPageViewModel>()?.AlertsList.Count(a => a.AlertType == AlertType.BatteryChangeAlert) == 2);
            var alerts = _app.Page<AlertsPageViewModel>();
            // The command gets the first device's alert as its parameter; the asserts show it
            // clears that reminder only.
            _app.Tap(alerts.NavigateToFirmwareDownloadsPageCommand, alerts.AlertsList.First(a => a.DeviceId == ids[0]));
            _app.WaitUntil(() => alerts.AlertsList.Count(a => a.AlertType == AlertType.BatteryChangeAlert) == 1);
            Assert.Equal(0, Data.GetConnectedDeviceAsync(ids[0]).GetAwaiter().GetResult().BatteryReminderDuration);
            Assert.Equal(1, Data.GetConnectedDeviceAsync(ids[1]).GetAwaiter().GetResult().BatteryReminderDuration);
            _app.Tap(alerts.ClearAllAlertsCommand);
            // After Clear All only firmware alerts may remain, or none.
            _app.WaitUntil(() => alerts.HasNoAlerts || alerts.AlertsList.All(a => a.AlertType == AlertType.FirmwareUpdateAlert));
            Assert.Equal(0, Data.GetConnectedDeviceAsync(ids[1]).GetAwaiter().GetResult().BatteryReminderDuration);
        }

        [Fact]
        public void ForgetAllPreviouslyConnected_RowsLeaveTheDatabaseAndTheList()
        {
            var connect = _app.Tabs();
            // A row with a new Id and no matching controller, so it can appear only as
            // PreviouslyConnected.
            Data.SaveConnectedDeviceAsync(new PeripheralDevice { DeviceId = Guid.NewGuid(), DeviceName = "Old Yard" }).GetAwaiter().GetResult();
            _app.WaitUntil(() => !connect.IsScanning, 30);
            _app.Tap(connect.ScanForDevicesCommand);
            _app.WaitUntil(() => Row(connect, "Old Yard", DisplayedConnectionState.PreviouslyConnected) != null);
            _app.Tap(connect.NavigateToMenuPageCommand);
            _app.WaitUntil(() => _app.Page<MenuPageViewModel>() != null);
            _app.Tap(_app.Page<MenuPageViewModel>().ClearPreviouslyConnectedDevicesCommand);
            // Waits for the return to the Connect page and the loss of every PreviouslyConnected
            // row, then checks the database too.
            _app.WaitUntil(() => _app.Page<ConnectPageViewModel>() != null && !connect.FoundDevices.Any(d => d.ConnectionState == DisplayedConnectionState.PreviouslyConnected));
            Assert.Empty(Data.GetPreviouslyConnectedDevicesAsync().GetAwaiter().GetResult());
        }

        [Fact]
        public void MapOfMyControllers_PinsFromTheSavedPositions_SaveWritesTheMovedOnes()
        {
            _app.Connect("Back Yard");
            var id = _app.Controller("Back Yard").Id;
            // The saved position 51.5, -0.12 places the pin; NODEV2_LOCATION sets the user's
            // position to 51.4, -0.1 and is restored in finally.
            Data.UpdateControllerLocationAsync(id, new Position(51.5, -0.12)).GetAwaiter().GetResult();
            var location = Environment.GetEnvironmentVariable("NODEV2_LOCATION");
            Environment.SetEnvironmentVariable("NODEV2_LOCATION", "51.4,-0.1");
            try
            {
                _app.Tap(_app.Tabs().OpenMapCommand);
                _app.WaitUntil(() => _app.Page<MapPageViewModel>()?.Pins.Any(p => p.Label == "Back Yard") == true);
                var map = _app.Page<MapPageViewModel>();
                Assert.Equal(51.4, map.CurrentPosition.Latitude);
                // The renderer's drag end: the shown pin gets its new position.
                _app.OnUi(() => ((Grid)((ContentPage)StartedApp.Shown().Last()).Content).Children.OfType<BindableMap>().Single()
                                   .Pins.OfType<BindablePin>().Single(p => p.Label == "Back Yard").NewPosition = new Position(51.6, -0.2));
                // Saving writes the moved pin and closes the map page.
                _app.Tap(map.SaveCommand);
                _app.WaitUntil(() => _app.Page<MapPageViewModel>() == null);
                Assert.Equal(51.6, Data.GetConnectedDeviceAsync(id).GetAwaiter().GetResult().Latitude);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NODEV2_LOCATION", location);
            }
        }
    }
}
