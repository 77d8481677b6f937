using NodeV2.Language;
using NodeV2.Language.Resources;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;
using XLabs.Ioc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Dashboard
{
    // Class DashboardPageViewModel is the view model for the page DashboardPage.
    // Base class ControllerViewModelBase provides most of the logic for the dashboard page state management based on the controller state,
    // and updating the command model.
    public class DashboardPageViewModel : CustomContentPageViewModelBase
    {
        internal static TimeSpan InitialDashboardPollInterval = TimeSpan.FromSeconds(10);

        // Field _cancelPoll is a cancellation token source that is canceled when the poll is canceled.
        private CancellationTokenSource _cancelPoll;

        // Field _cancelCountdown is a cancellation token source that is canceled when the countdown is canceled; i.e. when the station
        // run time has either finished or been canceled.
        private CancellationTokenSource _cancelCountdown;

        // Field _currentRunningStation is the current running station or zero if no station is running.
        private int _currentRunningStation;

        // Field _isStationToastVisible is a boolean indicating if the station toast is visible or not.
        private bool _isStationToastVisible;
        private ImageSource _currentRunningStationImage;

        // Field _currentRunningStationName is the current running station name.
        private string _currentRunningStationName;

        // Field _remainingTimeSpan is the remaining time span to display for the station toast.
        private TimeSpan _remainingTimeSpan;

        // Field _dataService is the data service.
        private readonly IDataService _dataService;

        // Field _deviceStateManager is the device state manager.
        private readonly IDeviceStateManager _deviceStateManager;

        // Field _isToastTimerRunning is a boolean indicating if the toast timer is running.
        private bool _isToastTimerRunning;

        // Field _seasonalAdjust is the seasonal adjustment.
        private int _seasonalAdjust;

        // Field _seasonalAdjustLabel is the seasonal adjust label.
        private string _seasonalAdjustLabel;

        // Field _nextStartTimeDate is the next start time day label.
        private string _nextStartTimeDate;

        // Field _nextStartTimeTime is the next start time label.
        private string _nextStartTimeTime;

        // Field _lastRunTime is the last run time.
        private string _lastRunTime;

        // Field the view model for displaying controller state on the dashboard.
        private ControllerViewState _state;
        private string _stateSubtext;

        // Field _stations is the list of station view models.
        private IEnumerable<StationViewModel> _stations;

        // Field _timerService is the timer service.
        private readonly ITimerService _timerService;

        // Field _translationService is the translation service.
        private readonly ITranslationService _translationService;

        // Field _suspendUntilDate is the suspend until date.
        private DateTime _suspendUntilDate;

        // Field _watering days of week.
        private List<DailyWateringScheduleViewModel> _wateringSchedule;

        // _nameHelper is a helper class for getting the correct name (in the language) for station and program names.
        private readonly global::NodeV2.ViewModels.Infrastructure.NameHelper _nameHelper;

        // _pollInterval is the interval for the time polling.
        private TimeSpan _pollInterval;

        // _pollTask is the task running the poll.
        private Task _pollTimerTask;

        // _isSoaking is a boolean indicating if the given station is soaking
        private bool _isSoaking = false;

        // Field _deviceInfoService is the device info service.
        private readonly IDeviceInfoService _deviceInfoService;

        // _isRunOrStopExecuting is true while the run/stop command is executing.
        private bool _isRunOrStopExecuting;

        private int _manualRunTimeSeconds;

        public DashboardPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager, IDataService dataService, ITimerService timerService, IDeviceInfoService deviceInfoService)
            : base(navigationService, dialogService, deviceStateManager, translationService)
        {
            Trace.WriteLine($"DashboardPageViewModel {GetHashCode()}");

            // Set the disconnected flag to true, as we don't know yet whether we are connected or not at the time the page
            // is initialized. When the page is navigated to the normal connection status will be displayed.
            IsDisconnected = true;

            // Set the services.
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _dataService = dataService;
            _timerService = timerService;
            _deviceInfoService = deviceInfoService;

            _cancelPoll = new CancellationTokenSource();
            _nameHelper = new global::NodeV2.ViewModels.Infrastructure.NameHelper(_translationService, _deviceStateManager);

            Title = _translationService.Translate("DashboardPageTitle");

            // Set up the commands for the dashboard interactions
            NavigateToSeasonalAdjustCommand = Debouncer.CreateCommand(NavigateToSeasonalAdjustAsync);

            // Wire up the commands to their async methods.
            RunOrStopCommand = Debouncer.CreateCommand(RunOrStopAsync);
            SuspendCommand = Debouncer.CreateCommand(SuspendAsync);
            ReadLogsCommand = Debouncer.CreateCommand(ReadLogsAsync);
            SelectStationCommand = Debouncer.CreateCommand(SelectStation);
            MyCalCommand = Debouncer.CreateCommand(MyCalAsync);

            // Set the initial polling interval.

            _pollInterval = InitialDashboardPollInterval;

            MessagingCenter.Subscribe<PeripheralViewModel, DisplayedConnectionStateChanged>(this, "ConnectionState", (pvm, stateChanged) =>
            {
                // Cancel the polling timer task to force a new call to the new peripheral if this is a state change from connecting to connected.
                if (stateChanged.NewState == DisplayedConnectionState.Available ||
                    stateChanged.NewState == DisplayedConnectionState.PreviouslyConnected)
                {
                    // Canceling ends the current delay so the loop exits; the next
                    // NavigatedToAsync starts a new loop against the new peripheral.
                    if (_cancelPoll != null && !_cancelPoll.IsCancellationRequested)
                    {
                        _cancelPoll.Cancel();
                    }
                }
            });
        }

        // PollInterval is the interval for the time polling.
        public TimeSpan PollInterval
        {
            get => _pollInterval;

            set
            {
                _pollInterval = value;

                // The loop is only restarted if it was already started by NavigatedToAsync;
                // otherwise the new interval applies on the next start.
                if (_pollTimerTask != null)
                {
                    _cancelPoll.Cancel();

                    // A canceled source cannot be reused, so a fresh one is created before the
                    // loop restarts.
                    _cancelPoll = new CancellationTokenSource();
                    _pollTimerTask = RestartTimerAfterAsync(_pollTimerTask, _cancelPoll.Token);
                }
            }
        }

        // RestartTimerAfterAsync starts the poll loop once the previous loop has ended, without blocking the caller.
        private async Task RestartTimerAfterAsync(Task previous, CancellationToken token)
        {
            // flow-ignore: We need to accept any exception thrown by the previous loop to terminate the task as we intend.
            try
            {
                // Task.Delay throws TaskCanceledException on cancel, which the await rethrows.
                await previous;
            }
            catch (Exception)
            {
            }

            if (!token.IsCancellationRequested)
            {
                await StartTimerAsync();
            }
        }

        // NextStartTimeLabel is the next start time label.
        public string NextStartTimeLabel => _translationService.Translate("DashboardNextStartTimeLabel");

        // RunButtonLabel is the label for the run button.
        public string RunButtonLabel =>
            // The button becomes a Stop button to cancel any manual run.
            _translationService.Translate(IsStationRunning ? "DashboardStopLabel" : "DashboardRunLabel");

        // RunButtonIcon is the icon for the run/stop button.
        public string RunButtonIcon
        {
            get
            {
                if (IsStationRunning)
                {
                    // Assume the station is running because of manual run (for now).
                    return "NodeV2.Resources.Drawable.md-stop.svg";
                }

                return "NodeV2.Resources.Drawable.md-play-arrow.svg";
            }
        }

        // ControllerViewState is an enum that represents a subset of controller states that make sense from a dashboard point
        // of view and can be presented to the user. The latter is important, as users may be confused if we say that the controller
        // state is idle when in reality it is in reality a PAC program station rotational wait. Since there may be lots of
        // clik transition events in each 10 seconds sample interval we should smooth state transition as much as we can. We
        // don't need an exact representation of the controller state - we just need to give the user the best possible
        // indication. So we subset the controller states into slightly coarser states, such that several of the possible
        // controller states are ignored by the mapping (i.e. the previously calculated state is kept).
        public ControllerViewState State
        {
            get => _state;

            set
            {
                SetProperty(ref _state, value);
                RaisePropertyChanged("StateText");
                RaisePropertyChanged("IsSuspendedOrOff");
                RaisePropertyChanged(nameof(SuspendLabel));
                RaisePropertyChanged(nameof(IsStationRunning));
                RaisePropertyChanged(nameof(RunButtonLabel));
                RaisePropertyChanged(nameof(RunButtonIcon));
            }
        }

        public bool IsStationRunning
        {
            get
            {
                // Check if ControllerState is not idle
                var currentControllerState = ControllerState.Idle;
                var current = _deviceStateManager?.Current;
                if (current is not null)
                {
                    // During a Clik delay nothing is reported as running, so the button stays Run
                    // even if a station number is set.
                    if (CommandModelExtensions.IsClikDelayActive(current))
                    {
                        return false;
                    }

                    if (current.State is not null)
                    {
                        currentControllerState = (ControllerState)current.State.ControllerState;
                    }
                }


                // A selected or polled station number alone is not enough; the controller must
                // also be out of idle.
                return State == ControllerViewState.Running ||
                    State == ControllerViewState.ManualRun ||
                    ((CurrentRunningStationNumber > 0) && (currentControllerState != ControllerState.Idle));
            }
        }

        // StateText is a text representation of the current controller state.
        public string StateText
        {
            get
            {
                // Unknown shows no text instead of a translated name for the unknown state.
                if (_state == ControllerViewState.Unknown)
                {
                    return string.Empty;
                }

                return _translationService.Translate("ControllerViewState" + _state);
            }
        }

        // IsSuspendEnabled is true if the suspend button is enabled.
        public bool IsSuspendEnabled => (State != ControllerViewState.ManualRun) && (State != ControllerViewState.SystemOff);

        // IsSuspendedOrOff is true if in the Suspended or SystemOff state.
        private bool IsSuspendedOrOff => (State == ControllerViewState.Suspended || State == ControllerViewState.SystemOff);

        // SuspendLabel is the suspend label that changes when it is suspended. The suspend button has two roles; suspend or remove suspend.
        public string SuspendLabel =>
            IsSuspendedOrOff ?
            _translationService.Translate("DashboardRemoveDaysOff") :
            _translationService.Translate("DashboardSuspendLabel");

        // SeasonalAdjustmentLabel is the label for seasonal adjust.
        public string SeasonalAdjustmentLabel => _translationService.Translate("DashboardSeasonalAdjustmentLabel");

        // Substate is the substate used for a manual run of a particular station.
        public string Substate { get; private set; }

        // StateSubtext is additional state such as the currently watering station name.
        public string StateSubtext
        {
            get => _stateSubtext;
            set => SetProperty(ref _stateSubtext, value);
        }

        // SeasonalAdjust is the seasonal adjustment.
        public int SeasonalAdjust
        {
            get => _seasonalAdjust;
            set => SetProperty(ref _seasonalAdjust, value);
        }

        // SeasonalAdjustLabel is the label for the seasonal adjustment.
        public string SeasonalAdjustLabel
        {
            get => _seasonalAdjustLabel;
            set => SetProperty(ref _seasonalAdjustLabel, value);
        }

        // NextStartTimeDate is the next start time day label.
        public string NextStartTimeDate
        {
            get => _nextStartTimeDate;
            set => SetProperty(ref _nextStartTimeDate, value);
        }

        // NextStartTimeTime is the next start time label.
        public string NextStartTimeTime
        {
            get => _nextStartTimeTime;
            set => SetProperty(ref _nextStartTimeTime, value);
        }

        // LastRunTime is the last run time.
        public string LastRunTime
        {
            get => _lastRunTime;
            set
            {
                SetProperty(ref _lastRunTime, value);
                RaisePropertyChanged(nameof(LastRunTimeVisible));
            }
        }

        // LastRunTimeVisible is true if the last run time should be shown.
        public bool LastRunTimeVisible => !string.IsNullOrEmpty(LastRunTime);

        // Stations is the list of station view models.
        public IEnumerable<StationViewModel> Stations
        {
            get => _stations;
            set => SetProperty(ref _stations, value);
        }

        // SuspendUntilDate is the suspend until date.
        public DateTime SuspendUntilDate
        {
            // An unset date reads as the current time, so a date picker bound here starts at
            // today.
            get => _suspendUntilDate == default ? DateTime.Now : _suspendUntilDate;
            set => SetProperty(ref _suspendUntilDate, value);
        }

        // CurrentRunningStationNumber is the current running station or zero if there is no running station.
        public int CurrentRunningStationNumber
        {
            get => _currentRunningStation;
            set
            {
                SetProperty(ref _currentRunningStation, value);
                RaisePropertyChanged(nameof(IsStationRunning));
            }
        }

        // CurrentRunningStationImage is an image of the station image if one is known.
        public ImageSource CurrentRunningStationImage
        {
            get => _currentRunningStationImage;
            set => SetProperty(ref _currentRunningStationImage, value);
        }

        // WateringSchedule is the wateing schedule for the week.
        public List<DailyWateringScheduleViewModel> WateringSchedule
        {
            get => _wateringSchedule;
            set => SetProperty(ref _wateringSchedule, value);
        }

        // IsStationToastVisible is the boolean providing the toast when a station is running.
        public bool IsStationToastVisible
        {
            get => _isStationToastVisible;

            set
            {
                // Hiding the toast also stops the countdown at its next tick, because the timer
                // checks this flag.
                SetProperty(ref _isStationToastVisible, value);

                // Reset the flag for the toast timer flag if the station toast is not shown.
                if (!value)
                {
                    _isToastTimerRunning = false;
                }
            }
        }

        // CurrentRunningStationName is the name of the current station running for the station toast.
        public string CurrentRunningStationName
        {
            get => _currentRunningStationName;
            set => SetProperty(ref _currentRunningStationName, value);
        }

        // RemainingTimeSpan is the amount of watering time left for the station toast.
        public TimeSpan RemainingTimeSpan
        {
            get => _remainingTimeSpan;
            set => SetProperty(ref _remainingTimeSpan, value);
        }
        public bool IsRunOrStopExecuting
        {
            get => _isRunOrStopExecuting;
            set => SetProperty(ref _isRunOrStopExecuting, value);
        }

        public bool IsSoaking { get => _isSoaking; set => _isSoaking = value; }

        // NavigateToSeasonalAdjustCommand an async command that navigates to the seasonal adjust page.
        public Command NavigateToSeasonalAdjustCommand { get; }

        // RunOrStopCommand is an async command that invokes when the run/stop button is clicked.
        public Command RunOrStopCommand { get; }

        // SuspendCommand is an async command that invokes when the suspend button is clicked.
        public Command SuspendCommand { get; }

        // ReadLogsCommand is an async command that invokes when the read logs button is clicked.
        public Command ReadLogsCommand { get; }

        // SelectStationCommand is an async command that invokes when the start station button is clicked.
        public Command SelectStationCommand { get; }

        public Command MyCalCommand { get; }
        // ManualRunTimeSeconds is the requested manual run time in seconds.
        public int ManualRunTimeSeconds
        {
            get => _manualRunTimeSeconds;
            set => SetProperty(ref _manualRunTimeSeconds, value);
        }

        #region OverrideableMethods

        public override async Task NavigatedToAsync()
        {
            // if device state is null, then it means there is no previous connected device, so don't refresh.
            IsDisconnected = _deviceStateManager.Current == null;
            if (IsDisconnected)
            {
                return;
            }

            // Cleared so a last run label from an earlier controller is not shown before the first
            // poll.
            LastRunTime = "";
            await LoadHeaderDataAsync(_deviceStateManager.Current);
            await GetStationImagesAsync(_deviceStateManager.Current);
            // The previous source is canceled so any earlier loop ends, and a new one is created.
            _cancelPoll?.Cancel();
            _cancelPoll = new CancellationTokenSource();
            _pollTimerTask = StartTimerAsync();

            await base.NavigatedToAsync();
        }

        public override bool NavigatedFrom()
        {
            // Canceling stops the poll loop; the countdown source may be null when no toast has
            // been shown.
            _cancelPoll.Cancel();
            _cancelCountdown?.Cancel();

            RemainingTimeSpan = TimeSpan.Zero;

            return base.NavigatedFrom();
        }

        #endregion

        #region Setup and cleanup methods
        // StartTimerAsync starts the asynchronous timer loop, refreshing the current page.
        private async Task StartTimerAsync()
        {
            // Cancellation ends the loop by making Task.Delay throw, which faults the task rather
            // than leaving through the loop condition.
            var token = _cancelPoll.Token;
            while (!token.IsCancellationRequested)
            {
                await Refresh();
                await Task.Delay(PollInterval, token);
            }
        }

        // Refresh refreshes the view model.
        internal async Task Refresh()
        {
            if (_deviceStateManager.Connection.DeviceCommunication.State == BleConnectionState.Connected)
            {
                await CallDeviceAsync(async () =>
                {
                    await _deviceStateManager.ReadPartAsync<SensorWrapper>(Commands.ReadSensor);
                    // The 100 ms gap separates the sensor read from the state read on the same
                    // link.
                    await Task.Delay(100);
                    await _deviceStateManager.ReadPartAsync<StateWrapper>(Commands.ReadState);
                }, _deviceStateManager.Connection?.Device);


                await LoadControllerDataAsync();
            }
        }

        // LoadControllerDataAsync populates the view model with updated read data and calculated fields, and updates the UI.
        private async Task LoadControllerDataAsync()
        {
            CommandModel readResult = _deviceStateManager.Current;
            if (readResult == null)
            {
                return;
            }

            await LoadHeaderDataAsync(readResult);
            CalculateDailyWateringSchedule(readResult);
            CalculateNextWateringTime(readResult);

            // Fetch the running station image and store it in an observable
            CurrentRunningStationImage = await this.GetStationImageSource(CurrentRunningStationNumber, _deviceStateManager, _dataService);

            // Set the controller state and subtext.
            UpdateDisplayedControllerState(readResult);

            await DisplayToast(readResult);

            var lastRunTime = await GetDeviceAsync(async () =>
            {
                return await SetLastRunInfo();
            }, _deviceStateManager.Connection?.Device);
            LastRunTime = lastRunTime;

            // Raise the device changed event to notify listeners that the view has changed.
            RaiseAllPropertiesChanged();
        }

        public async Task<string> SetLastRunInfo()
        {
            string lastRunTime = "";
            try
            {
                LastRun lastRun = null;
                // Uses the poll token, so leaving the page cancels this read and the exception
                // path returns an empty label.
                lastRun = await _deviceStateManager.Connection.DeviceCommunication.ReadLastRunAsync(_cancelPoll.Token);
                // A zero run time means no last run is recorded, and the label is hidden through
                // LastRunTimeVisible.
                if (lastRun.RunTime == 0)
                {
                    return "";
                }
                var dateTime = DateTimeExtensions.UnixTimestampToDateTime(lastRun.StartTime);
                var date = _translationService.TranslateDateWithWeekday(dateTime);
                var time = _translationService.TranslateTime(dateTime, _deviceInfoService.Is24HourClock);

                lastRunTime = _translationService.Translate(
                    "LastRunStationNameLabel",
                    _nameHelper.GetStationNameByIndex(lastRun.Station - 1),
                    _translationService.TranslateSecondsMultipleUnits(lastRun.RunTime, defaultTimeUnit: TimeUnits.Minutes),
                    date,
                    time);
            }
            catch (Exception e)
            {
                RaiseAllPropertiesChanged();
                Trace.WriteLine("Error while processing LastRunStationInfo: " + e.Message);
            }

            return lastRunTime;
        }

        // LoadHeaderDataAsync loads the data displayed in the header (controller name and battery level).
        private async Task LoadHeaderDataAsync(CommandModel readResult)
        {
            if (readResult == null || _deviceStateManager.Connection?.Device == null)
            {
                return;
            }

            Heading = readResult.Controller.Name;
            SubHeading = _deviceStateManager.Connection?.Device.Location;

            // check the local database for the location
            if (string.IsNullOrWhiteSpace(SubHeading))
            {
                var deviceId = _deviceStateManager.Connection.Device.DeviceId;
                var device = await _dataService.GetConnectedDeviceAsync(deviceId);
                SubHeading = device?.Location;
            }

            // Display the battery level, if it is known. Otherwise leave blank.
            BatteryPercentage = _translationService.Translate("Percentage", readResult.Sensor?.Battery ?? 0);

            // Display the seasonal adjust.
            SeasonalAdjust = readResult.GetSeasonalAdjust();
            SeasonalAdjustLabel = SeasonalAdjust.ToString();
        }

        // DisplayToast shows the station toast if a station is running.
        internal async Task DisplayToast(CommandModel readResult)
        {
            // By default there is no station running.
            CurrentRunningStationNumber = 0;

            // State is allowed to be null (it is read asynchronously) - in this case give up.
            if (_deviceStateManager.Current.State == null)
            {
                return;
            }

            StationState[] stationStates = readResult.StationStates();

            StationState runningStation = null;
            for (var i = 0; i < stationStates.Length; i++)
            {
                StationState s = stationStates[i];
                if (s.Remaining > 0)
                {
                    // Only station states 2 and 3 count as running for the toast; the first such
                    // station with time remaining wins, and its one-based number becomes
                    // CurrentRunningStationNumber.
                    if (s.State == 3 || s.State == 2) // s.Remaining is used for both watering and soaking, but this and next remain affected by clik soak delay.
                    {
                        runningStation = s;
                        CurrentRunningStationNumber = i + 1;
                        break;
                    }
                }
            }

            // Show the current running station number for automatic programs and manual runs only
            ControllerState controllerState = (ControllerState)readResult.State.ControllerState;
            // A Clik-interrupted program state with no station found running means the program is
            // paused by a sensor, so no countdown toast is shown.
            bool isProgramRunningAndClikDelayOrOtherTriggerActive = ((CurrentRunningStationNumber == 0) &&
                controllerState == ControllerState.RainOff);

            // runningStation only ever has state 2 or 3, so this is false whenever a station was
            // found; it is false too when none was found.
            IsSoaking = runningStation?.State == 4;
            if (CurrentRunningStationNumber > 0 &&
                !CommandModelExtensions.IsClikDelayActive(readResult) &&
                !isProgramRunningAndClikDelayOrOtherTriggerActive &&
                !IsSoaking
                )
            {
                IsStationToastVisible = true;

                // Only update the the displayed time remaining if is is different to the polled value by threshold
                double thresholdInMilliSeconds = 5;
                // Tolerance of 5 seconds: RemainingTimeSpan is only snapped to the polled value
                // when it has drifted further than that, so a countdown that is close to the
                // controller stays continuous. Example: local 120 s, polled 118 s, difference 2,
                // no reset; polled 110 s, difference 10, reset to 110 s.
                if (Math.Abs(runningStation.Remaining - RemainingTimeSpan.TotalSeconds) > thresholdInMilliSeconds)
                {
                    RemainingTimeSpan =
                        TimeSpan.FromSeconds(runningStation.Remaining);
                }

                // After a snap this is zero; otherwise it is the residual drift within the 5
                // second tolerance, which is folded into the countdown interval below instead of
                // jumping the display.
                double timeDiffInMilliSeconds = (runningStation.Remaining - RemainingTimeSpan.TotalSeconds);

                // Split the difference over ten countdown timer ticks
                double deltaMilliseconds = (timeDiffInMilliSeconds * 1000.0) / 10.0;
                Trace.WriteLine($"Delta {runningStation.Remaining} - {RemainingTimeSpan.TotalSeconds} = {timeDiffInMilliSeconds} *1000.0 / 10.0 = {deltaMilliseconds}");
                CurrentRunningStationName = _deviceStateManager.Current.GetStation(CurrentRunningStationNumber).Name;
                // Fetch the running station image and store it in an observable
                CurrentRunningStationImage = await this.GetStationImageSource(CurrentRunningStationNumber, _deviceStateManager, _dataService);

                // If the toast timer task is running then set it to auto-cancel at the next tick - remaining
                // time may have been updated or timer run out, but either way - same effect
                var promptWasShown = _isToastTimerRunning;
                // Must be cleared before UpdateTimeDisplay, which returns without starting a timer
                // while this flag is true.
                _isToastTimerRunning = false;

                // The running countdown timer was told to stop at its next tick by clearing
                // _isToastTimerRunning; waiting for it to cancel _cancelCountdown keeps two timers
                // from decrementing RemainingTimeSpan at once.
                if (promptWasShown && _cancelCountdown != null)
                {
                    // Wait for _cancelCountdown to be canceled.
                    await WaitForCountdownTimerToFinish();
                }

                // We want the station's remaining time to be updated, so reassign the countdown
                _cancelCountdown = new CancellationTokenSource();
                // The first tick interval is 1000 ms plus a tenth of the drift in milliseconds.
                // Example: polled 118 s, local 120 s, drift -2 s, delta -200 ms, tick every 800
                // ms, so the display catches up by about 2 s over ten ticks.
                UpdateTimeDisplay(TimeSpan.FromMilliseconds(1000 + deltaMilliseconds));
            }
            else
            {
                IsStationToastVisible = false;
            }
        }

        // UpdateTimeDisplay updates the time display asynchronously.
        private void UpdateTimeDisplay(TimeSpan timerInterval)
        {
            // The countdown timer is reset each time the device is polled for new state, so there may
            // be multiple toast overriding previous ones. So, if a timer is already running, skip it.
            if (_isToastTimerRunning)
            {
                return;
            }

            _isToastTimerRunning = true;
            _timerService.StartTimer(timerInterval, () =>
            {
                // A cleared flag means a newer poll has taken over the countdown; the timer
                // signals completion through _cancelCountdown, which WaitForCountdownTimerToFinish
                // polls.
                if (!_isToastTimerRunning || timerInterval.TotalSeconds < 0)
                {
                    // Cancel the timer
                    _cancelCountdown.Cancel();
                    return false;
                }
                RemainingTimeSpan = RemainingTimeSpan.Subtract(TimeSpan.FromSeconds(1));

                Trace.WriteLine($"Countdown timer after {timerInterval} time remaining={RemainingTimeSpan}");

                // The timer keeps repeating only while time remains and the station is not
                // soaking; returning false from the callback stops the timer service.
                _isToastTimerRunning = RemainingTimeSpan.TotalSeconds > 0 && !IsSoaking;

                if (!_isToastTimerRunning)
                {
                    // The station is finished, wait for the timer and then hide the toast.
                    _timerService.StartTimer(TimeSpan.FromMilliseconds(750), delegate
                    {
                        IsStationToastVisible = false;
                        return false;
                    }); // timer set to 750 milliseconds - it was the valued predefinied in the other app and tested (probably) by QA, so lets keep it that way.
                }

                return _isToastTimerRunning;
            });
        }

        // WaitForCountdownTimerToFinish waits for the countdown timer task to finish.
        private async Task WaitForCountdownTimerToFinish()
        {
            // Spins in 100 ms steps until the countdown timer callback cancels the token; the
            // field is then cleared so the next poll creates a fresh source.
            while (!_cancelCountdown.Token.IsCancellationRequested)
            {
                await Task.Delay(100); // timer set to 100 milliseconds - it was the valued predefinied in the other app and tested (probably) by QA, so lets keep it that way.
            }

            _cancelCountdown = null;
        }

        // CalculateNextWateringTime calculates the next watering time based on the current controller state.
        internal void CalculateNextWateringTime(CommandModel readResult)
        {
            DateTime now = DateTime.Now;
            DateTime nextStartA =
                CalculationService.CalculateNextStartTime(readResult, 'A', now, true);
            DateTime nextStartB =
                CalculationService.CalculateNextStartTime(readResult, 'B', now, true);
            DateTime nextStartC =
                CalculationService.CalculateNextStartTime(readResult, 'C', now, true);

            DateTime nextStartTime = nextStartA;
            if (nextStartB < nextStartTime)
            {
                nextStartTime = nextStartB;
            }

            if (nextStartC < nextStartTime)
            {
                nextStartTime = nextStartC;
            }

            // CalculateNextStartTime returns DateTime.MaxValue when a program has no next start;
            // if all three do, placeholder labels are shown.
            if (nextStartTime == DateTime.MaxValue)
            {
                NextStartTimeDate = _translationService.Translate("StartTimePlaceholderDate");
                NextStartTimeTime = _translationService.Translate("StartTimePlaceholderTime");
                return;
            }

            NextStartTimeDate = _translationService.TranslateDateWithWeekday(nextStartTime);
            NextStartTimeTime = _translationService.TranslateTime(nextStartTime, _deviceInfoService.Is24HourClock);
        }

        // CalculateDailyWateringSchedule calculates the daily watering schedule, i.e. the watering time for each program.
        internal void CalculateDailyWateringSchedule(CommandModel readResult)
        {
            var todaysWateringTime = CalculationService.GetTodaysWateringTime(readResult);

            int programATime = todaysWateringTime.totalSecondsPrA;
            int programBTime = todaysWateringTime.totalSecondsPrB;
            int programCTime = todaysWateringTime.totalSecondsPrC;

            const int maximumDailySeconds = 86400;
            // Each program total is capped at one day, and the sum is capped again, so the total
            // row never exceeds 86400 s even when three programs each reach the cap.
            int dailyProgramATime = Math.Min(programATime, maximumDailySeconds);
            int dailyProgramBTime = Math.Min(programBTime, maximumDailySeconds);
            int dailyProgramCTime = Math.Min(programCTime, maximumDailySeconds);

            int[] wateringTimesPerProgram = { dailyProgramATime, dailyProgramBTime, dailyProgramCTime };

            WateringSchedule = new List<DailyWateringScheduleViewModel>
            {
                new DailyWateringScheduleViewModel(_translationService)
                {
                    // Id 0 is the total row; programs A, B and C follow as Ids 1 to 3.
                    Id = 0,
                    Description = _translationService.Translate("DashboardTotalWateringTimeLabel"),
                    RunningTimeInSeconds = Math.Min(dailyProgramATime + dailyProgramBTime + dailyProgramCTime, maximumDailySeconds)
                }
            };

            for (var i = 0; i < wateringTimesPerProgram.Length; i++)
            {
                WateringSchedule.Add(new DailyWateringScheduleViewModel(_translationService)
                {
                    Id = i + 1,
                    Description = _translationService.Translate("DashboardProgramWateringTimeLabel", _nameHelper.GetProgramNameByIndex(i)),
                    RunningTimeInSeconds = wateringTimesPerProgram[i]
                });
            }
        }

        // GetStationImagesAsync gets the station images.
        public async Task GetStationImagesAsync(CommandModel readResult)
        {
            // If the controller is offline then there are no images to load.
            if (readResult == null)
            {
                return;
            }

            Station[] stations = { readResult.Station_1, readResult.Station_2, readResult.Station_3, readResult.Station_4 };

            var stationVMList = new List<StationViewModel>();

            // The stations array only has four entries, so this loop relies on StationCount being
            // at most four.
            for (var index = 0; index < readResult.Controller.StationCount; index++)
            {
                if (stations[index] != null)
                {
                    var stationVm = new StationViewModel
                    {
                        Name = _nameHelper.GetStationNameByIndex(index, true),
                        StationNumber = index + 1,
                        StationState = readResult.StationStates().ElementAtOrDefault(index)
                    };

                    // With a pump master valve, station 1 is the valve and shows the fixed valve
                    // image instead of a stored photo.
                    if (readResult.Controller.PmvEnabled && index == 0)
                    {
                        // If PMV is enabled, lookup the drawable PMV icon!
                        const string filename = "NodeV2.Resources.Drawable.PumpMasterValve.jpeg";

                        // Serve it directly from disk since the resource is in this assembly
                        var imageSourceUtility = Resolver.Resolve<IImageSourceUtility>();
                        stationVm.StationImagePath = imageSourceUtility.FromResource(filename);
                    }
                    else
                    {
                        ImageSource imageSource = await this.GetStationImageSource(index + 1, _deviceStateManager, _dataService);
                        stationVm.StationImagePath = imageSource;
                    }

                    stationVMList.Add(stationVm);
                }
            }

            Stations = stationVMList;
        }
        #endregion

        #region Navigation and button press actions

        // NavigateToSeasonalAdjustAsync is the async command that completes when the user clicks the seasonal adjust button.
        private async Task NavigateToSeasonalAdjustAsync()
        {
            await NavigationService.PushAsync<SeasonalAdjustPageViewModel>();
        }

        // RunOrStopAsync is the async command that completes when the user clicks the run/stop button.
        private async Task RunOrStopAsync()
        {
            IsRunOrStopExecuting = true;
            try
            {
                if (IsStationRunning)
                {
                    await StopAsync();
                }
                else
                {
                    await RunAsync();
                }
            }
            finally
            {
                IsRunOrStopExecuting = false;
            }
        }

        // MyCalAsync is the async command that completes when the user clicks the MyCal button.
        private async Task MyCalAsync()
        {
            await NavigationService.PushAsync<VisualWateringScheduleViewModel>();
        }

        // RunAsync navigates to the manual run page.
        internal async Task RunAsync()
        {
            await NavigationService.PushAsync<RunPageViewModel>(vm => vm.ReturnType = GetType());
        }

        // StopAsync stops the current station.
        internal async Task StopAsync()
        {
            // Clearing the stored manual time lets the next manual run capture its own polled
            // remaining time.
            ManualRunTimeSeconds = 0;
            RemainingTimeSpan = TimeSpan.Zero;

            if (!IsStationRunning)
            {
                return;
            }
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.UpdateAsync(Commands.Stop());
                // Cleared before the state is read back so IsStationRunning no longer reports the
                // stopped station.
                CurrentRunningStationNumber = 0;
                // The 500 ms pause gives the controller time to apply the stop before its state is
                // read back.
                await Task.Delay(500);
                await _deviceStateManager.ReadPartAsync<StateWrapper>(Commands.ReadState);

            }, _deviceStateManager.Connection?.Device);

            UpdateDisplayedControllerState(_deviceStateManager.Current);
        }

        // SuspendAsync is the async command that completes when the user clicks the suspend button.
        private async Task SuspendAsync()
        {
            await NavigationService.PushAsync<SuspendPageViewModel>();
        }

        // SelectStation is the async command that completes when the user selects a station to run.
        public async Task SelectStation(object stationNum)
        {
            if (stationNum == null)
            {
                return;
            }

            // The command parameter must be a boxed int; any other type throws on this cast.
            var stationNumber = (int)stationNum;

            // Find the station matching the supplied station number - do nothing if no match is made.
            StationViewModel stationVM = Stations.FirstOrDefault(x => x.StationNumber == stationNumber);

            // If the controller is PMV enabled, then Station 1 is NOT a valid selection
            if (_deviceStateManager.Current.Controller.PmvEnabled && stationNumber == 1)
            {
                return;
            }

            if (stationVM != null)
            {
                // Set before navigating so the dashboard treats the selected station as running on
                // return.
                CurrentRunningStationNumber = stationNumber;
                await NavigationService.PushAsync<StartStationPageViewModel>(vm =>
                {
                    vm.StationNumber = stationNumber;
                    vm.ReturnType = this.GetType();
                });
            }
        }
        #endregion

        #region Controller state management

        // UpdateDisplayedControllerState updates the displayed controller state based on the state of the controller.
        internal void UpdateDisplayedControllerState(CommandModel readResult)
        {
            // State is allowed to be null (it is read asynchronously) - in this case give up.
            if (readResult?.State == null)
            {
                State = ControllerViewState.Unknown;
                StateSubtext = "";
                return;
            }

            // Sets the controller state to manual run, if the controller is in some kind of manual run state.
            if (SetControllerStateManualRun(readResult))
            {
                return;
            }

            // Sets the controller state to system off, if the controller is in system off.
            if (SetControllerStateSystemOff(readResult))
            {
                return;
            }

            // Sets the controller state to suspended, if the controller is in some kind of suspended state.
            if (SetControllerStateSuspended(readResult))
            {
                return;
            }

            // Sets the controller state to running, if there is a station running.
            if (SetControllerStateRunning(readResult))
            {
                return;
            }

            // Sets that controller state to auto, if the controller isn't in any other state.
            if (SetControllerStateAuto(readResult))
            {
                return;
            }

            // Reached for controller states that none of the checks map, such as a suspended state
            // with no recognised cause.
            State = ControllerViewState.Unknown;
            StateSubtext = "";
        }

        // SetControllerStateAuto implements the logic for determining if the displayed state is simply auto.
        private bool SetControllerStateAuto(CommandModel readResult)
        {
            if (readResult.State.ControllerState == (int)ControllerState.Idle)
            {
                State = ControllerViewState.Auto;
                StateSubtext = "";
                return true;
            }

            return false;
        }

        // SetControllerStateRunning implements the logic for determining if the displayed sate is running.
        // Currently it does not set the station name to the current running station - this may be nice to have.
        private bool SetControllerStateRunning(CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;

            StateSubtext = string.Empty;

            // If the controller is in some kind of program watering mode, then program name
            // is set as the first part of the state subtext.
            Program program = null;
            bool caseImplyRunning = false;
            if (controllerState == ControllerState.ProgramARunning || controllerState == ControllerState.ProgramBRunning || controllerState == ControllerState.ProgramCRunning)
            {
                State = ControllerViewState.Running;
                caseImplyRunning = true;

                if (controllerState == ControllerState.ProgramARunning)
                {
                    StateSubtext = _nameHelper.GetProgramNameByIndex(0);
                    program = readResult.Program_A;
                }

                if (controllerState == ControllerState.ProgramBRunning)
                {
                    StateSubtext = _nameHelper.GetProgramNameByIndex(1);
                    program = readResult.Program_B;
                }

                if (controllerState == ControllerState.ProgramCRunning)
                {
                    StateSubtext = _nameHelper.GetProgramNameByIndex(2);
                    program = readResult.Program_C;
                }
            }

            StationState[] stationStates = readResult.StationStates();

            // Controller is not running, if all stations are not in state Running
            if (stationStates.All(x => x.State != 3))
            {
                // Controller still in soaking, if any of the stations is in state Soaking
                if (stationStates.Any(x => x.State == 4))
                {
                    State = ControllerViewState.Soaking;

                    // Find all the stations which are soaking and add their names to the string that we will show in the station string
                    var soakingStationNames = new List<string>();
                    for (var i = 0; i < stationStates.Length; i++)
                    {
                        if (stationStates[i].State == 4)
                        {
                            // Soak time shown is the station's configured soak value, not a
                            // countdown.
                            var station = _deviceStateManager.Current.Stations()[i];
                            var timeSuffix =
                                _translationService.Translate("TimeRemainingSuffix",
                                    _translationService.TranslateSecondsMultipleUnits(station.Soak, defaultTimeUnit: TimeUnits.Minutes));
                            soakingStationNames.Add(_nameHelper.GetStationNameByIndex(i) + timeSuffix);
                        }
                    }

                    if (!string.IsNullOrEmpty(StateSubtext) && soakingStationNames.Count > 0)
                    {
                        StateSubtext += ", ";
                    }

                    StateSubtext += string.Join(", ", soakingStationNames);

                    return true;
                }
            }

            for (var i = 0; i < stationStates.Length; i++)
            {
                StationState ss = stationStates[i];
                if (ss != null && ss.State == 3)
                {
                    // The first watering station found sets Running and clears any subtext; if a
                    // program state already set Running, the station name is appended after the
                    // program name with a comma.
                    if (State != ControllerViewState.Running)
                    {
                        State = ControllerViewState.Running;
                        StateSubtext = string.Empty;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(StateSubtext))
                        {
                            StateSubtext += ", ";
                        }
                    }

                    // If PMV, prepend that to the station name
                    var pmvEnabled = string.Empty;
                    if (readResult.Controller.PmvEnabled)
                    {
                        pmvEnabled = _translationService.Translate("PmvPrefix");
                    }

                    var timeSuffix = string.Empty;
                    // With a program running, the programmed run time for station i is shown,
                    // scaled by the seasonal adjustment and capped at 24 hours; without one, the
                    // station's polled remaining seconds are used.
                    int timeSeconds = program?.RunTime[i] ?? ss.Remaining;
                    if (timeSeconds > 0)
                    {
                        int seasonAdjustment = readResult.Controller.SeasonAdjust;
                        var timeToTranslate = CalculationService.ToCappedAdjustedTime((int)timeSeconds, seasonAdjustment, TimeSpan.FromHours(24));
                        timeSuffix = _translationService.Translate(
                            "TimeRemainingSuffix",
                            _translationService.TranslateSecondsMultipleUnits(timeToTranslate, defaultTimeUnit: TimeUnits.Minutes));
                    }

                    StateSubtext += pmvEnabled + _nameHelper.GetStationNameByIndex(i) + timeSuffix;

                    return true;
                }
            }

            // A program running state counts as Running even when no station is reported watering,
            // such as between stations.
            return caseImplyRunning;
        }

        // SetControllerStateSystemOff implements the logic for determining if the state is system off.
        private bool SetControllerStateSystemOff(CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;

            // "system off" is the user-friendly term (instead of default term "day off"
            if (controllerState == ControllerState.SystemOff || controllerState == ControllerState.ProgrammableOff)
            {
                State = ControllerViewState.SystemOff;

                // if controller is off, then set this and immediately return
                if (readResult.Controller.ControllerOff)
                {
                    StateSubtext = string.Empty;
                    return true;
                }

                // is the time remaining did not go over, set this and immediately return
                if (readResult.Controller.ProgrammableDaysOff - DateTime.Now.ToUnixTimestamp() > 0)
                {
                    // From xamluidesign.md:
                    // For example: System Off Remaining: 4 hours 30 minutes
                    StateSubtext = _translationService.Translate("Remaining",
                        _translationService.TranslateTimestampToDuration(readResult.Controller.ProgrammableDaysOff));
                    return true;
                }
            }

            return false;
        }

        // SetControllerStateSuspended implements the logic for if the controller is suspended
        private bool SetControllerStateSuspended(CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;
            if (CommandModelExtensions.IsControllerSuspended(readResult))
            {
                State = ControllerViewState.Suspended;

                // From xamluidesign.md:
                // Applies to: LCR
                // For example: Suspended by Rain and Soil Moisture Sensor
                if (CommandModelExtensions.IsRainClikTriggered(readResult) &&
                    CommandModelExtensions.IsSoilMoistureSensorTriggered(readResult))
                {
                    StateSubtext = _translationService.Translate("DashboardClikSensorsActive");
                    return true;
                }

                // From xamluidesign.md:
                // Applies to: LCC1, LCC2, LCR
                // For example: Suspended by RainClik sensor
                if (controllerState == ControllerState.RainOff)
                {
                    StateSubtext = _translationService.Translate("DashboardRainClikSensorActive");
                    return true;
                }

                // From xamluidesign.md:
                // Applies to: LCC1, LCC2
                // For example: Suspended by Soil Moisture
                if (CommandModelExtensions.IsSoilMoistureSensorTriggered(readResult))
                {
                    StateSubtext = _translationService.Translate("DashboardSoilMoistureSensorActive");
                    return true;
                }

                // flow-ignore: CommandModelExtensions.IsClikDelayActive is an extension method and thus not easily seen by the flow type checker, but it works - see for example BasePageViewModelBase.
                if (CommandModelExtensions.IsClikDelayActive(readResult))
                {
                    // From xamluidesign.md:
                    // Applies to: LCC1, LCC2, LCR
                    // For example: Cycle and Soak Moist... Remaining: 7 minutes
                    StateSubtext = _translationService.Translate("DashboardClikDelayActive");

                    int delaySeconds =
                        CalculationService.GetRemainingSecondsInClikDelay(readResult, DateTime.Now);

                    var delayTimeText =
                        _translationService.TranslateSecondsSingleUnit(delaySeconds,
                            roundUp: false);

                    StateSubtext += _translationService.Translate("TimeRemainingSuffix", _translationService.Translate("Remaining", delayTimeText));
                    return true;
                }
            }

            return false;
        }

        // SetControllerStateManualRun implements the logic for if the controller is manually running.
        private bool SetControllerStateManualRun(CommandModel readResult)
        {
            var controllerState = (ControllerState)readResult.State.ControllerState;
            if (controllerState == ControllerState.ManualStation ||
                controllerState == ControllerState.ManualRunAll ||
                controllerState == ControllerState.ManualProgramA ||
                controllerState == ControllerState.ManualProgramB ||
                controllerState == ControllerState.ManualProgramC)
            {
                var runningStation = readResult.StationStates().FirstOrDefault(ss => ss.State == 3);

                if (controllerState == ControllerState.ManualRunAll)
                {
                    StateSubtext = _translationService.Translate("RunningAll");
                    // The all-stations total is the requested per-station time times the station
                    // count. Example: 300 s and 4 stations give 1200 s.
                    var totalRemaining = ManualRunTimeSeconds * readResult.Controller.StationCount;
                    StateSubtext += _translationService.Translate(
                        "TimeRemainingSuffix",
                        _translationService.TranslateSecondsMultipleUnits(totalRemaining, defaultTimeUnit: TimeUnits.Minutes));
                }
                else
                {
                    if (controllerState == ControllerState.ManualProgramA)
                    {
                        StateSubtext = _translationService.Translate("ProgramALabel");
                        int programARunTime = CalculationService.GetProgramRunTimeInSeconds(readResult, 'A', true);
                        StateSubtext += _translationService.Translate("TimeRemainingSuffix",
                            _translationService.TranslateSecondsMultipleUnits(
                                programARunTime, defaultTimeUnit: TimeUnits.Minutes));
                    }
                    else if (controllerState == ControllerState.ManualProgramB)
                    {
                        StateSubtext = _translationService.Translate("ProgramBLabel");
                        int programBRunTime = CalculationService.GetProgramRunTimeInSeconds(readResult, 'B', true);
                        StateSubtext += _translationService.Translate("TimeRemainingSuffix",
                            _translationService.TranslateSecondsMultipleUnits(
                                programBRunTime, defaultTimeUnit: TimeUnits.Minutes));
                    }
                    else if (controllerState == ControllerState.ManualProgramC)
                    {
                        StateSubtext = _translationService.Translate("ProgramCLabel");
                        int programCRunTime = CalculationService.GetProgramRunTimeInSeconds(readResult, 'C', true);
                        StateSubtext += _translationService.Translate("TimeRemainingSuffix",
                            _translationService.TranslateSecondsMultipleUnits(
                                programCRunTime, defaultTimeUnit: TimeUnits.Minutes));
                    }
                    else if (runningStation != null) // Don't show a name if overlapping stations are watering
                    {
                        // Built from the station number read from the controller state.
                        Substate = AppResources.Station + runningStation.Number;

                        var pmvEnabled = string.Empty;
                        if (readResult.Controller.PmvEnabled)
                        {
                            pmvEnabled = _translationService.Translate("PmvPrefix");
                        }

                        StateSubtext = pmvEnabled + _nameHelper.GetStationNameByIndex(runningStation.Number - 1);
                    }

                    if (controllerState == ControllerState.ManualStation &&
                        runningStation?.Remaining > 0)
                    {
                        // A manual run started elsewhere leaves ManualRunTimeSeconds at zero, so
                        // the first polled remaining time is captured and then kept fixed instead
                        // of counting down.
                        if (ManualRunTimeSeconds == 0)
                        {
                            ManualRunTimeSeconds = runningStation.Remaining;
                        }

                        var timeRemainingText =
                            _translationService.TranslateSecondsMultipleUnits(
                                ManualRunTimeSeconds, defaultTimeUnit: TimeUnits.Minutes);

                        StateSubtext += _translationService.Translate(
                            "TimeRemainingSuffix",
                            timeRemainingText);
                    }
                }

                State = ControllerViewState.ManualRun;

                return true;
            }

            return false;
        }

        #endregion

        // ReadLogsAsync is the async command that completes when the user clicks the read logs button.
        private async Task ReadLogsAsync()
        {
            await NavigationService.PushAsync<LogsPageViewModel>(vm => vm.ShouldLoadLogs = true);
        }
    }
}
