/*
 * Shows one station for a manual run. On appearing it looks up the station's state, image and
 * name, and sets the run time from a duration handed in or from the device's default manual run
 * time. The run button and its command switch between start and stop according to whether the
 * station is running. Starting sends a manual station command for the whole seconds of the run
 * time and pops back. It passes the seconds to the dashboard, or to RunPageViewModel with
 * ShouldStart set to false. Setting the timer pushes the time picker with the current duration.
 */
using System;
using System.Linq;
using System.Windows.Input;
using NodeV2.Services;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.UserControls;
using Xamarin.Forms;
using NodeV2.Language;

namespace NodeV2.ViewModels.Dashboard
{
    public class StartStationPageViewModel : PageViewModelBase, ISelectedTimeForStation
    {
        private readonly IDataService _dataService;
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private string _selectedStation;
        private TimeSpan _selectedRunTime;
        private ImageSource _stationImagePath;
        private int _stationNumber;
        private string _stationName;
        private bool _isStopping;
        private StationStateType _stationState;
        private readonly NameHelper _nameHelper;

        public StartStationPageViewModel(INavigationService navigationService, IDialogService dialogService, IDataService dataService, IDeviceStateManager deviceStateManager, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _dataService = dataService;
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);

            Title = _translationService.Translate("ControllerViewStateManualRun");

            StartStationCommand = new Command(StartStation);
            StopStationCommand = new Command(StopStation);
            SetTimerCommand = new Command(async () => await SetTimer());
            CancelCommand = new Command(async () => await Cancel());

            HourAbbreviationLabel = translationService.Translate("TimePickerHourAbbreviationWithDivider");
            MinuteAbbreviationLabel = translationService.Translate("TimePickerMinuteAbbreviationWithDivider");
            SecondAbbreviationLabel = translationService.Translate("TimePickerSecondAbbreviation");
        }

        public string HourAbbreviationLabel { get; set; }

        public string MinuteAbbreviationLabel { get; set; }

        public string SecondAbbreviationLabel { get; set; }

        public string StartStationRuntimeText => _translationService.Translate("StartStationRuntimeText");

        public string StartStationPopupRunTimeLabel => _translationService.Translate("StartStationPopupRunTimeLabel");

        public string CancelLabel => _translationService.Translate("Cancel");
        public int? SelectedNumberOfSeconds { get; set; }

        public StationStateType StationState
        {
            get => _stationState;
            set
            {
                // RunCommand is raised along with the label and icon, so a button bound to it
                // switches between the start and stop commands whenever the state changes.
                SetProperty(ref _stationState, value);
                RaisePropertyChanged(nameof(IsStationRunning));
                RaisePropertyChanged(nameof(RunButtonLabel));
                RaisePropertyChanged(nameof(RunButtonIcon));
                RaisePropertyChanged(nameof(RunCommand));
            }
        }

        public bool IsStationRunning => StationState == StationStateType.Running;

        public string RunButtonLabel => _translationService.Translate(IsStationRunning ? "DashboardStopLabel" : "DashboardRunLabel");

        /// <summary>
        /// Embedded resource paths of the stop and play icons, chosen by the running state.
        /// </summary>
        public string RunButtonIcon => IsStationRunning ? "NodeV2.Resources.Drawable.md-stop.svg" : "NodeV2.Resources.Drawable.md-play-arrow.svg";

        public ICommand RunCommand => IsStationRunning ? StopStationCommand : StartStationCommand;

        public bool IsStopping
        {
            get => _isStopping;
            set => SetProperty(ref _isStopping, value);
        }

        public int StationNumber
        {
            get => _stationNumber;
            set => SetProperty(ref _stationNumber, value);
        }

        public string SelectedStation
        {
            get => _selectedStation;
            set => SetProperty(ref _selectedStation, value);
        }

        public TimeSpan SelectedRunTime
        {
            get => _selectedRunTime;
            set => SetProperty(ref _selectedRunTime, value);
        }

        public ImageSource StationImagePath
        {
            get => _stationImagePath;
            set => SetProperty(ref _stationImagePath, value);
        }

