/*
 * Drives the connect page for nearby Bluetooth devices. It scans for broadcasts, merges them with
 * devices remembered by the data service, and shows the rows grouped by connection state with
 * status text that follows the scan. A scan keeps only the connected row, reloads previously
 * connected devices, then listens for broadcasts until its cancellation token source expires or is
 * cancelled, while a repeating timer counts down the remaining seconds. Child PeripheralViewModel
 * rows report state changes and unintended disconnects through MessagingCenter, and these stop the
 * scan or clear the connecting flag. Returning to the page handles a pending passcode result
 * first; otherwise it rescans after a long absence or refreshes the connected row.
 */
using FluentValidation;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.Settings;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Ioc;

namespace NodeV2.ViewModels.Connect
{
    /// <summary>
    /// Receives the passcode dialog's outcome through ISetResultValue and holds it until the next
    /// NavigatedToAsync acts on it.
    /// </summary>
    public class ConnectPageViewModel : PageViewModelBase, ISetResultValue<PasscodeResult>
    {
        readonly ICommunicationAdapter _adapter;
        readonly IDataService _dataService;
        readonly IResolver _dependencyService;
        /// <summary>
        /// Replaced on every scan start. Its token is passed to the adapter's broadcast scan, and
        /// StopScan cancels whichever source is current.
        /// </summary>
        CancellationTokenSource _scanCancelSource;
        readonly IPlatformServices _platformServices;
        readonly IBrowser _browserService;
        readonly IDeviceStateManager _deviceStateManager;
        /// <summary>
        /// True while a child is connecting. It blocks new scans unless a row is already Connected,
        /// and is copied onto every row's IsOtherDeviceConnecting.
        /// </summary>
        bool _isDeviceConnecting;
        bool _isScanning;
        readonly IDialogService _dialogService;
        readonly IFirmwareService _firmwareService;
        readonly IAlertsService _alertsService;
        readonly IComparer<DisplayedConnectionState> _groupComparer;
        readonly IPermissionsManager _permissionsManager;
        readonly ITimerService _timerService;
        int _scanTimeRemainingInSeconds;
        bool _hasAlerts;
        string _textSelectNodeToConnect;
        INavigationService _navigationService;
        string _textConnectYourNodeLocal;

        /// <summary>
        /// After a shorter absence than this, NavigatedToAsync does not rescan. For example, 10
        /// seconds away keeps the list, while 20 seconds away rescans when no device is connected.
        /// </summary>
        internal static TimeSpan QuickNavigationTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The view replaces this hook to scroll the list to a row; the default does nothing, so
        /// the view model also runs without a view.
        /// </summary>
        public Action<PeripheralViewModel> ScrollTo = (PeripheralViewModel src) => { };

        public ConnectPageViewModel(ICommunicationAdapter adapter,
                                    ITranslationService translationService,
                                    INavigationService navigationService,
                                    IDialogService dialogService,
                                    IDeviceStateManager deviceStateManager,
                                    IDataService dataService,
                                    IPermissionsManager permissionsManager,
                                    ITimerService timerService,
                                    IResolver dependencyService,
                                    IFirmwareService firmwareService,
                                    IAlertsService alertsService,
                                    IPlatformServices platformServices,
                                    IBrowser browserService)
            : base(navigationService, dialogService, translationService)
        {
            Trace.WriteLine($"### ConnectPageViewModel {GetHashCode()}");

            _adapter = adapter;
            _dialogService = dialogService;
            _deviceStateManager = deviceStateManager;
            _dataService = dataService;
            _permissionsManager = permissionsManager;
            _timerService = timerService;
            _dependencyService = dependencyService;
            _firmwareService = firmwareService;
            _alertsService = alertsService;
            _platformServices = platformServices;
            _browserService = browserService;
            _navigationService = navigationService;
            _groupComparer = new DisplayedConnectionStateComparer();

            TextScanning = TranslationService.Translate("ConnectPageScanning");
            TextStartScan = TranslationService.Translate("ConnectPageStartScan");
            TextConnectYourNodeLocal = TranslationService.Translate("ConnectPageScanning");
            Title = TranslationService.Translate("ConnectPageTitle");
            TextSelectNodeToConnect = TranslationService.Translate("ConnectPageSearching");
            FoundDevices = new List<PeripheralViewModel>();

            // The command parameter sets the scan length only when it is a double; any other
            // parameter, including null, falls back to the adapter's default scan time.
            ScanForDevicesCommand = new Command(async (x) => await StartScanAsync(x is double scanTime ? scanTime : _adapter.ScanTimeInSeconds));
            ToggleBluetoothCommand = new Command(async () => await ToggleAdapterAsync());
            StopScanCommand = new Command(StopScan);
            AlertsCommand = new Command(async () => await AlertsAsync());
            HelpCommand = new Command(async () => await HelpAsync());
            NavigateToMenuPageCommand = new Command(async () => await NavigateToMenuPageAsync());
            OpenMapCommand = new Command(async () => await NavigateToMapPageAsync());

            // Rows publish connection state changes and unintended disconnects; both are handled
            // here with the row that sent the message.
            MessagingCenter.Subscribe<PeripheralViewModel, DisplayedConnectionStateChanged>(this, "ConnectionState", (pvm, stateChanged) => OnChildStateChanged(pvm, stateChanged.NewState));
            MessagingCenter.Subscribe<PeripheralViewModel>(this, "UnintendedDisconnect", (pvm) => OnUnintendedDisconnect(pvm));
        }

