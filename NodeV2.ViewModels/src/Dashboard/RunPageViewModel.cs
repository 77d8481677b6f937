/*
 * Drives the manual run page. The user picks one of three programs or a station, where 0 means all
 * stations, and every pick first clears all flags so only one stays selected. Picking a station
 * pushes either a time picker (for run all) or the single-station page. Those pages come back here
 * by setting StationNumber, SelectedNumberOfSeconds, ReturnType and ShouldStart on this instance.
 * When the page reappears with a positive duration, NavigatedToAsync sends the matching manual run
 * if ShouldStart allows it and pops back, carrying the run time to the dashboard when ReturnType
 * asks for that. Start sends the chosen program instead.
 */
using System;
using System.Windows.Input;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.UserControls;
using NodeV2.Language;
using NodeV2.ViewModels.Interfaces;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Dashboard
{
    public class RunPageViewModel : PageViewModelBase, ISelectedTimeForStation
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private readonly NameHelper _nameHelper;
        private bool _programASelected;
        private bool _programBSelected;
        private bool _programCSelected;
        private bool _station1Selected;
        private bool _station2Selected;
        private bool _station3Selected;
        private bool _station4Selected;
        /// <summary>
        /// Selection flag for station 0, the run-all choice.
        /// </summary>
        private bool _runAllSelected;
        private int _stationCount;

        public RunPageViewModel(INavigationService navigationService, IDialogService dialogService, IDeviceStateManager deviceStateManager, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);

            SelectProgramCommand = new Command<object>(SelectProgram);
            SelectStationCommand = new Command<object>(SelectStation);
            StartCommand = new Command(Start);

            ShouldStart = true;

            Title = _translationService.Translate("RunPageTitle");
        }

        /// <summary>
        /// Set by the page that pops back to this one. The value DashboardPageViewModel makes
        /// NavigatedToAsync pop on to the dashboard and hand it the run time.
        /// </summary>
        public Type ReturnType { get; set; }

        public ICommand SelectProgramCommand { get; }

        public ICommand SelectStationCommand { get; }

        public ICommand StartCommand { get; }

        /// <summary>
        /// Station number handed back by a child page for the run to send, where 0 means all
        /// stations.
        /// </summary>
        public int StationNumber { get; set; }

        /// <summary>
        /// Duration in seconds handed back by a child page. When it is null or zero,
        /// NavigatedToAsync only refreshes StationCount.
        /// </summary>
        public int? SelectedNumberOfSeconds { get; set; }

        /// <summary>
        /// Starts as true and is set back to true at the end of each full NavigatedToAsync.
        /// StartStationPageViewModel sets it to false because it has already sent the run, so the
        /// command is not sent twice.
        /// </summary>
        public bool ShouldStart { get; set; }

        public string ProgramsSectionHeader => _translationService.Translate("RunTimeProgramsSectionHeader");

        public string ProgramALabel => _nameHelper.GetProgramNameByIndex(0);

        public string ProgramBLabel => _nameHelper.GetProgramNameByIndex(1);

        public string ProgramCLabel => _nameHelper.GetProgramNameByIndex(2);

        public string StationsSectionHeader => _translationService.Translate("RunTimeStationsSectionHeader");

        public string Station1Label => _nameHelper.GetStationNameByIndex(0);

        public string Station2Label => _nameHelper.GetStationNameByIndex(1);

        public string Station3Label => _nameHelper.GetStationNameByIndex(2);

        public string Station4Label => _nameHelper.GetStationNameByIndex(3);

        /// <summary>
        /// Reads Current.Controller on every access, so a device state with a controller must be
        /// loaded whenever the view asks for it.
        /// </summary>
        public bool IsNotPmv => !_deviceStateManager.Current.Controller.PmvEnabled;

        public string RunAllLabel => _translationService.Translate("RunPageRunAllLabel");

        public string StartLabel => _translationService.Translate("Start");

        public bool IsProgramSelected => ProgramASelected || ProgramBSelected || ProgramCSelected;

        public bool ProgramASelected
        {
            get => _programASelected;
            set
            {
                SetProperty(ref _programASelected, value);
                // Each program setter raises this as well, so a view bound to IsProgramSelected
                // updates whenever any one of the three program flags changes.
                RaisePropertyChanged(nameof(IsProgramSelected));
            }
        }

        public bool ProgramBSelected
        {
            get => _programBSelected;
            set
            {
                SetProperty(ref _programBSelected, value);
                RaisePropertyChanged(nameof(IsProgramSelected));
            }
        }

        public bool ProgramCSelected
        {
            get => _programCSelected;
            set
            {
                SetProperty(ref _programCSelected, value);
                RaisePropertyChanged(nameof(IsProgramSelected));
            }
        }

        public bool Station1Selected
        {
            get => _station1Selected;
            set => SetProperty(ref _station1Selected, value);
        }

        public bool Station2Selected
        {
            get => _station2Selected;
            set => SetProperty(ref _station2Selected, value);
        }

        public bool Station3Selected
        {
            get => _station3Selected;
            set => SetProperty(ref _station3Selected, value);
        }

        public bool Station4Selected
        {
            get => _station4Selected;
            set => SetProperty(ref _station4Selected, value);
        }

        public bool IsRunAllSelected
        {
            get => _runAllSelected;
            set => SetProperty(ref _runAllSelected, value);
        }

        public string SelectedProgram { get; set; }

        public int SelectedStation { get; set; }

        public int StationCount
        {
            get => _stationCount;
            set => SetProperty(ref _stationCount, value);
        }

        private async void SelectStation(object stationNumber)
        {
            // The command parameter is parsed from its string form, for example "2" becomes 2; a
            // non-numeric value throws in int.Parse.
            var stationNo = int.Parse(stationNumber.ToString());
            SetSelectedStation(stationNo);

            // Run all opens the time picker directly, prefilled with the device's default manual
            // station run time. A single station instead opens its own page, which handles the
            // duration itself.
            if (stationNo == 0)
            {
                await NavigationService.PushAsync<StartStationTimePickerPageViewModel>(vm =>
                {
                    vm.ReturnType = GetType();
                    vm.StationNumber = stationNo;
                    vm.SelectedTimeSpan = TimeSpan.FromSeconds(CalculationService.GetDefaultManualStationRunTimeInSeconds(_deviceStateManager.Current));
                    vm.IsManualRun = true;
                });
            }
            else
            {
                await NavigationService.PushAsync<StartStationPageViewModel>(vm =>
                {
                    vm.ReturnType = GetType();
                    vm.StationNumber = stationNo;
                });
            }
        }

        private void SetSelectedStation(int stationNumber)
        {
            // All flags are cleared before the switch, so a value outside 0 to 4 (for example 5)
            // throws with nothing left selected.
            ClearAllSelections();

            switch (stationNumber)
            {
                case 0:
                    IsRunAllSelected = true;
                    break;
                case 1:
                    Station1Selected = true;
                    break;
                case 2:
                    Station2Selected = true;
                    break;
                case 3:
                    Station3Selected = true;
                    break;
                case 4:
                    Station4Selected = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(stationNumber), stationNumber, null);
            }

            // Recorded only after a valid case has been matched.
            SelectedStation = stationNumber;
        }

        private void SelectProgram(object program)
        {
            // The parameter must be a string, because this direct cast throws for any other type.
            var programType = (string)program;
            SetSelectedProgram(programType);
        }

        private void SetSelectedProgram(string programType)
        {
            ClearAllSelections();

            // Matches the Commands.ManualPrograms constants, and any other string throws after the
            // selections are cleared.
            switch (programType)
            {
                case Commands.ManualPrograms.A:
                    ProgramASelected = true;
                    break;
                case Commands.ManualPrograms.B:
                    ProgramBSelected = true;
                    break;
                case Commands.ManualPrograms.C:
                    ProgramCSelected = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(programType), programType, null);
            }

            SelectedProgram = programType;
        }

        /// <summary>
        /// Clears programs and stations together, so the whole page holds one selection at a time;
        /// each setter raises its own change notification.
        /// </summary>
        private void ClearAllSelections()
        {
            ProgramASelected = false;
            ProgramBSelected = false;
            ProgramCSelected = false;

            Station1Selected = false;
            Station2Selected = false;
            Station3Selected = false;
            Station4Selected = false;

            IsRunAllSelected = false;
        }

        /// <summary>
        /// Sends whatever program was chosen last and then closes the page. SelectedProgram stays
        /// null if no program was picked.
        /// </summary>
        private async void Start()
        {
            await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ManualProgram(SelectedProgram)), _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync();
        }

        public override async System.Threading.Tasks.Task NavigatedToAsync()
        {
            // Without a loaded controller the method returns at once and also skips the
            // ShouldStart reset at the end.
            if (_deviceStateManager == null || _deviceStateManager.Current == null || _deviceStateManager.Current.Controller == null)
            {
                return;
            }

            StationCount = _deviceStateManager.Current.Controller.StationCount;

            // Only a positive duration leads to a run. For example, a child page that returns 300
            // with StationNumber 2 sends ManualStation(2, 300), while StationNumber 0 sends
            // ManualRunAll(300).
            if (SelectedNumberOfSeconds != null && SelectedNumberOfSeconds > 0)
            {
                if (ShouldStart)
                {
                    if (StationNumber == 0)
                    {
                        await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ManualRunAll(SelectedNumberOfSeconds.Value)), _deviceStateManager.Connection?.Device);
                    }
                    else
                    {
                        await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ManualStation(StationNumber, SelectedNumberOfSeconds.Value)), _deviceStateManager.Connection?.Device);
                    }
                }

                // Returning to the dashboard hands it the seconds for its manual run time; for any
                // other ReturnType this page simply pops.
                if (ReturnType == typeof(DashboardPageViewModel) && SelectedNumberOfSeconds != null)
                {
                    await NavigationService.PopAsync<DashboardPageViewModel>(vm =>
                    {
                        vm.ManualRunTimeSeconds = SelectedNumberOfSeconds.Value;
                    });
                }
                else
                {
                    await NavigationService.PopAsync();
                }
            }

            // Reset so that the next return from a child page starts the run unless that page sets
            // it to false again.
            ShouldStart = true;
        }
    }
}
