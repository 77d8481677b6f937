/*
 * Fills a schedule screen for the connected irrigation controller with data and opens the pages
 * that edit it. Navigating to the page reads the controller snapshot held by the device state
 * manager. It sets the heading, battery, seasonal adjust and sensor texts, then loads the selected
 * program's watering time, next start, water days, run times and start times. The program shown is
 * set by the single-character SelectedProgramCode, which segment changes derive from a zero-based
 * index. Each edit command pushes another page view model and hands it that code, and the info
 * command re-reads the controller before showing its last settings change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using NodeV2.Language;
using NodeV2.Language.Resources;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Enums;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Services;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Schedule
{
    /// <summary>
    /// Implements ISetResultValue&lt;string&gt; so a page it opened can hand back a schedule name
    /// through SetResultValue.
    /// </summary>
    public class SchedulePageViewModel : CustomContentPageViewModelBase, ISetResultValue<string>
    {
        readonly ITranslationService _translationService;
        readonly IDeviceStateManager _deviceStateManager;
        readonly IDeviceInfoService _deviceInfoService;
        readonly IDataService _dataService;
        readonly ICopyProgramService _copyProgramService;
        readonly IDialogService _dialogService;
        string _weeklyWateringTime;
        int _seasonalAdjust;
        string _programWateringTime;
        string _rainSensorText;
        string _soilSensorText;
        string _waterDayType;
        string _waterDayTypeDetail;
        string _waterDayTypeSummary;
        string _nextStartTimeDate;
        string _nextStartTimeTime;
        string _programALabel;
        string _programBLabel;
        string _programCLabel;
        /// <summary>
        /// Starts at 'A', so the first program is shown until a segment change or another page sets
        /// a different code.
        /// </summary>
        char _selectedProgramCode = 'A';
        readonly NameHelper _nameHelper;
        string _startTimesCount;
        bool _isToastVisible;
        string _lastEditDate;
        string _lastSyncDate;

        public SchedulePageViewModel(INavigationService navigationService,
                                     IDialogService dialogService,
                                     ITranslationService translationService,
                                     IDeviceStateManager deviceStateManager,
                                     IDeviceInfoService deviceInfoService,
                                     IDataService dataService,
                                     ICopyProgramService copyProgramService)
            : base(navigationService, dialogService, deviceStateManager, translationService)
        {
            // Writes the type name and this instance's hash code to the trace output, so each
            // created view model can be told apart.
            Trace.WriteLine($"{nameof(SchedulePageViewModel)} {GetHashCode()}");

            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _deviceInfoService = deviceInfoService;
            _dataService = dataService;
            _copyProgramService = copyProgramService;
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);
            _dialogService = dialogService;

            StartTimes = new ObservableCollection<StationOperationTime>();
            StationRunTimes = new ObservableCollection<StationOperationTime>();

            Title = _translationService.Translate(nameof(AppResources.SchedulePageTitle));

            // Shown as 100 until LoadControllerDataAsync replaces it with the controller's own
            // seasonal adjust.
            SeasonalAdjust = 100;

            WaterDaysEditCommand = new Command(async () => await WaterDaysEditAsync());

            StartTimeEditCommand = new Command(async () => await StartTimeEditAsync());

            RunTimeEditCommand = new Command(async () => await RunTimeEditAsync());

            NavigateToSettingsCommand = new Command(async () => await NavigateToSettingsAsync());

            NavigateToSeasonalAdjustCommand = new Command(async () => await NavigateToSeasonalAdjustAsync());

            // The segmented control passes a zero-based index, which OnProgramChanged turns into a
            // program letter.
            ProgramChangedCommand = new Command<int>(i => OnProgramChanged(i));

            DisplayLastEditedToastCommand = new Command(async () => await DisplayLastEditedToastAsync());

            // Default translated program labels, which LoadProgramNames later replaces with the
            // names from NameHelper once controller data is loaded.
            ProgramALabel = _translationService.Translate(nameof(AppResources.ProgramALabel));
            ProgramBLabel = _translationService.Translate(nameof(AppResources.ProgramBLabel));
            ProgramCLabel = _translationService.Translate(nameof(AppResources.ProgramCLabel));
        }

        public char SelectedProgramCode
        {
            get => _selectedProgramCode;
            set
            {
                SetProperty(ref _selectedProgramCode, value);
                // SelectedProgramIndex is computed from this code and has no setter of its own, so
                // its change must be raised here for bindings to update.
                RaisePropertyChanged(nameof(SelectedProgramIndex));
            }
        }

        /// <summary>
        /// Maps the letter to a zero-based position by subtracting 'A': 'A' gives 0 and 'C' gives
        /// 2.
        /// </summary>
        public int SelectedProgramIndex => SelectedProgramCode - 'A';

        public string WaterDayTypeDetail
        {
            get => _waterDayTypeDetail;
            set => SetProperty(ref _waterDayTypeDetail, value);
        }

        public string WaterDayTypeSummary
        {
            get => _waterDayTypeSummary;
            set => SetProperty(ref _waterDayTypeSummary, value);
        }

        public string WeeklyWateringTime
        {
            get => _weeklyWateringTime;
            set => SetProperty(ref _weeklyWateringTime, value);
        }

        public int SeasonalAdjust
        {
            get => _seasonalAdjust;
            set => SetProperty(ref _seasonalAdjust, value);
        }

        public string ProgramWateringTime
        {
            get => _programWateringTime;
            set => SetProperty(ref _programWateringTime, value);
        }

        public string NextStartTimeDate
        {
            get => _nextStartTimeDate;
            set => SetProperty(ref _nextStartTimeDate, value);
        }

        public string NextStartTimeTime
        {
            get => _nextStartTimeTime;
            set => SetProperty(ref _nextStartTimeTime, value);
        }

        public string WaterDayType
        {
            get => _waterDayType;
            set => SetProperty(ref _waterDayType, value);
        }

        public string RainSensorText
        {
            get => _rainSensorText;
            set => SetProperty(ref _rainSensorText, value);
        }

        public string SoilSensorText
        {
            get => _soilSensorText;
            set => SetProperty(ref _soilSensorText, value);
        }

        public string ProgramALabel
        {
            get => _programALabel;
            set => SetProperty(ref _programALabel, value);
        }

        public string ProgramBLabel
        {
            get => _programBLabel;
            set => SetProperty(ref _programBLabel, value);
        }

        public string ProgramCLabel
        {
            get => _programCLabel;
            set => SetProperty(ref _programCLabel, value);
        }

        public string StartTimesCount
        {
            get => _startTimesCount;
            set => SetProperty(ref _startTimesCount, value);
        }

        public bool IsLastEditedToastVisible
        {
            get => _isToastVisible;
            set => SetProperty(ref _isToastVisible, value);
        }

        public string LastEditDate
        {
            get => _lastEditDate;
            set => SetProperty(ref _lastEditDate, value);
        }

        public string LastSyncDate
        {
            get => _lastSyncDate;
            set => SetProperty(ref _lastSyncDate, value);
        }

        public string WeeklyWateringTimeLabel => _translationService.Translate(nameof(AppResources.SchedulePageWeeklyWateringTimeLabel));

        public string SeasonalAdjustLabel => _translationService.Translate(nameof(AppResources.SchedulePageSeasonalAdjustLabel));

        public string TodaysWateringTimeLabel => _translationService.Translate(nameof(AppResources.SchedulePageTodaysWateringTimeLabel));

        public string ProgramWateringTimeLabel => _translationService.Translate(nameof(AppResources.SchedulePageProgramWateringTimeLabel));

        public string NextStartTimeLabel => _translationService.Translate(nameof(AppResources.SchedulePageNextStartTimeLabel));

        public string EnabledSensorsLabel => _translationService.Translate(nameof(AppResources.SchedulePageEnabledLabel));

        public string RunTimesLabel => _translationService.Translate(nameof(AppResources.SchedulePageRunTimesLabel));

        public string StartTimesLabel => _translationService.Translate(nameof(AppResources.SchedulePageStartTimesLabel));

        public string AddStartTimeButtonLabel => _translationService.Translate(nameof(AppResources.SchedulePageAddStartTimeButtonLabel));

        public string WaterDaysLabel => _translationService.Translate(nameof(AppResources.SchedulePageWaterDaysLabel));

        public string OthersLabel => _translationService.Translate(nameof(AppResources.SchedulePageOthersLabel));

        public string ControllersLabel => _translationService.Translate(nameof(AppResources.SchedulePageControllersLabel));

        public string RainSensorLabel => _translationService.Translate(nameof(AppResources.SchedulePageRainSensorLabel));

        public string SoilSensorLabel => _translationService.Translate(nameof(AppResources.SchedulePageSoilSensorLabel));

        public string EnabledLabel => _translationService.Translate(nameof(AppResources.SchedulePageEnabledLabel));

        public string DisabledLabel => _translationService.Translate(nameof(AppResources.SchedulePageDisabledLabel));

        public string SaveScheduleButtonText => _translationService.Translate(nameof(AppResources.SaveScheduleButton));

        public string ScheduleInfoButtonText => _translationService.Translate(nameof(AppResources.ScheduleInfoButton));

        public ObservableCollection<StationOperationTime> StationRunTimes { get; set; }

        public ObservableCollection<StationOperationTime> StartTimes { get; set; }

        public Command ProgramChangedCommand { get; }

        public Command WaterDaysEditCommand { get; }

        public Command StartTimeEditCommand { get; }

        public Command RunTimeEditCommand { get; }

        public Command NavigateToSettingsCommand { get; }

        public Command NavigateToSeasonalAdjustCommand { get; }

        public Command DisplayLastEditedToastCommand { get; }

        /// <summary>
        /// Each read of this property builds a new Command around SaveControllerData.
        /// </summary>
        public Command SaveControllerDataCommand => new Command(SaveControllerData);

        public Command NavigateToSchedulesCommand => new Command(async () => await NavigateToSchedules());

        async Task NavigateToSchedules()
        {
            // The initializer sets ShowImportButtons to true on the pushed view model before the
            // schedules page is shown.
            await NavigationService.PushAsync<SchedulesPageViewModel>(p => p.ShowImportButtons = true);
        }

        public string ScheduleName { get; set; }

        public void SetResultValue(string scheduleName)
        {
            // Stores the name handed back by another page; nothing else in this class reads it.
            ScheduleName = scheduleName;
        }

        /// <summary>
        /// Pushes the save popup only when the copy program service reports there is room for
        /// another saved schedule; otherwise it shows the limit-reached alert, passing the resource
        /// key names as title, message and button.
        /// </summary>
        async void SaveControllerData()
        {
            if (await _copyProgramService.CanAddSchedule())
            {
                await NavigationService.PushModalAsync<SaveSchedulePopupViewModel>();
            }
            else
            {
                await _dialogService.ShowAlertAsync(nameof(AppResources.SavedScheduleLimitReachedTitle),
                                                    nameof(AppResources.SavedScheduleLimitReachedMessage),
                                                    nameof(AppResources.ClikDelayOffDismiss));
            }
        }

        async Task StartTimeEditAsync()
        {
            // Hands over both the letter and the program object read from the current controller
            // snapshot, so the edit page starts from the same data this page shows.
            await NavigationService.PushAsync<StartTimesEditPageViewModel>(vm =>
            {
                vm.SelectedProgramCode = SelectedProgramCode;
                vm.SelectedProgram = _deviceStateManager.Current.GetProgram(SelectedProgramCode);
            });
        }

        async Task RunTimeEditAsync()
        {
            await NavigationService.PushAsync<RunTimesEditPageViewModel>(vm =>
            {
                vm.SelectedProgramCode = SelectedProgramCode;
                vm.SelectedProgram = _deviceStateManager.Current.GetProgram(SelectedProgramCode);
            });
        }

        public override async Task NavigatedToAsync()
        {
            // With no current controller snapshot the page is flagged as disconnected and returns
            // before loading anything or calling the base method.
            IsDisconnected = _deviceStateManager.Current == null;

            if (IsDisconnected)
            {
                return;
            }

            // Controller data must load first, because LoadProgramData later formats run times
            // with the SeasonalAdjust value that this call sets.
            await LoadControllerDataAsync();

            // Clamps the letter's offset into 0..2. For example, 'A' gives 0 and 'D' gives 3,
            // which becomes 2. Passing true keeps the current SelectedProgramCode and only reloads
            // that program's data.
            var programIndex = Math.Min(Math.Max(SelectedProgramCode - 'A', 0), 2);
            OnProgramChanged(programIndex, true);

            await base.NavigatedToAsync();
        }

        async Task NavigateToSettingsAsync()
        {
            await NavigationService.PushAsync<SettingsPageViewModel>();
        }

        async Task NavigateToSeasonalAdjustAsync()
        {
            await NavigationService.PushAsync<SeasonalAdjustPageViewModel>();
        }

        internal async Task DisplayLastEditedToastAsync()
        {
            // Re-reads the controller record from the device with a 45-second timeout before
            // SettingsChangeDate is read, so the date reflects what the device now holds.
            await CallDeviceAsync(async () => await _deviceStateManager
                                       .ReadPartAsync<ControllerWrapper>(Commands.ReadController, TimeSpan.FromSeconds(45)),
                                  _deviceStateManager.Connection.Device);

            // SettingsChangeDate is held as a Unix timestamp and converted to a DateTime before it
            // is formatted.
            var lastUpdateDate = _deviceStateManager.Current.Controller.SettingsChangeDate.UnixTimestampToDateTime();
            
            // Controllers whose version IsLocalVersionOutdated reports as older than "0.87" get
            // the firmware update title instead of an edit date.
            bool isBelowCurrentFirmware = VersionComparisonService.IsLocalVersionOutdated(_deviceStateManager.Current.Controller.Version, "0.87");

            // The date uses the "ddd, MMM d, yyyy" pattern, and the time follows the device's 12-
            // or 24-hour clock setting.
            LastEditDate = !isBelowCurrentFirmware ? _translationService.Translate(nameof(AppResources.SchedulePageLastEditedDate), lastUpdateDate.ToString("ddd, MMM d, yyyy"), _translationService.TranslateTime(lastUpdateDate, _deviceInfoService.Is24HourClock)) : _translationService.Translate(nameof(AppResources.FirmwareUpdateTitle));
            // The dialog body is the edit text, a blank line, then LastSyncDate, under the
            // schedule info title with a single OK button.
            await _dialogService.ShowBasicDialogInternalAsync(_translationService.Translate(nameof(AppResources.ScheduleInfoButton)), LastEditDate + "\n\n" + LastSyncDate, _translationService.Translate(nameof(AppResources.Ok)), null);
        }

        async Task WaterDaysEditAsync()
        {
            // Only the program letter is passed; the water days page gets no program object.
            await NavigationService.PushAsync<WaterDaysPageViewModel>(vm =>
            {
                vm.SelectedProgramCode = SelectedProgramCode;
            });
        }

        void LoadProgramNames()
        {
            // Indices 0, 1 and 2 map to the three segment labels in order.
            ProgramALabel = _nameHelper.GetProgramNameByIndex(0);
            ProgramBLabel = _nameHelper.GetProgramNameByIndex(1);
            ProgramCLabel = _nameHelper.GetProgramNameByIndex(2);
        }

        public override bool NavigatedFrom()
        {
            return base.NavigatedFrom();
        }

        /// <summary>
        /// Does nothing when no controller is loaded. Otherwise, unless isProgramCodeSet is true,
        /// it turns the segment index into a letter by adding it to 'A', so index 1 gives 'B', and
        /// then reloads that program.
        /// </summary>
        void OnProgramChanged(int segmentIndex, bool isProgramCodeSet = false)
        {
            if (_deviceStateManager.Current == null)
            {
                return;
            }

            if (!isProgramCodeSet)
            {
                const char firstProgramCode = 'A';
                SelectedProgramCode = (char)(Convert.ToUInt16(firstProgramCode) + segmentIndex);
            }
            
            LoadProgramData();
        }
        
        void LoadProgramData()
        {
            // The program is looked up by letter in the current controller snapshot, which the
            // callers have already checked is not null.
            var programData = _deviceStateManager.Current.GetProgram(SelectedProgramCode);

            var programWateringTime = CalculationService.CalculateProgramDailyWateringTime(_deviceStateManager.Current, SelectedProgramCode, false);
            // Caps the daily total at 86400 seconds, one full day. For example, 90000 computed
            // seconds is shown as 86400.
            int capped = Math.Min(programWateringTime, 86400);

            // The time is formatted in hours and smaller units, limited to 3 units.
            ProgramWateringTime = _translationService.TranslateSecondsMultipleUnits(capped, TimeUnits.Hours, true, 3);

            var nextStartTime = CalculationService.CalculateNextStartTime(_deviceStateManager.Current, SelectedProgramCode, DateTime.Now, false);
 
            // DateTime.MaxValue is the value that means no upcoming start, so placeholder date and
            // time texts are shown instead of a formatted date.
            if (nextStartTime == DateTime.MaxValue)
            {
                NextStartTimeDate = _translationService.Translate(nameof(AppResources.StartTimePlaceholderDate));
                NextStartTimeTime = _translationService.Translate(nameof(AppResources.StartTimePlaceholderTime));
            }
            else
            {
                NextStartTimeDate = _translationService.TranslateDateLong(nextStartTime);
                NextStartTimeTime = _translationService.TranslateTime(nextStartTime, _deviceInfoService.Is24HourClock);
            }

            LoadWeeklyWateringTime();
            
            // The raw ScheduleType number is cast to WaterScheduleType. A value with no matching
            // case makes the summary and detail methods throw ArgumentOutOfRangeException.
            WaterDayType = GetWaterDayType((WaterScheduleType)programData.ScheduleType);
            WaterDayTypeDetail = GetWaterDaysTypeDetail((WaterScheduleType)programData.ScheduleType,
                                                  programData.ScheduleDays, programData.IntervalDayCount);
            WaterDayTypeSummary = GetWaterDaysTypeSummary((WaterScheduleType)programData.ScheduleType,
                                                    programData.ScheduleDays);


            // Both lists are cleared and rebuilt from programData on every program change.
            LoadRunTimes(programData); 
            LoadStartTimes(programData); 
        }

        string GetWaterDayType(WaterScheduleType dayType)
        {
            // The resource key is built from the enum name. For example, Interval gives the key
            // "WaterScheduleTypeInterval".
            return _translationService.Translate($"WaterScheduleType{dayType}");
        }

        async Task LoadControllerDataAsync()
        {
            var readResult = _deviceStateManager.Current;
            if (readResult == null)
            {
                return;
            }

            Heading = readResult.Controller.Name;
            SubHeading = _deviceStateManager.Connection.Device.Location;

            // When the connection's device has no location, it falls back to the stored record for
            // the same device id. SubHeading stays null if that record is not found.
            if (string.IsNullOrWhiteSpace(SubHeading))
            {
                var deviceId = _deviceStateManager.Connection.Device.DeviceId;
                var device = await _dataService.GetConnectedDeviceAsync(deviceId);
                SubHeading = device?.Location;
            }

            // Shows 0 percent when the controller snapshot has no sensor data.
            BatteryPercentage = _translationService.Translate(nameof(AppResources.Percentage), readResult.Sensor?.Battery ?? 0);
            SeasonalAdjust = readResult.GetSeasonalAdjust();
            // The label and the enabled or disabled word are joined with no separator between
            // them.
            RainSensorText = readResult.Controller.ClickSensorEnabled ? RainSensorLabel + EnabledLabel : RainSensorLabel + DisabledLabel;
            SoilSensorText = readResult.Controller.SoilSensorEnabled ? SoilSensorLabel + EnabledLabel : SoilSensorLabel + DisabledLabel;
            
            LoadProgramNames();
        }

        void LoadWeeklyWateringTime()
        {
            // Covers every program of the controller, not just the selected one, so this value
            // does not change when the segment changes.
            var weeklyWateringTimeInSeconds = CalculationService.GetCappedAdjustedWeeklyTimeInSeconds(_deviceStateManager.Current, false);

            WeeklyWateringTime = _translationService.TranslateSecondsMultipleUnits(weeklyWateringTimeInSeconds, TimeUnits.Hours, true, 3);
        }

        void LoadStartTimes(Program programData)
        {
            string prefix = _translationService.Translate(nameof(AppResources.StartTimeText));

            // Drops placeholder entries and sorts the rest in ascending order. Values are minutes
            // after midnight; for example, [390, placeholder, 60] becomes [60, 390], shown as
            // start times 1 and 2 at 1:00 and 6:30.
            var times = programData.StartTimes?
                                   .Where(x => x != CalculationService.StartTimePlaceholder)
                                   .OrderBy(x => x)
                                   .ToArray();

            // A program with no start time array gives an empty list instead of a null reference.
            times = times ?? new int[0];

            StartTimes.Clear();

            for (int i = 0; i < times.Length; i++)
            {
                StartTimes.Add(new StationOperationTime
                {
                    Name = $"{prefix} {i + 1}",
                    Time = _translationService.TranslateTime(TimeSpan.FromMinutes(times[i]), _deviceInfoService.Is24HourClock),
                });
            }

            // Passes the number of real start times and the raw array length, including
            // placeholders. In the example above these are 2 and 3. The length is null when the
            // array is null.
            StartTimesCount = _translationService.Translate(nameof(AppResources.StartTimesCount), StartTimes.Count, programData.StartTimes?.Length);
        }

		/// <summary>
		/// Fills the station list with one row per station reported by the controller. RunTime is
		/// read by zero-based index, so it must hold at least StationCount entries or the loop
		/// throws IndexOutOfRangeException.
		/// </summary>
		public void LoadRunTimes(Program programData)
		{
		    StationRunTimes.Clear();

		    for (int i = 0; i < _deviceStateManager.Current.Controller.StationCount; i++)
		    {
			    // Stations are looked up by one-based number, so index 0 is station 1.
			    var station = _deviceStateManager.Current.GetStation(i + 1);
                int programRuntimeInSeconds = programData.RunTime[i];
                // Run times are shown after the page's SeasonalAdjust value is applied, not as the
                // raw seconds stored in the program.
                string runTimeText = GetRunTimeText(programRuntimeInSeconds, SeasonalAdjust);

                StationRunTimes.Add(new StationOperationTime
                {
                    Name = _nameHelper.GetStationNameByIndex(i, false),
                    Label = _nameHelper.GetStationLabelByIndex(i),
                    Time = runTimeText,
                    ShowTime = i != 0 || !_deviceStateManager.Current.Controller.PmvEnabled
                });
		    }
		}

        /// <summary>
        /// Converts a stored run time into display text after CalculationService applies the
        /// seasonal adjust and caps it for a single station. show24Hours is true when the stored
        /// run time is zero or negative, or when the adjust is not 0. For example, 600 seconds at
        /// 100 gives true, and 600 seconds at 0 gives false.
        /// </summary>
        public string GetRunTimeText(int programDataRunTime, int seasonalAdjust)
        {
            int adjustedTimeInSeconds = CalculationService.ToSingleStationCappedAdjustedTime(programDataRunTime, seasonalAdjust);
            bool show24Hours = programDataRunTime <= 0 || seasonalAdjust != 0;
            return _translationService.TranslateTimespan(TimeSpan.FromSeconds(adjustedTimeInSeconds), show24Hours);
        }

        /// <summary>
        /// Gives the short water days text. Day schedules list their weekdays, odd/even schedules
        /// pick a word by the scheduleDays threshold, and interval schedules give one fixed word
        /// without the day count.
        /// </summary>
        public string GetWaterDaysTypeSummary(WaterScheduleType waterScheduleType, int scheduleDays)
        {
            var oddDays = _translationService.Translate(nameof(AppResources.OddDaysText));
            var evenDays = _translationService.Translate(nameof(AppResources.EvenDaysText));
            var intervalDays = _translationService.Translate(nameof(AppResources.IntervalDaysText));
            
            switch (waterScheduleType)
            {
                case WaterScheduleType.Day:
                    return ConvertScheduleDaysToDaysOfWeek(scheduleDays, _translationService);
                case WaterScheduleType.OddEven:
                    // Values below 256 read as odd and 256 or more as even. For example, 255 gives
                    // the odd text and 256 the even text.
                    return scheduleDays < 256 ? oddDays : evenDays;
                case WaterScheduleType.Interval:
                    return intervalDays;
                default:
                    throw new ArgumentOutOfRangeException(nameof(waterScheduleType), waterScheduleType, null);
            }
        }

        /// <summary>
        /// Mirrors the summary, but odd/even uses the water days page labels, and interval includes
        /// the day count. For example, 3 gives "3" followed by the translated days label.
        /// </summary>
        public string GetWaterDaysTypeDetail(WaterScheduleType waterScheduleType, int scheduleDays, int intervalDayCount)
        {
            var oddLabel = _translationService.Translate(nameof(AppResources.WaterDaysOddLabel));
            var evenLabel = _translationService.Translate(nameof(AppResources.WaterDaysEvenLabel));
            var daysLabel = _translationService.Translate(nameof(AppResources.WaterDaysPageDaysLabel));

            switch (waterScheduleType)
            {
                case WaterScheduleType.Day:
                    return ConvertScheduleDaysToDaysOfWeek(scheduleDays, _translationService);
                case WaterScheduleType.OddEven:
                    return scheduleDays < 256 ? oddLabel : evenLabel;
                case WaterScheduleType.Interval:
                    return $"{intervalDayCount} {daysLabel}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(waterScheduleType), waterScheduleType, null);
            }
        }

        /// <summary>
        /// The remainder of 128 keeps the low seven bits. 127, with all seven set, gives the
        /// every-day text and 0 gives the no-days text. For example, 383 reduces to 127. Any other
        /// value is listed day by day.
        /// </summary>
        public static string ConvertScheduleDaysToDaysOfWeek(int scheduleDays, ITranslationService translationService)
        {
            scheduleDays %= 128;
            if (scheduleDays == 127)
            {
                return translationService.Translate(nameof(AppResources.EveryDay));
            }
            
            if (scheduleDays == 0)
            {
                return translationService.Translate(nameof(AppResources.NoDaysLabel));
            }
            
            return GetTranslatedDaysOfWeek((DaysOfWeek)scheduleDays, translationService);
        }

        /// <summary>
        /// Splits the enum's text on commas and translates each trimmed name under the key
        /// "DaysOfWeek" followed by that name. It then joins the translations with a comma and a
        /// space.
        /// </summary>
        static string GetTranslatedDaysOfWeek(DaysOfWeek daysOfWeek, ITranslationService translationService)
        {
            var days = new List<string>();
            foreach (string day in daysOfWeek.ToString().Split(',').ToList())
            {
                days.Add(translationService.Translate($"DaysOfWeek{day.Trim()}"));
            }
            return string.Join(", ", days);
        }
    }
}