        /// <summary>
        /// Runs on the main thread because it changes rows and shows a dialog. The connecting flag
        /// is cleared first so the other rows can be used again.
        /// </summary>
        internal void OnUnintendedDisconnect(PeripheralViewModel pvm)
        {
            Trace.WriteLine($"{nameof(OnUnintendedDisconnect)} Before BeginInvoke {Thread.CurrentThread.ManagedThreadId}");
            _platformServices.BeginInvokeOnMainThread(async () =>
            {
                InformChildrenIsDeviceConnecting(false);
                // A true result switches to this page's tab, and a false result opens a help web
                // page in the browser. The device name, possibly null, is passed for the dialog
                // text.
                if (await DialogService.ShowAlertWithHelpAsync("DisconnectedTitle", "DisconnectedDescription", "Ok", "Help", pvm?.DeviceName))
                {
                    await NavigationService.SwitchTabPageAsync<ConnectPageViewModel>();
                }
                else
                {
                    await _browserService.OpenAsync("https://support.example/nodebthelp");
                }
            });
        }

        public Command ScanForDevicesCommand { get; }
        public Command ToggleBluetoothCommand { get; }
        public Command StopScanCommand { get; }
        public Command HelpCommand { get; }
        public Command AlertsCommand { get; }
        public Command NavigateToMenuPageCommand { get; set; }
        public Command OpenMapCommand { get; set; }

        public string TextSelectNodeToConnect
        {
            get => _textSelectNodeToConnect;
            set => SetProperty(ref _textSelectNodeToConnect, value);
        }

        public string TextConnectYourNodeLocal
        {
            get => _textConnectYourNodeLocal;
            set => SetProperty(ref _textConnectYourNodeLocal, value);
        }

        public string TextStartScan { get; set; }
        public string TextScanning { get; set; }

        public DateTime NavigatedFromTime { get; set; }
        public bool HasAlerts
        {
            get => _hasAlerts;
            set => SetProperty(ref _hasAlerts, value);
        }

        /// <summary>
        /// Refreshes the alert badge, then takes one of three paths: act on a pending passcode
        /// result, rescan after a long absence, or resync the connected row after a quick return.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
            var alertModels = await _alertsService.GetAlertsAsync();
            HasAlerts = alertModels != null && alertModels.Count > 0;
            if(HasAlerts)
            {
                foreach(var alert in alertModels)
                {
                    Trace.WriteLine($"Alert {alert.AlertType} | {alert.DeviceName}");
                }
            }

            var connectedDevice = _deviceStateManager?.Connection?.Device;
            // A pending result means the passcode dialog has just closed. It is cleared before any
            // await so that a later navigation does not handle it twice.
            if (PasscodeSucceeded.HasValue)
            {
                var passed = PasscodeSucceeded.Value;
                PasscodeSucceeded = null;

                // Matches by reference to the state manager's connected device, so the row must
                // hold that same object.
                var theDevice = FoundDevices
                    .FirstOrDefault(pvm => pvm.Peripheral == connectedDevice);

                if (passed)
                {
                    // Success needs both the row and the manager's device. If either is missing,
                    // an error alert names whichever device is known and the workflow stops.
                    if (theDevice == null || connectedDevice == null)
                    {
                        await _dialogService.ShowAlertAsync("ErrorTitle", "ErrorConnectingToDevice", "Ok", theDevice?.DeviceName ?? connectedDevice?.DeviceName);
                        return;
                    }
                    theDevice.Peripheral.Passcode = Passcode;
                    await theDevice.PostConnectWorkflowAsync();
                }
                else if (theDevice != null)
                {
                    // A failed passcode disconnects the matching row; with no matching row nothing
                    // happens.
                    await theDevice.DisconnectAsync();
                }
                return;
            }

