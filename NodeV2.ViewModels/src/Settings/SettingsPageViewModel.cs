/*
 * Backs the controller settings screen. It builds one flat list of rows (system, sensors,
 * programs, stations, advanced settings and actions), groups it by section into SectionsAndItems
 * for the view, and binds each row to a command. Switching the system or the rain sensor off moves
 * rows out of the visible list into hidden lists, and switching it back on restores them. Whenever
 * the page is shown, the list is rebuilt and filled from the controller state in
 * IDeviceStateManager.Current, with extra data from the local data service. Factory reset goes
 * through a prompt and a pin login, and possibly a passcode popup that reports back through
 * SetResultValue before the next NavigatedToAsync.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Services;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XamarinUniversity.Infrastructure;

namespace NodeV2.ViewModels.Settings
{
    /// <summary>
    /// Implements ISetResultValue&lt;PasscodeResult&gt; so the passcode popup opened by
    /// StartFactoryReset can hand its result back to this instance.
    /// </summary>
    public class SettingsPageViewModel : CustomContentPageViewModelBase, ISetResultValue<PasscodeResult>
    {
        private IDialogService _dialogService;
        private ITranslationService _translationService;
        private IDeviceStateManager _deviceStateManager;
        private INavigationService _navigationService;
        private IDataService _dataService;

        /// <summary>
        /// Recreated on every BuildListItems call. It supplies the program and station names that
        /// replace the placeholder titles.
        /// </summary>
        private NameHelper _nameHelper;

        /// <summary>
        /// Always the first row added to _items, and ToggleSystemAsync relies on it staying at
        /// index 0.
        /// </summary>
        private ToggleListItem _toggleSystemItem;

        private ToggleListItem _rainClikSensorItem;
        private StateNavListItem _soilMoistureSensorItem;
        private ToggleListItem _pumpMasterValveItem;

        private StateNavListItem _rainClikDelayItem;

        /// <summary>
        /// Rows for programs A, B and C in that order. LoadControllerDataAsync sets their titles by
        /// index 0..2.
        /// </summary>
        private SubtitledNavListItem[] _programItems;

        /// <summary>
        /// One row per station, in station order, so a row's index matches the 0-based station
        /// index used by NameHelper.
        /// </summary>
        private List<TextListItem> _stationItems;

        private StateNavListItem _programmableDaysOffItem;
        private StateNavListItem _seasonalAdjustmentItem;
        private StateNavListItem _delayBetweenStationsItem;
        private StateNavListItem _manualRunTimeItem;
        private StateNavListItem _lastBatteryChangeDateItem;
        private StateNavListItem _batteryChangeReminderItem;

        private ButtonListItem _removeControllerItem;
        private ButtonListItem _factoryResetItem;

        /// <summary>
        /// Holds only the rain delay row while the rain sensor is off.
        /// </summary>
        private List<ListItem> _hiddenSensorItems;
        /// <summary>
        /// Holds every row after the system toggle while the system is off.
        /// </summary>
        private List<ListItem> _hiddenSystemItems;

        /// <summary>
        /// Flat source list. SectionsAndItems is regrouped from it after system toggles, so it must
        /// stay in step with the grouped view.
        /// </summary>
        private ObservableCollection<ListItem> _items;
        private ObservableCollection<GroupedObservableCollection<string, ListItem>> _sectionsAndItems;

        private string _controllerName;
        private string _controllerImage;

        /// <summary>
        /// Filled by LoadControllerDataAsync. NavigateToStationCommand looks stations up in it by
        /// position.
        /// </summary>
        private StationViewModel[] _stations;
        private int _stationsCount;

        public SettingsPageViewModel(INavigationService navigationService,
                                     IDialogService dialogService,
                                     ITranslationService translationService,
                                     IDeviceStateManager deviceStateManager,
                                     IDataService dataService
                                    ) : base(navigationService, dialogService, deviceStateManager, translationService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _dataService = dataService;
            // Builds rows immediately so the view has something to bind before navigation. With no
            // device, Current is null, both toggles read as off and only the system toggle stays
            // visible.
            BuildListItems();
        }

        /// <summary>
        /// Recreates every command, row, hidden list and the grouped collection from scratch. It
        /// runs from the constructor and at the start of each LoadControllerDataAsync, so rows held
        /// from an earlier build are dropped rather than updated.
        /// </summary>
        public void BuildListItems()
        {
            System.Diagnostics.Trace.WriteLine($"### SettingsPageViewModel {this.GetHashCode()}");
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);
            _hiddenSensorItems = new List<ListItem>();
            _hiddenSystemItems = new List<ListItem>();
            _items = new ObservableCollection<ListItem>();

            ToggleSystemCommand = new Command(async () => await ToggleSystemAsync());
            ToggleRainSensorCommand = new Command(async () => await ToggleRainSensor());
            TogglePumpMasterValveCommand = new Command(async () => await TogglePumpMasterValve());
            NavigateToControllerCommand = new Command(async () => await NavigationService.PushAsync<ControllerSettingsPageViewModel>());
            NavigateToProgramCommand = new Command<object>(async pc => await ProgramNameEditAsync(pc));
            NavigateToProgrammableDaysOffCommand = new Command(async () => await NavigationService.PushAsync<SuspendPageViewModel>());
            NavigateToSeasonalAdjustmentCommand = new Command(async () => await NavigationService.PushAsync<SeasonalAdjustPageViewModel>());
            // The delay page starts from the StationDelay last read by LoadControllerDataAsync, in
            // seconds. For example, 90 opens at 00:01:30, while 0 or a negative value opens at
            // zero.
            NavigateToDelayBetweenStationsCommand = new Command(async () => await NavigationService.PushAsync<DelayBetweenStationsPageViewModel>(vm =>
                vm.SelectedTimeSpan = StationDelay > 0
                    ? TimeSpan.FromSeconds(StationDelay)
                    : TimeSpan.Zero));
            // Unlike the delay page, the manual run time page always starts at zero rather than at
            // the controller's current value.
            NavigateToManualRunTimeCommand = new Command(async () => await NavigationService.PushAsync<ManualRunTimePageViewModel>(vm => vm.SelectedTimeSpan = TimeSpan.Zero));
            NavigateToLastBatteryChangeDateCommand = new Command(async () => await NavigationService.PushAsync<LastBatteryChangeDatePageViewModel>());
            NavigateToBatteryChangeReminderCommand = new Command(async () => await NavigationService.PushAsync<BatteryChangeReminderPageViewModel>());
            // Passes the rain sensor toggle's state at the moment of the tap to the delay page.
            NavigateToClikDelaySettingCommand = new Command(async () => await _navigationService.PushAsync<ClikDelayPageViewModel>(vm => vm.ClikDelayEnabled = _rainClikSensorItem.IsOn));
            NavigateToSoilMoistureSensorSettingCommand = new Command(async () => await NavigationService.PushAsync<SoilMoistureSensorPageViewModel>());
            // The parameter is the 1-based station number set on each station row, so 1 is
            // subtracted. For example, parameter 3 selects Stations[2].
            NavigateToStationCommand = new Command<object>(async obj =>
            {
                int index = Convert.ToInt32(obj) - 1;
                var station = Stations.ToArray()[index];
                await NavigationService.PushAsync<StationSettingsPageViewModel>(vm => vm.StationViewModel = station);
            });
            // StartFactoryReset is async void, so it is passed directly as the command action.
            StartFactoryResetCommand = new Command(StartFactoryReset);
            RemoveControllerCommand = new Command(async () => await RemoveController());

            Title = _translationService.Translate("ControllerSettingsPageTitle");

            // Rows are appended through this reference. When the system is off it is switched to
            // _hiddenSystemItems, so every later row, from soil moisture down to factory reset,
            // starts out hidden and only the toggle remains in _items.
            IList<ListItem> items = _items;

            //Sensor
            _toggleSystemItem = new ToggleListItem
            {
                Section = SystemLabel,
                Title = SystemLabel,
                IsOn = _deviceStateManager.Current != null && !_deviceStateManager.Current.Controller.ControllerOff,
                ToggleCommand = ToggleSystemCommand,
            };
            items.Add(_toggleSystemItem);
            if(!_toggleSystemItem.IsOn)
                items = _hiddenSystemItems;

            _soilMoistureSensorItem = new StateNavListItem
            {
                Section = SensorTitle,
                Title = SoilMoistureSensorLabel,
                NavigateCommand = NavigateToSoilMoistureSensorSettingCommand,
            };
            // The soil moisture row carries no state text until LoadControllerDataAsync fills it.
            items.Add(_soilMoistureSensorItem);

            _rainClikSensorItem = new ToggleListItem
            {
                Section = SensorTitle,
                Title = RainClikSensorLabel,
                IsOn = _deviceStateManager.Current != null && _deviceStateManager.Current.Controller.ClickSensorEnabled,
                ToggleCommand = ToggleRainSensorCommand,
            };
            items.Add(_rainClikSensorItem);
            _rainClikDelayItem = new StateNavListItem
            {
                Section = SensorTitle,
                Title = RainClikDelayLabel,
                NavigateCommand = NavigateToClikDelaySettingCommand,
            };
            // The delay row is shown only while the rain sensor is on. Otherwise it is parked in
            // _hiddenSensorItems, from which ToggleRainSensor restores it. This happens whether or
            // not the system rows themselves are hidden.
            if (_rainClikSensorItem.IsOn)
                items.Add(_rainClikDelayItem);
            else
                _hiddenSensorItems.Add(_rainClikDelayItem);

            // Programs
            _programItems = new[]
            {
                new SubtitledNavListItem
                {
                    // The letter parameters reach ProgramNameEditAsync, which takes their first
                    // character as the program code.
                    Section = ProgramsLabel,
                    MainText = ProgramALabel,
                    Subtitle = ProgramALabel,
                    NavigateCommand = NavigateToProgramCommand,
                    NavigateCommandParameter = "A",
                },
                new SubtitledNavListItem
                {
                    Section = ProgramsLabel,
                    MainText = ProgramBLabel,
                    Subtitle = ProgramBLabel,
                    NavigateCommand = NavigateToProgramCommand,
                    NavigateCommandParameter = "B",
                },
                new SubtitledNavListItem
                {
                    Section = ProgramsLabel,
                    MainText = ProgramCLabel,
                    Subtitle = ProgramCLabel,
                    NavigateCommand = NavigateToProgramCommand,
                    NavigateCommandParameter = "C",
                },
            };
            items.AddRange(_programItems);

            // Stations
            _stationItems = new List<TextListItem>();
            // Returns an empty array without a device, in which case no station rows are created
            // and the loop below never touches Current.
            var stations = GetStations();

            for (int index = 0; index < stations.Length; index++)
            {
                // With the pump/master valve enabled, the first station gets a plain text row with
                // no navigation command. All other stations get navigable rows.
                if(index == 0 &&  _deviceStateManager.Current.Controller.PmvEnabled)
                {
                    // StationLabels has four entries, so this indexing expects at most four
                    // stations.
                    _stationItems.Add(new TextListItem
                    {
                        Section = StationsLabel,
                        Title = StationLabels[index],
                    });
                }
                else
                {
                    // The parameter is 1-based (index + 1), matching the subtraction in
                    // NavigateToStationCommand.
                    _stationItems.Add(new SubtitledNavListItem
                    {
                        Section = StationsLabel,
                        MainText = StationLabels[index],
                        Subtitle = StationLabels[index],
                        NavigateCommand = NavigateToStationCommand,
                        NavigateCommandParameter = index + 1
                    });
                }
            }

            // Station rows are appended after the program rows, which keeps the Stations section
            // after Programs when grouped.
            items.AddRange(_stationItems);

            //Advanced Programs
            _programmableDaysOffItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = SuspendWateringLabel,
                NavigateCommand = NavigateToProgrammableDaysOffCommand,
            };
            items.Add(_programmableDaysOffItem);
            _seasonalAdjustmentItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = SeasonalAdjustmentLabel,
                NavigateCommand = NavigateToSeasonalAdjustmentCommand
            };
            items.Add(_seasonalAdjustmentItem);
            _delayBetweenStationsItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = DelayBetweenStationsLabel,
                NavigateCommand = NavigateToDelayBetweenStationsCommand
            };
            items.Add(_delayBetweenStationsItem);
            _pumpMasterValveItem = new ToggleListItem
            {
                Section = AdvancedSettingsLabel,
                Title = PumpMasterValveLabel,
                ToggleCommand = TogglePumpMasterValveCommand
            };
            // The pump/master valve toggle is listed only with two or more stations. The item
            // still exists otherwise, so later assignments to it do not fail.
            if (stations.Length > 1)
                items.Add(_pumpMasterValveItem);
            _manualRunTimeItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = ManualRunTimeLabel,
                NavigateCommand = NavigateToManualRunTimeCommand,
            };
            items.Add(_manualRunTimeItem);
            _lastBatteryChangeDateItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = LastBatteryChangeDateLabel,
                NavigateCommand = NavigateToLastBatteryChangeDateCommand
            };
            items.Add(_lastBatteryChangeDateItem);
            _batteryChangeReminderItem = new StateNavListItem
            {
                Section = AdvancedSettingsLabel,
                Title = BatteryChangeReminderLabel,
                NavigateCommand = NavigateToBatteryChangeReminderCommand
            };
            items.Add(_batteryChangeReminderItem);


            // The Actions rows come last, so their section is grouped last.
            _removeControllerItem = new ButtonListItem
            {
                Section = ActionsTitle,
                Text = RemoveControllerLabel,
                Command = RemoveControllerCommand
            };
            items.Add(_removeControllerItem);

            _factoryResetItem = new ButtonListItem
            {
                Section = ActionsTitle,
                Text = FactoryResetLabel,
                Command = StartFactoryResetCommand,
                IsDangerous = true
            };
            items.Add(_factoryResetItem);

            // LINQ GroupBy keeps keys in order of first appearance. Sections therefore show as
            // System, Sensor, Programs, Stations, Advanced settings, Actions, or only System while
            // the system is off.
            SectionsAndItems = _items.GroupBy(i => i.Section)
                                    .ToGroupedObservable().ToObservableCollection();
        }
        

        /// <summary>
        /// Replaced as a whole on each rebuild or system toggle. ToggleRainSensor instead edits the
        /// group it finds inside it.
        /// </summary>
        public ObservableCollection<GroupedObservableCollection<string, ListItem>> SectionsAndItems
        {
            get => _sectionsAndItems;
            set => SetProperty(ref _sectionsAndItems, value);
        }

        /// <summary>
        /// Each label property translates again on every read, so each row's section and title are
        /// fixed at the moment BuildListItems runs.
        /// </summary>
        public string ControllerSettingsLabel => _translationService.Translate("SettingsPageControllerSettingsLabel");

        public string SystemLabel => _translationService.Translate("SettingsSystemLabel");

        public string ActionsTitle => _translationService.Translate("SettingsActionsTitle");
        public string SensorTitle => _translationService.Translate("SettingsSensorTitle");
        public string RainClikSensorLabel => _translationService.Translate("SettingsRainClikSensorLabel");

        public string ProgramsLabel => _translationService.Translate("SettingsProgramsLabel");

        public string StationsLabel => _translationService.Translate("SettingsStationsLabel");

        public string AdvancedSettingsLabel => _translationService.Translate("SettingsAdvancedSettingsLabel");

        public string SuspendWateringLabel => _translationService.Translate("SuspendWateringLabel");

        public string SeasonalAdjustmentLabel => _translationService.Translate("SettingsSeasonalAdjustmentLabel");

        public string DelayBetweenStationsLabel => _translationService.Translate("SettingsDelayBetweenStationsLabel");

        public string PumpMasterValveLabel => _translationService.Translate("SettingsPumpMasterValveLabel");

        public string ManualRunTimeLabel => _translationService.Translate("SettingsManualRunTimeLabel");

        public string LastBatteryChangeDateLabel => _translationService.Translate("SettingsLastBatteryChangeDateLabel");

        public string BatteryChangeReminderLabel => _translationService.Translate("SettingsBatteryChangeReminderLabel");

        public string RainClikDelayLabel => _translationService.Translate("SettingsRainClikDelayLabel");

        public string SoilMoistureSensorLabel => _translationService.Translate("SettingsSoilMoistureSensorLabel");

        public string FactoryResetLabel => _translationService.Translate("SettingsFactoryResetLabel");

        public string RemoveControllerLabel => _translationService.Translate("RemoveControllerLabel");

        public string ProgramALabel => _translationService.Translate("ProgramALabel");

        public string ProgramBLabel => _translationService.Translate("ProgramBLabel");

        public string ProgramCLabel => _translationService.Translate("ProgramCLabel");

        /// <summary>
        /// Builds a new array on every read, translating the numbers 1 to 4.
        /// </summary>
        public string[] StationLabels => new[] {
            _translationService.Translate("StationAndNumber", "1"),
            _translationService.Translate("StationAndNumber", "2"),
            _translationService.Translate("StationAndNumber", "3"),
            _translationService.Translate("StationAndNumber", "4")
        };

        public int StationsCount
        {
            get => _stationsCount;
            set => SetProperty(ref _stationsCount, value);
        }

        public Command ToggleSystemCommand { get; set; }
        public Command ToggleRainSensorCommand { get; set; }
        public Command TogglePumpMasterValveCommand { get; set; }
        public Command NavigateToControllerCommand { get; set; }
        public Command NavigateToProgramCommand { get; set; }
        public Command NavigateToStationCommand { get; set; }
        public Command NavigateToClikDelaySettingCommand { get; set; }
        public Command NavigateToSoilMoistureSensorSettingCommand { get; set; }
        public Command NavigateToProgrammableDaysOffCommand { get; set; }
        public Command NavigateToSeasonalAdjustmentCommand { get; set; }
        public Command NavigateToDelayBetweenStationsCommand { get; set; }
        public Command NavigateToManualRunTimeCommand { get; set; }
        public Command NavigateToLastBatteryChangeDateCommand { get; set; }
        public Command NavigateToBatteryChangeReminderCommand { get; set; }
        public Command RemoveControllerCommand { get; set; }
        public Command StartFactoryResetCommand { get; set; }

        /// <summary>
        /// Held in seconds, as read from the controller in LoadControllerDataAsync.
        /// </summary>
        public int StationDelay { get; internal set; }

        /// <summary>
        /// Set by SetResultValue from the passcode popup, then read and cleared by
        /// NavigatedToAsync.
        /// </summary>
        public bool PasscodeSucceeded { get; internal set; }

        /// <summary>
        /// Derived from ControllerImage, whose setter raises the change for this property as well.
        /// </summary>
        public bool ImageAvailable
        {
            get => !string.IsNullOrWhiteSpace(ControllerImage);
        }

        public string ControllerImage
        {
            get => _controllerImage;
            set
            {
                SetProperty(ref _controllerImage, value);
                RaisePropertyChanged(nameof(ImageAvailable));
            }
        }
        public string ControllerName
        {
            get => _controllerName;
            set => SetProperty(ref _controllerName, value);
        }

        public StationViewModel[] Stations
        {
            get => _stations;
            set => SetProperty(ref _stations, value);
        }

        /// <summary>
        /// Returns early when disconnected, skipping the base call. A successful passcode is acted
        /// on before the data load. LoadControllerDataAsync is async void, so the base call runs
        /// while the load may still be awaiting the local database.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
            IsDisconnected = _deviceStateManager.Current == null;
            if (IsDisconnected)
                return;

            StationsCount = _deviceStateManager.Current.Controller.StationCount;

            if (PasscodeSucceeded)
            {
                // Clearing the flag before opening the reset page keeps a later return to this
                // page from opening it again.
                PasscodeSucceeded = false;
                await FactoryResetAsync();
            }

            LoadControllerDataAsync();

            await base.NavigatedToAsync();
        }

        public override bool NavigatedFrom()
        {
            return base.NavigatedFrom();
        }

        /// <summary>
        /// Translates with an int rather than the string numbers StationLabels uses.
        /// </summary>
        public string TranslateStationAndNumber(int stationNumber)
        {
            return _translationService.Translate("StationAndNumber", stationNumber);
        }

        /// <summary>
        /// stationNumber is 1-based. For example, station 1 maps to NameHelper index 0.
        /// </summary>
        public string GetStationNameFromStationNumber(int stationNumber)
        {
            return _nameHelper.GetStationNameByIndex(stationNumber - 1);
        }

        /// <summary>
        /// Rebuilds the rows first so they match the current station count and toggle states, then
        /// writes titles and state text from Current. Callers cannot await it, and the local
        /// database lookup at the end completes after they return.
        /// </summary>
        private async void LoadControllerDataAsync()
        {     
            BuildListItems();
            var current = _deviceStateManager.Current;
            if (current == null)
                return;
            Heading = current.Controller.Name;
            // Shows 0 percent when Current carries no sensor data.
            BatteryPercentage = _translationService.Translate("Percentage", current.Sensor?.Battery ?? 0);
            ControllerName = current.Controller.Name;
            _toggleSystemItem.IsOn = !current.Controller.ControllerOff;

            for (int index = 0; index < _programItems.Length; index++)
            {
                // Replaces the placeholder program titles with the names from NameHelper, by index
                // 0 to 2.
                _programItems[index].Title = _nameHelper.GetProgramNameByIndex(index);
            }

            Stations = GetStations();

            for (int index = 0; index < Stations.Length; index++)
            {
                // Walks Stations but writes to _stationItems by the same index, so both must come
                // from the same station list.
                _stationItems[index].Title = _nameHelper.GetStationNameByIndex(index);
            }

            _rainClikSensorItem.IsOn = current.Controller.ClickSensorEnabled;

            // ProgrammableDaysOff is a Unix timestamp, and the difference is the seconds left. For
            // example, an end one hour ahead gives 3600 and shows a duration, while a past time or
            // 0 shows Off.
            double programmableDaysOff = current.Controller.ProgrammableDaysOff - DateTime.Now.ToUnixTimestamp();
            _programmableDaysOffItem.StateText = programmableDaysOff > 0
                ? _translationService.TranslateTimestampToDuration(current.Controller.ProgrammableDaysOff)
                : _translationService.Translate("SettingsOff");

            // With monthly adjustment on, the entry for the current month is used. DateTime.Month
            // runs 1 to 12, so March reads index 2. Otherwise the single SeasonAdjust value is
            // used.
            var seasonAdjustmentInPercentage = current.Controller.SeasonAdjustByMonthEnable == true
            ? current.Controller.SeasonAdjustByMonth[DateTime.Now.Month - 1]
            : current.Controller.SeasonAdjust;
            _seasonalAdjustmentItem.StateText = _translationService.Translate("Percentage", seasonAdjustmentInPercentage);
            StationDelay = current.Controller.StationDelay;
            // The "g" format shows hours, minutes and seconds. For example, 90 seconds displays as
            // 0:01:30.
            _delayBetweenStationsItem.StateText = StationDelay > 0
                ? TimeSpan.FromSeconds(StationDelay).ToString("g")
                : _translationService.Translate("SettingsOff");

            if(_pumpMasterValveItem != null)
                _pumpMasterValveItem.IsOn = current.Controller.PmvEnabled;

            // ManualRunTime is in seconds and is shown with the same "g" format, even when it is
            // zero.
            _manualRunTimeItem.StateText = TimeSpan.FromSeconds(current.Controller.ManualRunTime).ToString("g");

            long batteryChangeDate = current.Controller.BatteryChangeDate;
            // A timestamp of 0 means no date is recorded, so no conversion is attempted.
            if (batteryChangeDate == 0)
                _lastBatteryChangeDateItem.StateText = _translationService.Translate("NotSet");
            else
            {
                var lastBatteryChangeDate = batteryChangeDate.UnixTimestampToDateTime();
                var lastBattChangeDateTranslatedString = _translationService.TranslateDate(lastBatteryChangeDate);
                _lastBatteryChangeDateItem.StateText = lastBattChangeDateTranslatedString;
            }

            GetRainClickDelayStatus();

            _soilMoistureSensorItem.StateText = _translationService.Translate(current.Controller.SoilSensorEnabled ? "SettingsOn" : "SettingsOff");

            // After the rebuild, the off state has already hidden the rows, so this call mainly
            // checks the toggle against ControllerOff again.
            if (!_toggleSystemItem.IsOn)
            {
                await ToggleSystemAsync();
            }

            // Looks up the locally stored record for the connected device's id. Without one, the
            // image and the reminder text keep their previous values.
            PeripheralDevice currentDevice = await GetDatabaseAsync(() => _dataService.GetConnectedDeviceAsync(_deviceStateManager.Connection.Device.DeviceId));

            if (currentDevice == null)
                    return;

            ControllerImage = currentDevice?.ImagePath;
            RaisePropertyChanged(nameof(ControllerImage));
            // The reminder comes from the local record's duration and time unit, not from the
            // controller.
            _batteryChangeReminderItem.StateText = _translationService.TranslateDurationAndTimeUnit(
            currentDevice.BatteryReminderDuration, currentDevice.BatteryReminderTimeUnit);
        }

        /// <summary>
        /// The direction comes from the toggle's current IsOn. The count checks make a repeat call
        /// in the same state move nothing. After any move, the grouped view is regrouped from
        /// _items.
        /// </summary>
        public async Task ToggleSystemAsync()
        {
            if (_toggleSystemItem.IsOn && _hiddenSystemItems.Count > 0)
            {
                // Toggle on, add hidden items
                Trace.WriteLine("ToggleSystemAsync TOGGLE ON, moving items");
                // The hidden list is snapshotted because MoveItemsFromTo removes from it while
                // walking the items.
                var copy = _hiddenSystemItems.ToArray();
                MoveItemsFromTo(copy, _hiddenSystemItems, _items);
                SectionsAndItems = _items.GroupBy(i => i.Section)
                                    .ToGroupedObservable().ToObservableCollection();

            }
            else if (!_toggleSystemItem.IsOn && _items.Count > 1)
            {
                // Toggle off, remove items, but keep system toggle item
                Trace.WriteLine("ToggleSystemAsync TOGGLE OFF, removing items");
                // Skipping index 0 keeps the system toggle visible. Everything after it is hidden,
                // in list order.
                var copy = _items.Skip(1).ToArray(); // Starting at index 1
                MoveItemsFromTo(copy, _items, _hiddenSystemItems);
                SectionsAndItems = _items.GroupBy(i => i.Section)
                                    .ToGroupedObservable().ToObservableCollection();
            }

            // Writes only when the toggle disagrees with the device. For example, IsOn false with
            // ControllerOff false is equal, which is a mismatch, so ControllerOff(true) is sent.
            // IsOn true with ControllerOff false is a match, so nothing is sent.
            if (_deviceStateManager.Current != null && _toggleSystemItem.IsOn == _deviceStateManager.Current.Controller.ControllerOff)
            {
                Trace.WriteLine($"Updating device, Setting system controller off {!_toggleSystemItem.IsOn}");
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ControllerOff(!_toggleSystemItem.IsOn)), _deviceStateManager.Connection?.Device);
            }
        }

        /// <summary>
        /// Works on the sensor group inside SectionsAndItems directly and keeps _items in step, so a
        /// list rebuilt from _items agrees with it. That group is absent while the system is off, so
        /// the method then does nothing, including the device write.
        /// </summary>
        public async Task ToggleRainSensor()
        {
            // Groups come from GroupBy and have unique keys, so at most one group matches.
            var system = SectionsAndItems.SingleOrDefault(s => s.Key == SensorTitle);
            if (system == null)
                return;

            if (_rainClikSensorItem.IsOn && _hiddenSensorItems.Count > 0)
            {
                // Toggle on, add hidden items
                Trace.WriteLine("ToggleRainSensor TOGGLE ON, moving items");
                var copy = _hiddenSensorItems.ToArray();
                MoveItemsFromTo(copy, _hiddenSensorItems, system);
                // The row is appended at the end of _items, but a later regroup still puts it in
                // the Sensor group because grouping is by Section.
                _items.AddRange(copy);
            }
            else if (!_rainClikSensorItem.IsOn && system.Contains(_rainClikDelayItem))
            {
                // Toggle off, hide the delay item
                Trace.WriteLine("ToggleRainSensor TOGGLE OFF, removing items");
                var copy = new ListItem[] { _rainClikDelayItem };
                MoveItemsFromTo(copy, system, _hiddenSensorItems);
                _items.Remove(_rainClikDelayItem);
            }

            // The device is written only when the toggle differs from ClickSensorEnabled. The
            // delay row text is then recomputed from the device state.
            if (_deviceStateManager.Current != null && _rainClikSensorItem.IsOn != _deviceStateManager.Current.Controller.ClickSensorEnabled)
            {
                Trace.WriteLine($"Updating device, Setting rain Clik Sensor {_rainClikSensorItem.IsOn}");
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ClickSensor(_rainClikSensorItem.IsOn)), _deviceStateManager.Connection?.Device);
                GetRainClickDelayStatus();
            }
        }

        public async Task TogglePumpMasterValve()
        {
            // Follows the same mismatch rule as the other toggles. After a write the whole list is
            // rebuilt through LoadControllerDataAsync, which is not awaited.
            if (_deviceStateManager.Current != null && _pumpMasterValveItem.IsOn != _deviceStateManager.Current.Controller.PmvEnabled)
            {
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.PumpMasterValve(_pumpMasterValveItem.IsOn)), _deviceStateManager.Connection?.Device);
                LoadControllerDataAsync();
            }
        }

        /// <summary>
        /// Shows Off when the sensor is disabled or the delay is zero. Otherwise the delay seconds
        /// are shown rounded up to days.
        /// </summary>
        private void GetRainClickDelayStatus()
        {
            var current = _deviceStateManager.Current;
            if (current.Controller.ClickSensorEnabled && current.Controller.ClickDelaySeconds > 0)
                _rainClikDelayItem.StateText = _translationService.TranslateRoundSecondsUpToDays(current.Controller.ClickDelaySeconds, false);
            else
                _rainClikDelayItem.StateText = _translationService.Translate("SettingsOff");
        }

        /// <summary>
        /// idx + 1 gives StationViewModel 1-based station numbers in the order Stations() yields
        /// them.
        /// </summary>
        private StationViewModel[] GetStations()
        {
            if (_deviceStateManager.Current == null)
                return new StationViewModel[0];

            return _deviceStateManager.Current.Stations().Select((s, idx) => new StationViewModel(s, idx + 1)).ToArray();
        }
        

        /// <summary>
        /// Uses the first character of the parameter, so "A" becomes 'A'.
        /// </summary>
        private async Task ProgramNameEditAsync(object pc)
        {
            char programCode = pc.ToString()[0];
            await NavigationService.PushAsync<ProgramNameEditPageViewModel>(vm => vm.ProgramCode = programCode);
        }

        /// <summary>
        /// Asks for confirmation, then tries a pin login with "0". false opens the passcode popup,
        /// whose result comes back through SetResultValue and is acted on in NavigatedToAsync. true
        /// opens the reset page directly. Any other result, null included, does nothing.
        /// </summary>
        private async void StartFactoryReset()
        {
            bool result = await _dialogService.ShowUntitledPromptAsync("FactoryResetMessage", "Yes", "No");
            if (!result)
                return;

            bool? pinLoginResult = await GetDeviceAsync(async () => await _deviceStateManager.LoginUsingPinAsync("0"), _deviceStateManager.Connection?.Device);

            // Passcode needs to be entered
            if (pinLoginResult == false) 
            {
                await NavigationService.PushModalAsync<EnterPasscodePopupViewModel>(vm =>
                {
                    vm.ResultSetter = this;
                });
            }

            else if (pinLoginResult == true)
            {
                 await FactoryResetAsync();
            }
        }

        /// <summary>
        /// Only opens the reset page modally. This class sends no reset command itself.
        /// </summary>
        private async Task FactoryResetAsync()
        {           
                    await NavigationService.PushModalAsync<FactoryResetPageViewModel>();
        }

        /// <summary>
        /// Switches to the connect tab and disconnects from inside that page's view model.
        /// </summary>
        private async Task DisconnectAsync()
        {
            await NavigationService.SwitchTabPageAsync<ConnectPageViewModel>(async vm =>
            {
                // Disconnects the first device listed as connected, over the connection in use now
                // (a rename or factory reset reconnects). No match leaves FirstOrDefault returning null.
                var connected = vm.FoundDevices.FirstOrDefault(x => x.ConnectionState == DisplayedConnectionState.Connected);
                connected.Connection = _deviceStateManager.Connection;
                await connected.DisconnectAsync();
            });
        }

        /// <summary>
        /// The device id is read from the live connection before DisconnectAsync runs, so local
        /// data is removed first and the connection is dropped afterwards.
        /// </summary>
        private async Task RemoveController()
        {
            await _dataService.RemoveControllerLocalDataAsync(_deviceStateManager.Connection.Device.DeviceId);
            await DisconnectAsync();
        }

        /// <summary>
        /// Only stores the flag. The reset itself waits for NavigatedToAsync.
        /// </summary>
        public void SetResultValue(PasscodeResult result)
        {
            PasscodeSucceeded = result.PasscodeSucceeded;
        }

        /// <summary>
        /// copy must be a separate snapshot, since items are removed from `from` while it is
        /// walked. Each item is removed from one list and added to the other, in copy's order.
        /// </summary>
        private void MoveItemsFromTo<T>(T[] copy, IList<T> from, IList<T> to)
        {
            // When both lists are OptimizedObservableCollection instances, only `from` is put into
            // mass update mode.
            var optimized = from as OptimizedObservableCollection<T> ?? to as OptimizedObservableCollection<T>;
            IDisposable massUpdate = null;
            if (optimized != null)
                massUpdate = optimized.BeginMassUpdate();

            foreach (var obj in copy)
            {
                from.Remove(obj);
                to.Add(obj);
            }

            // Disposing ends the mass update, which was started only for an optimized collection.
            if (massUpdate != null)
                massUpdate.Dispose();
        }
    }
}
