namespace NodeV2.ViewModels.Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using NodeV2.Language;
    using NodeV2.Service.Interface;
    using NodeV2.Services;
    using NodeV2.Utilities;
    using NodeV2.ViewModels.Dialogs;
    using NodeV2.ViewModels.Enums;
    using NodeV2.ViewModels.Infrastructure;

    using Xamarin.Forms;

    using XamarinUniversity.Infrastructure;

    /// <summary>
    /// Water Days Page View Model
    /// </summary>
    public class WaterDaysPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The odd value.
        /// </summary>
        private const int OddValue = 128;

        /// <summary>
        /// The even value.
        /// </summary>
        private const int EvenValue = 256;

        /// <summary>
        /// The _translation service.
        /// </summary>
        private readonly ITranslationService _translationService;

        /// <summary>
        /// The _device state manager.
        /// </summary>
        private readonly IDeviceStateManager _deviceStateManager;

        /// <summary>
        /// The _is days visible.
        /// </summary>
        private bool _isDaysVisible;

        /// <summary>
        /// The _is interval visible.
        /// </summary>
        private bool _isIntervalVisible;

        /// <summary>
        /// The _is odd even visible.
        /// </summary>
        private bool _isOddEvenVisible;

        /// <summary>
        /// The _is odd selected.
        /// </summary>
        private bool _isOddSelected;

        /// <summary>
        /// The _selected water every n days.
        /// </summary>
        private int _selectedWaterEveryNDays;

        /// <summary>
        /// The _selected date until.
        /// </summary>
        private DateTime _selectedDateUntil;

        /// <summary>
        /// The _interval day count.
        /// </summary>
        private string _intervalDayCount;

        /// <summary>
        /// The _schedule type.
        /// </summary>
        private int _scheduleType;

        /// <summary>
        /// The _program selected.
        /// </summary>
        private Program _programData;

        /// <summary>
        /// The _maximum interval date.
        /// </summary>
        private DateTime _maximumIntervalDate;

        /// <summary>
        /// The selected count.
        /// </summary>
        private int _selectedCount;

        /// <summary>
        /// The _interval days next.
        /// </summary>
        private ObservableCollection<int> _intervalDaysNext;

        /// <summary>
        /// The selected day until next water index.
        /// </summary>
        private int _selectedDayUntilNextWaterIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaterDaysPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">
        /// The navigation Service.
        /// </param>
        /// <param name="dialogService">
        /// The dialog Service.
        /// </param>
        /// <param name="translationService">
        /// The translation Service.
        /// </param>
        /// <param name="deviceStateManager">
        /// The device State Manager.
        /// </param>
        public WaterDaysPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDeviceStateManager deviceStateManager)
            : base(
            navigationService,
            dialogService,
            translationService)
        {
            this._translationService = translationService;
            this._deviceStateManager = deviceStateManager;

            this.ScheduleType = 0;

            this.Days = new ObservableCollection<Day>();

            this.SaveWateringModeCommand = new Command(this.SaveWateringMode);
            this.ProgramChangedCommand = new Command<int>(this.OnProgramChanged);

            // IntervalPicker initial dates
            this.MinimumIntervalDate = DateTime.Today;
            this.MaximumIntervalDate = this.MinimumIntervalDate.AddDays(1);

            this.OnWaterEveryClickedCommand = new Command(this.OnWaterEveryClicked);

            this.IntervalDaysNext = new ObservableCollection<int>(Enumerable.Range(0, 30));
        }



        /// <summary>
        /// Gets the save watering mode command.
        /// </summary>
        public ICommand SaveWateringModeCommand { get; }

        /// <summary>
        /// Gets the program changed command.
        /// </summary>
        public ICommand ProgramChangedCommand { get; }

        /// <summary>
        /// Gets the on water every clicked command.
        /// </summary>
        public ICommand OnWaterEveryClickedCommand { get; }

        /// <summary>
        /// Gets or sets the days.
        /// </summary>
        public ObservableCollection<Day> Days { get; set; }

        /// <summary>
        /// Gets or sets the interval days next.
        /// </summary>
        public ObservableCollection<int> IntervalDaysNext
        {
            get
            {
                return this._intervalDaysNext;
            }

            set
            {
                this.SetProperty(ref this._intervalDaysNext, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected program code.
        /// </summary>
        public char SelectedProgramCode { get; set; }

        /// <summary>
        /// Gets or sets the selected water every n days.
        /// </summary>
        public int SelectedWaterEveryNDays
        {
            get
            {
                return this._selectedWaterEveryNDays;
            }

            set
            {
                this.SetProperty(ref this._selectedWaterEveryNDays, value);
                this.IntervalDayCount = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the selected count.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                return this._selectedCount;
            }

            set
            {
                this.SetProperty(ref this._selectedCount, value);
                this.SelectedDateUntil = DateTime.Today.AddDays(this.SelectedCount);
            }
        }

        /// <summary>
        /// Gets or sets the selected day until next water index.
        /// </summary>
        public int SelectedDayUntilNextWaterIndex
        {
            get
            {
                return this._selectedDayUntilNextWaterIndex;
            }

            set
            {
                this.SetProperty(ref this._selectedDayUntilNextWaterIndex, value);

                this.SelectedCount = IntervalDaysNext.IndexOf(value);
            }
        }

        /// <summary>
        /// Gets or sets the selected date until.
        /// </summary>
        public DateTime SelectedDateUntil
        {
            get
            {
                return this._selectedDateUntil;
            }

            set
            {
                this.SetProperty(ref this._selectedDateUntil, value);
            }
        }

        /// <summary>
        /// Gets or sets the interval day count.
        /// </summary>
        public string IntervalDayCount
        {
            get
            {
                return this._intervalDayCount;
            }

            set
            {
                int output;
                if (int.TryParse(value, out output)
                    && output > 0)
                {
                    this.SetProperty(ref this._intervalDayCount, value);
                }
                else
                {
                    this.SetProperty(ref this._intervalDayCount, this.NoOfDaysLabel);
                }

                this.RaisePropertyChanged(nameof(this.IsDaysUntilEnabled));
            }
        }

        /// <summary>
        /// Gets a value indicating whether is days until enabled.
        /// </summary>
        public bool IsDaysUntilEnabled => this.IntervalDayCount != this.NoOfDaysLabel;

        /// <summary>
        /// Gets or sets the maximum interval date.
        /// </summary>
        public DateTime MaximumIntervalDate
        {
            get
            {
                return this._maximumIntervalDate;
            }

            set
            {
                this.SetProperty(ref this._maximumIntervalDate, value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum interval date.
        /// </summary>
        public DateTime MinimumIntervalDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is odd selected.
        /// </summary>
        public bool IsOddSelected
        {
            get
            {
                return this._isOddSelected;
            }

            set
            {
                this.SetProperty(ref this._isOddSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is days visible.
        /// </summary>
        public bool IsDaysVisible
        {
            get
            {
                return this._isDaysVisible;
            }

            set
            {
                this.SetProperty(ref this._isDaysVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is interval visible.
        /// </summary>
        public bool IsIntervalVisible
        {
            get
            {
                return this._isIntervalVisible;
            }

            set
            {
                this.SetProperty(ref this._isIntervalVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is odd even visible.
        /// </summary>
        public bool IsOddEvenVisible
        {
            get
            {
                return this._isOddEvenVisible;
            }

            set
            {
                this.SetProperty(ref this._isOddEvenVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets the schedule type.
        /// </summary>
        public int ScheduleType
        {
            get
            {
                return this._scheduleType;
            }

            set
            {
                this.SetProperty(ref this._scheduleType, value);
            }
        }

        /// <summary>
        /// Gets the days label.
        /// </summary>
        public string DaysLabel => this._translationService.Translate("WaterDaysPageDaysLabel");

        /// <summary>
        /// Gets the interval label.
        /// </summary>
        public string IntervalLabel => this._translationService.Translate("WaterDaysPageIntervalLabel");

        /// <summary>
        /// Gets the odd even label.
        /// </summary>
        public string OddEvenLabel => this._translationService.Translate("WaterDaysPageOddEvenLabel");

        /// <summary>
        /// Gets the water every label.
        /// </summary>
        public string WaterEveryLabel => this._translationService.Translate("WaterDaysWaterEveryLabel");

        /// <summary>
        /// Gets the days until next water label.
        /// </summary>
        public string DaysUntilNextWaterLabel => this._translationService.Translate("WaterDaysDaysUntilNextWaterLabel");

        /// <summary>
        /// Gets the no of days label.
        /// </summary>
        public string NoOfDaysLabel => this._translationService.Translate("WaterDaysNoOfDaysLabel");

        /// <summary>
        /// Gets the odd label.
        /// </summary>
        public string OddLabel => this._translationService.Translate("WaterDaysOddLabel");

        /// <summary>
        /// Gets the even label.
        /// </summary>
        public string EvenLabel => this._translationService.Translate("WaterDaysEvenLabel");

        /// <summary>
        /// Gets the save button label.
        /// </summary>
        public string SaveButtonLabel => this._translationService.Translate("SaveButtonLabel");

        /// <summary>
        /// Gets or sets a value indicating whether is edit mode.
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// The method will get called when the view model is navigated to.
        /// </summary>
        /// <returns>
        /// A Task.
        /// </returns>
        public override Task NavigatedToAsync()
        {
            this.Title = this._translationService.Translate("WaterDaysPageTitle");
            this.LoadWateringSchedule();
            this.OnProgramChanged(this.ScheduleType);
            return base.NavigatedToAsync();
        }

        /// <summary>
        /// Loads the watering schedule of the selected program.
        /// </summary>
        private void LoadWateringSchedule()
        {
            if (this._deviceStateManager == null
                || this._deviceStateManager.Current == null)
            {
                return;
            }

            this._programData = this._deviceStateManager.Current.GetProgram(this.SelectedProgramCode);
            if (this._programData == null)
            {
                return;
            }

            if (this.Days != null)
            {
                this.Days.Clear();
                this.Days.AddRange(this.GetSelectedDaysOfTheWeek(this._programData.ScheduleDays));
            }

            // Odd is selected when the Even bit (256) is clear. For example, 0b1111111 + 128 = 255
            // gives odd, and 127 + 256 = 383 gives even.
            this.IsOddSelected = this._programData.ScheduleDays < EvenValue;

            // In edit mode the values passed back from the day picker are kept instead of the ones
            // loaded from the program.
            if (!this.IsEditMode)
            {
                this.ScheduleType = this._programData.ScheduleType;
                this.IntervalDayCount = this._programData.IntervalDayCount.ToString();
                this.SelectedWaterEveryNDays = int.TryParse(this._programData.IntervalDayCount.ToString(), out int result) ? result : 0;
            }

            // The next date can be at most N-1 days ahead, so for N = 3 the latest date is today
            // plus 2. N = 0 is clamped so the date never falls before today.
            this.MaximumIntervalDate = DateTime.Today.AddDays(Math.Max(this.SelectedWaterEveryNDays - 1, 0));
            // This gives offsets 0 to N-1. Because IntervalDaysNext replaces the list, an earlier
            // SelectedDayUntilNextWaterIndex may no longer be in it.
            this.IntervalDaysNext = new ObservableCollection<int>(Enumerable.Range(0, this.SelectedWaterEveryNDays));

            var selectedDayUntil = this._programData.IntervalDayNext.UnixTimestampToDateTime();

            // The fractional part of the day difference is truncated below. When the date is today
            // or in the past, SelectedCount is left unchanged.
            var daySelected = (selectedDayUntil - DateTime.Today).TotalDays;
            if (daySelected > 0)
            {
                // The offset is capped at N-1 so it stays within the picker's range. For example,
                // 10 days ahead with N = 3 becomes 2.
                this.SelectedCount = Math.Min(
                    (int)daySelected,
                    this.SelectedWaterEveryNDays - 1);
            }
        }

        /// <summary>
        /// Gets the selected days of the week.
        /// </summary>
        /// <param name="programDataScheduleDays">
        /// The program data schedule days.
        /// </param>
        /// <returns>
        /// A list of Days that are selected.
        /// </returns>
        internal IEnumerable<Day> GetSelectedDaysOfTheWeek(int programDataScheduleDays)
        {
            // from the day value, we need to know which days are selected
            var selectedDays = (DaysOfWeek)(programDataScheduleDays % OddValue);

            var list = new List<Day>();

            // The first enum value is skipped; the shown code treats the rest as the weekday flags
            // in bit order.
            foreach (DaysOfWeek currentDay in Enum.GetValues(typeof(DaysOfWeek)).OfType<DaysOfWeek>().ToList().Skip(1))
            {
                var day = new Day
                {
                    DayType = currentDay,
                    IsSelected = selectedDays.HasFlag(currentDay)
                };
                list.Add(day);
            }

            return list;
        }

        /// <summary>
        /// Called when program changed via segmented control
        /// </summary>
        private void OnProgramChanged(int segmentIndex)
        {
            this.IsDaysVisible = false;
            this.IsIntervalVisible = false;
            this.IsOddEvenVisible = false;
            // Segment indexes map straight onto WaterScheduleType, and the same index is stored as
            // ScheduleType. Any other value throws before ScheduleType changes.
            switch ((WaterScheduleType)segmentIndex)
            {
                case WaterScheduleType.Day:
                    this.IsDaysVisible = true;
                    break;

                case WaterScheduleType.OddEven:
                    this.IsOddEvenVisible = true;
                    break;

                case WaterScheduleType.Interval:
                    this.IsIntervalVisible = true;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(segmentIndex), segmentIndex, null);
            }

            this.ScheduleType = segmentIndex;
        }

        /// <summary>
        /// Saves the watering mode.
        /// </summary>
        private async void SaveWateringMode()
        {
            var scheduleDays = this.GetScheduleDays(this.Days?.ToList(), this.IsOddSelected);

            var intervalDayCount = this.SelectedWaterEveryNDays;
            // An unset date is sent as 0. Otherwise the local date is converted to Unix seconds
            // using the device's UTC offset.
            long intervalDayNext = this.SelectedDateUntil == default(DateTime) ? 0 : new DateTimeOffset(this.SelectedDateUntil).ToUnixTimeSeconds();

            // An interval of zero days cannot be sent, so the schedule is switched to the day type
            // with all seven days plus the odd or even bit. For example, 127 + 128 = 255.
            if (intervalDayCount == 0 && this.ScheduleType == 2)
            {
                this.ScheduleType = 0;
                scheduleDays = 127 + (this.IsOddSelected ? OddValue : EvenValue);
            }

            await this.CallDeviceAsync(
                async () =>
                    {
                        await this._deviceStateManager.UpdateAsync(
                            Commands.ProgramWaterDays(
                                this.SelectedProgramCode,
                                this.ScheduleType,
                                scheduleDays,
                                intervalDayCount,
                                intervalDayNext));
                    },
                this._deviceStateManager.Connection?.Device);

            // The page is popped after the device call completes, whatever that call's outcome
            // was.
            await this.NavigationService.PopAsync(true);
        }

        /// <summary>
        /// Gets the schedule days.
        /// </summary>
        /// <param name="daysOfWeek">
        /// The days of week.
        /// </param>
        /// <param name="isOddSelected">
        /// The is odd selected.
        /// </param>
        /// <returns>
        /// The schedule days.
        /// </returns>
        internal int GetScheduleDays(List<Day> daysOfWeek, bool isOddSelected)
        {
            var scheduleDay = 0;
            if (daysOfWeek != null)
            {
                // This assumes at least 7 entries in weekday bit order. A shorter list throws an
                // ArgumentOutOfRangeException.
                for (var index = 0; index < 7; index++)
                {
                    if (daysOfWeek[index].IsSelected)
                    {
                        // Bit i is set for entry i, so selecting entries 0 and 2 gives 1 + 4 = 5.
                        scheduleDay += (int)Math.Pow(2, index);
                    }
                }

                // Exactly one of Odd (128) or Even (256) is always added when days are given. A
                // null list returns 0 with neither bit set.
                scheduleDay += isOddSelected ? OddValue : EvenValue;
            }

            return scheduleDay;
        }


        /// <summary>
        /// Called when water every clicked.
        /// </summary>
        private async void OnWaterEveryClicked()
        {
            // The program code is passed forward so the picker can return it with the chosen day
            // count.
            await NavigationService.PushAsync<WaterDaysDayPickerPageViewModel>(vm => { vm.SelectedProgramCode = this.SelectedProgramCode; });
        }
    }
}