            // Rescans only when at least QuickNavigationTimeout has passed since NavigatedFrom and
            // nothing is connected. NavigatedFromTime starts at DateTime.MinValue, so the first
            // visit also scans when nothing is connected.
            if (DateTime.Now - NavigatedFromTime >= QuickNavigationTimeout && connectedDevice == null)
            {
                // If the user has navigated away and back to the Connect page, start scanning again
                await StartScanAsync(_adapter.ScanTimeInSeconds);
            }
            else if (_deviceStateManager?.Connection != null)
            {
                // If the user has only quickly navigated back and we're still connected
                // show the child that is already in a connected state list.
                var currentDevice = FoundDevices
                    .FirstOrDefault(pvm =>
                        pvm.ConnectionState == DisplayedConnectionState.Connected
                        && pvm.Peripheral.DeviceId == _deviceStateManager.Connection?.Device.DeviceId);
                // The name held by the live connection can be edited on another page; a mismatch
                // with the row triggers a refresh of the row.
                var cachedConnectedPvmDeviceName = _deviceStateManager.Connection?.Device.DeviceName;

                if (currentDevice != null)
                {
                    ScrollTo?.Invoke(currentDevice);
                    // Rebinds the row to the live connection object held by the state manager.
                    currentDevice.Connection = _deviceStateManager.Connection;

                    // Update the data for the connected device if it was changed on
                    // another page since it's not automatically updated.
                    if (currentDevice.DeviceName != cachedConnectedPvmDeviceName)
                    {
                        currentDevice.Update(_deviceStateManager.Connection.Device, DisplayedConnectionState.Connected);
                    }

                    // Reloads the stored image, location, coordinates and battery reminder for the
                    // connected device and copies them onto both the row and its peripheral; a
                    // null result leaves the row unchanged.
                    var result = await _dataService.GetConnectedDeviceAsync(Guid.Parse(currentDevice.Id));
                    if (result != null)
                    {
                        string imagePath = result.ImagePath;
                        string location = result.Location;
                        currentDevice.ControllerImage = imagePath;
                        currentDevice.Peripheral.ImagePath = imagePath;
                        currentDevice.Location = location;
                        currentDevice.Peripheral.Latitude = result.Latitude;
                        currentDevice.Peripheral.Longitude = result.Longitude;
                        currentDevice.Peripheral.Location = location;
                        currentDevice.Peripheral.BatteryChangeDate = result.BatteryChangeDate;
                        currentDevice.Peripheral.BatteryReminderDuration = result.BatteryReminderDuration;
                        currentDevice.Peripheral.BatteryReminderTimeUnit = result.BatteryReminderTimeUnit;
                    }
                }
            }
            // Raising this name also recomputes the status texts through the RaisePropertyChanged
            // override.
            RaisePropertyChanged(nameof(GroupedFoundDevices));
        }

        public override bool NavigatedFrom()
        {
            // Lets NavigatedToAsync tell a quick return from a long absence.
            NavigatedFromTime = DateTime.Now;
            StopScan();
            return true;
        }

        public bool IsBluetoothEnabled => _adapter.CurrentState.Value == EnabledDisabledState.Enabled;

        public int ScanTimeRemaining
        {
            get => _scanTimeRemainingInSeconds;
            set => SetProperty(ref _scanTimeRemainingInSeconds, value);
        }

        public bool IsScanning
        {
            get => _isScanning;
            internal set => SetProperty(ref _isScanning, value);
        }

        public List<PeripheralViewModel> FoundDevices { get; internal set; }

        /// <summary>
        /// Recomputed on every read: rows are grouped by state, sorted by name within each group,
        /// and the groups are ordered by the comparer. For example, A Available, B Connected and C
        /// Available give a Connected group [B] and an Available group [A, C], in comparer order.
        /// </summary>
        public IEnumerable<IGrouping<DisplayedConnectionState, PeripheralViewModel>> GroupedFoundDevices =>
            FoundDevices
                .GroupBy(d => d.ConnectionState)
                .Select(g => new DeviceGroup(g.Key, g.OrderBy(i => i.DeviceName)))
                .OrderBy(g => g.Key, _groupComparer);