        public string StationName
        {
            get => _stationName;
            set => SetProperty(ref _stationName, value);
        }

        public Type ReturnType { get; set; }

        public ICommand StartStationCommand { get; set; }

        public ICommand StopStationCommand { get; set; }

        public ICommand SetTimerCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        private async void StartStation()
        {
            // A zero run time sends nothing. The cast drops fractions, so 90.7 seconds becomes 90.
            if (SelectedRunTime > TimeSpan.Zero)
            {
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ManualStation(StationNumber, (int)SelectedRunTime.TotalSeconds)), _deviceStateManager.Connection?.Device);
            }

            // With a zero run time, every branch below reduces to a plain pop back.
            if (ReturnType == typeof(DashboardPageViewModel) && SelectedRunTime > TimeSpan.Zero)
            {
                await NavigationService.PopAsync<DashboardPageViewModel>(vm =>
                {
                    vm.ManualRunTimeSeconds = (int)SelectedRunTime.TotalSeconds;
                });
            }
            else if (ReturnType == typeof(RunPageViewModel) && SelectedRunTime > TimeSpan.Zero)
            {
                await NavigationService.PopAsync<RunPageViewModel>(vm =>
                {
                    // RunPageViewModel is told to continue on to the dashboard and not to start
                    // the run itself, because the command was already sent above. Its
                    // NavigatedToAsync then pops to the dashboard with these seconds.
                    vm.ReturnType = typeof(DashboardPageViewModel);
                    vm.ShouldStart = false;
                    vm.StationNumber = StationNumber;
                    vm.SelectedNumberOfSeconds = (int)SelectedRunTime.TotalSeconds;
                });
            }
            else
            {
                await NavigationService.PopAsync();
            }
        }

        private async void StopStation()
        {
            // Stops through the device command and then closes the page, whatever the return type.
            await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.Stop()), _deviceStateManager.Connection?.Device);

            await NavigationService.PopAsync();
        }

        private async System.Threading.Tasks.Task SetTimer()
        {
            await NavigationService.PushAsync<StartStationTimePickerPageViewModel>(vm =>
            {
                vm.ReturnType = GetType();
                vm.StationNumber = StationNumber;
                // The picker opens at the duration handed to this page, or at zero when there is
                // none.
                vm.SelectedTimeSpan = SelectedNumberOfSeconds.HasValue ? TimeSpan.FromSeconds(SelectedNumberOfSeconds.Value) : TimeSpan.Zero;
                vm.IsManualRun = false;
            });

            // Cleared after the push, so the next NavigatedToAsync uses a duration if one has been
            // set on this page, or the device default otherwise.
            SelectedNumberOfSeconds = null;
        }

        public override async System.Threading.Tasks.Task NavigatedToAsync()
        {
            SelectedStation = _translationService.Translate("StationAndNumber", StationNumber);

            var stationStates = _deviceStateManager.Current.StationStates().ToArray();
            // Station numbers are 1-based. StationNumber 0, or a number past the last state,
            // returns here and leaves the state, image, name and run time unchanged.
            var index = StationNumber - 1;
            if (index >= stationStates.Count() || index < 0)
            {
                return;
            }

            // The state array is indexed in the same order as the station numbers, so station 3
            // reads element 2.
            StationState = (StationStateType) stationStates[StationNumber - 1].State;

            StationImagePath = await this.GetStationImageSource(StationNumber, _deviceStateManager, _dataService);

            StationName = _nameHelper.GetStationNameByIndex(index);

            // When the page appears without a chosen duration, the run time is the device's default
            // manual run time.
            SelectedNumberOfSeconds = SelectedNumberOfSeconds ?? CalculationService.GetDefaultManualStationRunTimeInSeconds(_deviceStateManager.Current);
            // Converts the seconds to the TimeSpan shown and used by StartStation; for example,
            // 300 becomes 5 minutes.
            SelectedRunTime = TimeSpan.FromSeconds(SelectedNumberOfSeconds.Value);
        }

        private async System.Threading.Tasks.Task Cancel()
        {
            await NavigationService.PopAsync();
        }
    }
}