        // This is here because the command-based MVVM framework does not have
        // the dialog as a page.
        public bool? PasscodeSucceeded { get; internal set; }
        public string Passcode { get; internal set; }

        public void SetResultValue(PasscodeResult passcodeResult)
        {
            // NavigatedToAsync runs after the dialog closes and acts on these two values.
            PasscodeSucceeded = passcodeResult.PasscodeSucceeded;
            Passcode = passcodeResult.Passcode;
        }

        /// <summary>
        /// Checks the preconditions for a scan in order. On Android, location permission and
        /// enabled location services come first; then a scan already running, or a connection in
        /// progress with no connected row, ends the call silently; finally Bluetooth must be on.
        /// </summary>
        private async Task StartScanAsync(double seconds)
        {
            if(_platformServices.RuntimePlatform == Device.Android)
            {
                if (!(await _permissionsManager.CheckPermissionsAsync(Permission.Location)))
                {
                    return;
                }
                if(!Xamarin.Forms.DependencyService.Get<ILocationServices>().LocationIsEnabled())
                {
                    await _dialogService.ShowAlertAsync("WarningTitle", "ConnectCanNotScanLocationOff", "Ok");
                    return;
                }
            }
            // SingleOrDefault throws if more than one row is Connected, so at most one row may
            // hold that state.
            var currentDevice = FoundDevices
                .SingleOrDefault(d => d.ConnectionState == DisplayedConnectionState.Connected);
            if (IsScanning || (_isDeviceConnecting && currentDevice == null))
                return;

            if (!IsBluetoothEnabled)
            {
                await _dialogService.ShowAlertAsync("WarningTitle", "ConnectCanNotScanBluetoothOff", "Ok");
                return;
            }

            await Scan(seconds);
        }

        /// <summary>
        /// IsScanning stays true for the whole run and is cleared in the finally block even if a
        /// step throws.
        /// </summary>
        internal async Task Scan(double seconds)
        {
            var sw = Stopwatch.StartNew();

            IsScanning = true;

            try
            {
                // Creates the cancellation source before the broadcast scan reads its token.
                StartDeviceScanTimer(seconds);

                await PopulatePreviouslyConnectedAsync();

                await ScanForBroadcastsAsync();

                RaisePropertyChanged(nameof(GroupedFoundDevices));

                // Pads the run to the requested length. If 30 seconds were requested and the steps
                // took 12, it waits about 18 more; a remainder of 100 ms or less is skipped.
                var kludgeTimeDelta = TimeSpan.FromSeconds(seconds) - sw.Elapsed;
                if (kludgeTimeDelta > TimeSpan.FromMilliseconds(100))
                {
                    await Task.Delay(kludgeTimeDelta);
                }

                sw.Stop();
            }
            finally
            {
                IsScanning = false;
            }
        }

        /// <summary>
        /// Cancels any earlier scan, creates a token source that cancels itself after the given
        /// seconds, and starts a timer that updates the countdown about three times a second.
        /// </summary>
        private void StartDeviceScanTimer(double seconds)
        {
            StopScan();

            var sw = Stopwatch.StartNew();

            Trace.WriteLine($"Starting device scan. timeout={seconds} seconds {sw.Elapsed}");

            _scanCancelSource = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));

            ScanTimeRemaining = _adapter.ScanTimeInSeconds;
            var cnt = 0;

            // Returning false stops the timer. It also stops once IsScanning has been cleared
            // elsewhere, such as by Scan's finally block.
            _timerService.StartTimer(TimeSpan.FromMilliseconds(334), () =>
            {
                if (!IsScanning)
                    return false;

                cnt++;
                // Counts down from the adapter's default scan time; for example, a 10 second
                // default with 3 seconds elapsed shows 7.
                ScanTimeRemaining = _adapter.ScanTimeInSeconds - sw.Elapsed.Seconds;

                // At zero the token is cancelled, so the adapter's broadcast scan ends as well.
                if (ScanTimeRemaining <= 0)
                {
                    if (!_scanCancelSource.IsCancellationRequested)
                        _scanCancelSource.Cancel();
                }

                // Also turns IsScanning off when StopScan has cancelled the token from outside.
                IsScanning = ScanTimeRemaining > 0 && !_scanCancelSource.IsCancellationRequested;

                Trace.WriteLine($"device scan callback={cnt}, {GetHashCode()} ScanTimeRemaining={ScanTimeRemaining} IsScanning={IsScanning} {sw.Elapsed}");

                return IsScanning;
            });
        }

        /// <summary>
        /// With no connected row, currentlyConnected?.DeviceName is null, so every row that has a
        /// name is removed; otherwise rows named like the connected row stay.
        /// </summary>
        private async Task PopulatePreviouslyConnectedAsync()
        {
            // Remove any previously connected devices
            var currentlyConnected = FoundDevices
                .SingleOrDefault(d => d.ConnectionState == DisplayedConnectionState.Connected);


            // Iterates a copy because the loop removes items from FoundDevices.
            foreach (var deviceToRemove in FoundDevices.ToArray())
            {
                if (deviceToRemove.DeviceName != currentlyConnected?.DeviceName)
                    FoundDevices.Remove(deviceToRemove);
            }

            // Add the list of previously connected devices
            var previouslyConnectedDevices = await GetDatabaseAsync(async () => await _dataService.GetPreviouslyConnectedDevicesAsync());
            // Filter out the device is that currently connected.
            var previouslyConnectedDevicesExceptCurrent = previouslyConnectedDevices
                                                                .Where(pd => pd.DeviceId != currentlyConnected?.Peripheral.DeviceId);
            // Each stored device becomes a new row, resolved from the container and marked
            // PreviouslyConnected. Later broadcasts match these rows by Id and mark them
            // Available.
            foreach (var peripheralDevice in previouslyConnectedDevicesExceptCurrent)
            {
                var deviceVm = _dependencyService.Resolve<PeripheralViewModel>();
                deviceVm.ControllerName = peripheralDevice.DeviceName;
                deviceVm.Location = peripheralDevice.Location;
                deviceVm.ControllerImage = peripheralDevice.ImagePath;
                deviceVm.Position = new Position(peripheralDevice.Latitude, peripheralDevice.Longitude);

                deviceVm.Update(peripheralDevice, DisplayedConnectionState.PreviouslyConnected);

                FoundDevices.Add(deviceVm);
            }
        }

        private async Task ScanForBroadcastsAsync()
        {
            try
            {
                await _adapter.ScanForBroadcastsAsync((PeripheralDevice peripheral) => {

                    Trace.WriteLine($"{nameof(ScanForBroadcastsAsync)} Before BeginInvoke {Thread.CurrentThread.ManagedThreadId}");
                    // Each broadcast is handed to the main thread before FoundDevices is read or
                    // changed, which keeps all list changes on one thread.
                    _platformServices.BeginInvokeOnMainThread(() =>
                    {
                        // Rows are matched by Id against DeviceId.ToString(); an unknown device
                        // gets a new row that is added to the list.
                        var device = FoundDevices.FirstOrDefault(d => d.Id == peripheral.DeviceId.ToString());

                        if (device == null)
                        {
                            device = _dependencyService.Resolve<PeripheralViewModel>();
                            FoundDevices.Add(device);
                        }

                        // Carries the stored passcode, location, image, position and battery reminder
                        // from the existing row onto the fresh broadcast data before the row is updated.
                        peripheral.Passcode = device.Peripheral?.Passcode;
                        peripheral.BatteryChangeDate = device.Peripheral?.BatteryChangeDate;
                        // A new row has no peripheral yet, so 0 and TimeUnits.Unknown are used.
                        peripheral.BatteryReminderDuration = device.Peripheral?.BatteryReminderDuration ?? 0;
                        peripheral.BatteryReminderTimeUnit = device.Peripheral?.BatteryReminderTimeUnit ?? TimeUnits.Unknown;
                        peripheral.Location = device.Location;
                        peripheral.ImagePath = device.ControllerImage;
                        peripheral.Latitude = device.Position.Latitude;
                        peripheral.Longitude = device.Position.Longitude;
                        device.Update(peripheral, DisplayedConnectionState.Available);
                    });
                }, _scanCancelSource.Token);
            }
            catch (Exception ex)
            {
                // Any exception is only traced, so Scan still goes on to refresh the groups and
                // pad the run.
                Trace.WriteLine(ex);
            }
        }

        public void ConnectStarted(object sender, EventArgs ea)
        {
            // Stops scanning and marks every row as having another device connecting; ConnectEnded
            // clears that mark.
            StopScan();
            InformChildrenIsDeviceConnecting(true);
        }

        public void ConnectEnded(object sender, EventArgs ea)
        {
            InformChildrenIsDeviceConnecting(false);
        }

        private void InformChildrenIsDeviceConnecting(bool isDeviceConnecting)
        {
            _isDeviceConnecting = isDeviceConnecting;
            foreach (var device in FoundDevices)
            {
                device.IsOtherDeviceConnecting = isDeviceConnecting;
            }
        }

        public void StopScan()
        {
            // Does nothing to the token when no scan has started yet; the group refresh still
            // runs.
            _scanCancelSource?.Cancel();

            RaisePropertyChanged(nameof(GroupedFoundDevices));
        }

        public async Task HelpAsync()
        {
            await NavigationService.PushAsync<AppInfoPageViewModel>();
        }


        public async Task AlertsAsync()
        {
            StopScan();

            await NavigationService.PushAsync<AlertsPageViewModel>();
        }

        private async Task NavigateToMenuPageAsync()
        {
            await NavigationService.PushAsync<MenuPageViewModel>();
        }

        private async Task NavigateToMapPageAsync()
        {
            // The map opens in multi-device mode, which is set on the new view model before it is
            // shown.
            await NavigationService.PushAsync<MapPageViewModel>(vm => vm.MultiDeviceMode = true);
        }

        private void OnChildStateChanged(PeripheralViewModel peripheralVm, DisplayedConnectionState newState)
        {
            // A row becoming Connected stops the scan; any other new state clears the connecting
            // flag on all rows.
            if (newState == DisplayedConnectionState.Connected)
                StopScan();
            else
                InformChildrenIsDeviceConnecting(false);

            RaisePropertyChanged(nameof(GroupedFoundDevices));
        }

        private async Task ToggleAdapterAsync()
        {
            StopScan();

            // The adapter action follows the current state: enable is called when Bluetooth is
            // off, and disable when it is on.
            var enable = !IsBluetoothEnabled;
            try
            {
                if (enable)
                    await _adapter.EnableAdapterAsync();
                else
                    await _adapter.DisableAdapterAsync();
            }
            catch (SecurityException)
            {
                // The exception is traced and swallowed; the property refresh below still reports
                // the adapter's current state to the view.
                Trace.TraceWarning("Security exception when toggling bluetooth");
            }

            RaisePropertyChanged(nameof(IsBluetoothEnabled));
        }

        /// <summary>
        /// There are many properties whose values depend the state of <see cref="GroupedFoundDevices"/> and
        /// <see cref="IsScanning"/>.  Rather than setting up subscriptions for all of them, we use this to
        /// update them all.
        /// </summary>
        protected override void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.RaisePropertyChanged(propertyName);
            // Only these two names recompute the texts. The text setters raise other names, so
            // this does not recurse.
            if (propertyName == nameof(GroupedFoundDevices) || propertyName == nameof(IsScanning))
            {
                UpdateConnectTextBasedOnControllerConnectionStates();
            }
        }

        private void UpdateConnectTextBasedOnControllerConnectionStates()
        {
            // Chooses the texts by precedence: scanning with nothing available shows the searching
            // texts; nothing connected or available shows the no-controllers texts; anything else
            // shows the select prompt.
            var isAnythingConnected = GroupedFoundDevices?.Any(g => g.Key == DisplayedConnectionState.Connected) == true;
            var isAnythingAvailable = GroupedFoundDevices?.Any(g => g.Key == DisplayedConnectionState.Available) == true;

            if (!isAnythingAvailable && IsScanning)
            {
                TextConnectYourNodeLocal = TranslationService.Translate("ConnectPageScanning");
                TextSelectNodeToConnect = TranslationService.Translate("ConnectPageSearching");
            }
            else if (!isAnythingConnected && !isAnythingAvailable)
            {
                TextConnectYourNodeLocal = TranslationService.Translate("ConnectPageNoControllersAvailable");
                TextSelectNodeToConnect = TranslationService.Translate("ConnectPageNoControllersAvailableDetail");
            }
            else
            {
                TextConnectYourNodeLocal = TranslationService.Translate("ConnectPageConnectYourNode");
                TextSelectNodeToConnect = TranslationService.Translate("ConnectPageSelectNodeToConnect");
            }
        }
    }
}
