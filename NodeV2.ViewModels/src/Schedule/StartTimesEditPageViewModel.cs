namespace NodeV2.ViewModels.Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using NodeV2.Language;
    using NodeV2.Service.Interface;
    using NodeV2.Services;
    using NodeV2.ViewModels.Dialogs;
    using NodeV2.ViewModels.Infrastructure;
    using NodeV2.ViewModels.Interfaces;

    using Xamarin.Forms;

    using XamarinUniversity.Infrastructure;

    /// <summary>
    /// Start times edit page view model.
    /// </summary>
    public class StartTimesEditPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The quick navigation timeout.
        /// </summary>
        internal static TimeSpan QuickNavigationTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The my maximum start times.
        /// </summary>
        internal const int MaxStartTimes = 8;

        /// <summary>
        /// The device info service.
        /// </summary>
        private readonly IDeviceInfoService _deviceInfoService;

        /// <summary>
        /// The _device state manager.
        /// </summary>
        private readonly IDeviceStateManager _deviceStateManager;

        /// <summary>
        /// The dialog service.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// The name helper.
        /// </summary>
        private readonly NameHelper _nameHelper;

        /// <summary>
        /// The start time text.
        /// </summary>
        private readonly string _startTimeText;

        /// <summary>
        /// The translation service.
        /// </summary>
        private readonly ITranslationService _translationService;

        /// <summary>
        /// The _is picker focused.
        /// </summary>
        private bool _isPickerFocused;

        /// <summary>
        /// The _selected time.
        /// </summary>
        private TimeSpan _selectedTime;

        /// <summary>
        /// The create new start time index.
        /// </summary>
        private const int _createNewStartTimeIndex = -1;

        /// <summary>
        /// The _number of minutes in one day.
        /// </summary>
        private const int _numberOfMinutesInOneDay = 1440;

        /// <summary>
        /// The value of a disabled start time.
        /// </summary>
        private const int _startTimeDisabledTime = 65535;

        /// <summary>
        /// The _selected start time index.
        /// </summary>
        internal int _selectedStartTimeIndex = _createNewStartTimeIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="StartTimesEditPageViewModel"/>
        /// class.
        /// </summary>
        /// <param name="navigationService">
        /// The navigation service.
        /// </param>
        /// <param name="translationService">
        /// The translation service.
        /// </param>
        /// <param name="deviceStateManager">
        /// The _device state manager.
        /// </param>
        /// <param name="dialogService">
        /// The dialog service.
        /// </param>
        /// <param name="deviceInfoService">
        /// The device info service.
        /// </param>
        public StartTimesEditPageViewModel(
            INavigationService navigationService,
            ITranslationService translationService,
            IDeviceStateManager deviceStateManager,
            IDialogService dialogService,
            IDeviceInfoService deviceInfoService)
            : base(
            navigationService,
            dialogService,
            translationService)
        {
            // Services are kept as fields because the command handlers and the translated label
            // properties use them after construction.
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _dialogService = dialogService;
            _deviceInfoService = deviceInfoService;
            _nameHelper = new NameHelper(_translationService, _deviceStateManager);

            // The collection is created before anything else because CanAddStartTimes reads its
            // Count and would throw on a null collection.
            this.StartTimes = new ObservableCollection<StationOperationTime>();
            this._startTimeText = this._translationService.Translate("StartTimeText");

            // Setting this through the property also raises CanAddStartTimes, so bound views start
            // with the add button state evaluated.
            this.IsPickerFocused = false;

            // These lists feed the pickers: hours run 0 to 11, while minutes and seconds both run
            // 0 to 58, because Enumerable.Range takes a count, not an upper bound.
            this.Hours = Enumerable.Range(0, 12).ToList();
            this.Minutes = Enumerable.Range(0, 59).ToList();
            this.Seconds = Enumerable.Range(0, 59).ToList();
            // This is only a placeholder title; SetTitleFromProgram replaces it with the program
            // name on every navigation to the page.
            this.Title = this.StartTimesLabel;
        }

        /// <summary>
        /// Gets the hours.
        /// </summary>
        public IEnumerable<int> Hours { get; }

        /// <summary>
        /// Gets the minutes.
        /// </summary>
        public IEnumerable<int> Minutes { get; }

        /// <summary>
        /// Gets the seconds.
        /// </summary>
        public IEnumerable<int> Seconds { get; }

        /// <summary>
        /// Gets or sets the selected program.
        /// </summary>
        public Program SelectedProgram { get; set; }

        /// <summary>
        /// Gets or sets the selected program code.
        /// </summary>
        public char SelectedProgramCode { get; set; }

        /// <summary>
        /// Gets a value indicating whether can add start times.
        /// </summary>
        public bool CanAddStartTimes => this.StartTimes.Count < MaxStartTimes && !IsPickerFocused;

        /// <summary>
        /// Gets or sets the start times.
        /// </summary>
        public ObservableCollection<StationOperationTime> StartTimes { get; set; }

        /// <summary>
        /// Gets or sets the selected time.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get
            {
                return this._selectedTime;
            }

            set
            {
                this.SetProperty(ref this._selectedTime, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is picker focused.
        /// </summary>
        public bool IsPickerFocused
        {
            get
            {
                return this._isPickerFocused;
            }

            set
            {
                this.SetProperty(ref this._isPickerFocused, value);
                // CanAddStartTimes depends on IsPickerFocused, so it is raised here to keep the
                // add button disabled while a picker is open.
                this.RaisePropertyChanged(nameof(this.CanAddStartTimes));
            }
        }

        /// <summary>
        /// Gets or sets the time the page was navigated away from.
        /// </summary>
        public DateTime NavigatedFromTime { get; set; }

        /// <summary>
        /// Gets the prepare to add new start time command.
        /// </summary>
        public ICommand PrepareToAddNewStartTimeCommand => new Command(this.PrepareToAddNewStartTime);

        /// <summary>
        /// Gets the delete start time command.
        /// </summary>
        public ICommand DeleteStartTimeCommand => new Command<int>(this.DeleteStartTime);

        /// <summary>
        /// Gets the edit start time command.
        /// </summary>
        public ICommand EditStartTimeCommand => new Command<int>(this.PrepareToEditStartTime);

        /// <summary>
        /// Gets the save program command.
        /// </summary>
        public ICommand SaveProgramCommand => new Command(this.SaveProgram);

        /// <summary>
        /// Gets the on time picker unfocused.
        /// </summary>
        public ICommand OnTimePickerUnfocused => new Command(this.SortTimesAndSetPickerFocus);

        /// <summary>
        /// Gets the on time picker focused.
        /// </summary>
        public ICommand OnTimePickerFocused => new Command(this.OnTimePickerFocusedCommand);

        /// <summary>
        /// Gets the time was set command.
        /// </summary>
        public ICommand TimeWasSetCommand => new Command<TimeSpan>(this.TimeWasSet);

        /// <summary>
        /// Gets the start times label text.
        /// </summary>
        public string StartTimesLabel => this._translationService.Translate("SchedulePageStartTimesLabel");

        /// <summary>
        /// Gets the add start time button label text.
        /// </summary>
        public string AddStartTimeButtonLabel => this._translationService.Translate("SchedulePageAddStartTimeButtonLabel");

        /// <summary>
        /// Gets the save button label text.
        /// </summary>
        public string SaveButtonLabel => this._translationService.Translate("SaveButtonLabel");

        /// <summary>
        /// Gets the delete button label text.
        /// </summary>
        public string DeleteButtonLabel => this._translationService.Translate("DeleteButtonLabel");

        /// <summary>
        /// The method will get called when the view model is navigated to.
        /// </summary>
        /// <returns>
        /// A Task.
        /// </returns>
        public override Task NavigatedToAsync()
        {
            // If this time is between 0 and QuickNavigationTimeout seconds of exit we
            // will not load programs.
            if (DateTime.Now - this.NavigatedFromTime > QuickNavigationTimeout)
            {
                // Reloading only after a gap longer than QuickNavigationTimeout keeps unsaved
                // edits when the user comes back within 15 seconds. On the first visit
                // NavigatedFromTime is DateTime.MinValue, so the data always loads.
                this.LoadProgramData(this.SelectedProgram);
            }

            // The title is set on every visit, even when the reload above is skipped.
            // SetTitleFromProgram runs after LoadProgramData, so it overrides the title
            // LoadProgramData sets from program.Name.
            this.SetTitleFromProgram(this.SelectedProgram);

            return Task.FromResult(0);
        }

        /// <summary>
        /// Sets the title from program.
        /// </summary>
        /// <param name="program">
        /// The program.
        /// </param>
        public virtual void SetTitleFromProgram(Program program)
        {
            // IndexOf returns -1 when the program is not in the current device list. That -1 is
            // passed straight on to the name helper.
            var index = _deviceStateManager.Current.Programs().IndexOf(program);

            var title = this._nameHelper.GetProgramNameByIndex(index);
            this.Title = title;
        }

        /// <summary>
        /// This method is to be called when the view model is navigated away from .
        /// </summary>
        /// <returns>True if no exception is triggered. False otherwise.</returns>
        public override bool NavigatedFrom()
        {
            // The time of leaving is recorded so NavigatedToAsync can tell a quick return from a
            // fresh visit.
            this.NavigatedFromTime = DateTime.Now;

            return true;
        }


        /// <summary>
        /// Sets the selectedStartTimeIndex to negative so we know we are not updating an existing one, but rather creating a new one
        /// </summary>
        private void PrepareToAddNewStartTime()
        {
            // The picker is reset to midnight before the count check, so it shows 00:00 even when
            // the limit alert is shown instead.
            SelectedTime = TimeSpan.Zero;
            if (this.StartTimes.Count == MaxStartTimes)
            {
                // At the limit the index is left unchanged, so a later TimeWasSet updates
                // whichever entry was last selected rather than adding a ninth time. The alert
                // task is not awaited.
                this._dialogService.ShowAlertAsync("WarningTitle", "MaximumStartTimesText", "Ok");
            }
            else
            {
                // The sentinel -1 makes TimeWasSet add a new entry instead of replacing an
                // existing one.
                _selectedStartTimeIndex = _createNewStartTimeIndex;
            }
        }


        /// <summary>
        /// Time selected.
        /// </summary>
        /// <param name="timeSelected">
        /// The time Selected.
        /// </param>
        private void TimeWasSet(TimeSpan timeSelected)
        {
            // The hh\:mm format shows only hours and minutes of the picked time.
            Trace.WriteLine($"{GetType().Name}.TimeWasSet:  {timeSelected:hh\\:mm}");

            // If we are updating an existing StartTime item instead of adding a new one
            // then we will not add a new one.
            if (_selectedStartTimeIndex == _createNewStartTimeIndex)
            {
                // Whether an entry is added or replaced depends only on _selectedStartTimeIndex,
                // which PrepareToAddNewStartTime or PrepareToEditStartTime must set first.
                this.CreateAndAddNewStartTime(timeSelected);
            }
            else
            {
                // Any index other than -1 is treated as a position in StartTimes. If it is out of
                // range, the indexer throws and the catch below logs the failure.
                this.UpdateExistingStartTime(timeSelected, _selectedStartTimeIndex);
            }
        }

        /// <summary>
        /// Update the start time at an existing index.
        /// </summary>
        /// <param name="timeSelected">
        /// The time selected.
        /// </param>
        /// <param name="startTimeIndex">
        /// The new start time's index.
        /// </param>
        private void UpdateExistingStartTime(TimeSpan timeSelected, int startTimeIndex)
        {
            // Find the selected start time, remove it, and add a new one is its place
            try
            {
                // Find the selected item to update by its Index value on the StartTime items in the collection.
                var selectedStartTime = this.StartTimes[startTimeIndex];

                // Remove selected object of type StartTime from collection.
                this.StartTimes.Remove(selectedStartTime);

                // Set the updated Time based off of what was Selected.
                selectedStartTime.Time = this._translationService.TranslateTime(timeSelected, this._deviceInfoService.Is24HourClock);
                // Minutes is set from TotalMinutes, so for example 06:30 is stored as 390. The
                // sort order and the picker's reset value both depend on this field.
                selectedStartTime.Minutes = (int)timeSelected.TotalMinutes;

                // Add the updated StartTime object to collection.
                this.StartTimes.Insert(this._selectedStartTimeIndex, selectedStartTime);
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and the sort and change notifications below
                // still run.
                Trace.TraceError($"{this.GetType().Name}.{nameof(this.UpdateExistingStartTime)}: Inputs passed in:  {nameof(timeSelected)}.TotalMinutes={timeSelected.TotalMinutes}, {nameof(startTimeIndex)}={startTimeIndex}.\n{ex}");
            }

            // Re-sorting after the update keeps StartTimes ordered by minutes and renumbers each
            // entry's Index to match its position.
            this.SortTimes();
            this.RaisePropertyChanged(nameof(this.StartTimes));
            this.RaisePropertyChanged(nameof(this.CanAddStartTimes));
        }

        /// <summary>
        /// Create and add a new start time object.
        /// </summary>
        /// <param name="timeSelected">
        /// The time Selected.
        /// </param>
        private void CreateAndAddNewStartTime(TimeSpan timeSelected)
        {
            // Intantiate new StartTime object and add it to collection of StartTimes.
            var startTimeCount = this.StartTimes.Count;

            // The new entry first gets Index equal to the previous count, which places it at the
            // end. SortTimes then renumbers it to its sorted position.
            this.StartTimes.Add(new StationOperationTime
            {
                Name = this._startTimeText,
                Time = this._translationService.TranslateTime(timeSelected, this._deviceInfoService.Is24HourClock),
                Index = startTimeCount,
                Minutes = (int)timeSelected.TotalMinutes
            });

            // Update the SelectedIndex to properly show current selected index.
            _selectedStartTimeIndex = startTimeCount;
            var newStartTime = this.StartTimes[startTimeCount];

            // After this sort, _selectedStartTimeIndex is moved to the new entry's sorted position.
            this.SortTimes();
            _selectedStartTimeIndex = newStartTime.Index;
            this.RaisePropertyChanged(nameof(this.StartTimes));
            this.RaisePropertyChanged(nameof(this.CanAddStartTimes));
        }

        /// <summary>
        /// The sort times and set picker focus.
        /// </summary>
        private void SortTimesAndSetPickerFocus()
        {
            // Sorting when the picker closes keeps the list ordered after any edit made while it
            // was open. Clearing the focus flag re-enables adding.
            this.SortTimes();
            this.IsPickerFocused = false;
        }

        /// <summary>
        /// The on time picker focused command.
        /// </summary>
        private void OnTimePickerFocusedCommand()
        {
            this.IsPickerFocused = true;
        }

        /// <summary>
        /// Sort times by the time selected.
        /// </summary>
        private void SortTimes()
        {
            // SortTimes builds a new collection and assigns it to StartTimes, so bindings and any
            // code holding the old instance see a different object afterwards.
            var sortedStartTimes = new ObservableCollection<StationOperationTime>(this.StartTimes);
            CollectionExtensions.BubbleSort(sortedStartTimes, StationOperationTime.SortByMinutes(), false);

            for (var i = 0; i < sortedStartTimes.Count; i++)
            {
                // Index is rewritten to match the sorted position, and both DeleteStartTime and
                // PrepareToEditStartTime look entries up by this value.
                sortedStartTimes[i].Index = i;
            }

            // Assigned once the indexes are rewritten, so the rows built from it pass the new ones.
            this.StartTimes = sortedStartTimes;
            this.RaisePropertyChanged(nameof(this.StartTimes));
        }

        /// <summary>
        /// Loads the program.
        /// </summary>
        /// <param name="program">The program.</param>
        private void LoadProgramData(Program program)
        {
            // Read in the program start times.
            var orderedDates = program.StartTimes?.OrderBy(x => x).ToArray();

            // Clear out StartTimes collection because we are only removing one item at a time.
            // We are re-loading all start times from the current program.
            StartTimes.Clear();

            // A program with no start times leaves the list empty, and the title and
            // CanAddStartTimes are not updated on this path.
            if (orderedDates == null)
            {
                return;
            }

            for (var i = 0; i < orderedDates.Length; i++)
            {
                // Slots holding 65535 mean "disabled" and are skipped, so the Index values can
                // have gaps until SortTimes renumbers them.
                if (orderedDates[i] != _startTimeDisabledTime)
                {
                    StartTimes.Add(new StationOperationTime
                    {
                        Index = i,
                        Name = this._startTimeText,
                        Time = _translationService.TranslateTime(
                            TimeSpan.FromMinutes(orderedDates[i]),
                            _deviceInfoService.Is24HourClock),
                        Minutes = orderedDates[i] % _numberOfMinutesInOneDay
                    });
                }
            }

            // The times are already ordered here, so the sort mainly makes Index contiguous from 0
            // again.
            this.SortTimes();
            this.Title = program.Name;

            // The count may have changed, so the add button state is refreshed.
            this.RaisePropertyChanged(nameof(this.CanAddStartTimes));
        }

        /// <summary>
        /// Saves the program.
        /// </summary>
        private async void SaveProgram()
        {
            // The minutes are re-derived by parsing the display text, so they depend on
            // DateTime.Parse accepting TranslateTime's output in the current culture.
            var startTimesInMinutes = (from x in StartTimes
                                       select (int)DateTime.Parse(x.Time).TimeOfDay.TotalMinutes).OrderBy(x => x)
                .ToList();

            // Pad the list with disabled times so there are 8 start times
            while (startTimesInMinutes.Count < MaxStartTimes)
            {
                // The device always receives exactly MaxStartTimes (8) values. For example, times
                // [360, 1080] are sent as [360, 1080, 65535, 65535, 65535, 65535, 65535, 65535].
                startTimesInMinutes.Add(_startTimeDisabledTime);
            }

            await this.CallDeviceAsync(
                async () =>
                    {
                        // Start times are sent for SelectedProgramCode, not for the
                        // SelectedProgram object.
                        await this._deviceStateManager.UpdateAsync(
                            Commands.ProgramStartTimes(
                                this.SelectedProgramCode,
                                startTimesInMinutes.ToArray()));
                    },
                this._deviceStateManager.Connection?.Device);

            // The pop happens after CallDeviceAsync completes, whatever that call's outcome was.
            await NavigationService.PopAsync<SchedulePageViewModel>(
                (vm) =>
                    {
                        // After the program has been saved, set the selected program index on the view model to the SelectedProgramIndex object
                        // A property on StartTimesEditPageViewModel
                        // This will update everything in the UI
                        vm.SelectedProgramCode = SelectedProgramCode;
                    });
        }

        /// <summary>
        /// The delete start time.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        private void DeleteStartTime(int index)
        {
            // input validation.
            if (index < 0 || index >= MaxStartTimes)
            {
                // Indexes outside 0 to 7 are ignored. Notifications and sorting are skipped as
                // well.
                return;
            }

            // The entry is found by its Index property rather than by its position. If no entry
            // matches, IndexOf on null gives -1 and nothing is removed.
            var itemToDelete = StartTimes.FirstOrDefault(x => x.Index == index);

            var itemToDeleteIndex = StartTimes.IndexOf(itemToDelete);
            if (itemToDeleteIndex >= 0)
            {
                StartTimes.RemoveAt(itemToDeleteIndex);
            }

            // The notification is raised before SortTimes, so it refers to the collection that
            // SortTimes then replaces.
            RaisePropertyChanged(nameof(CanAddStartTimes));
            SortTimes();
        }

        /// <summary>
        /// Sets the selected index to an existing start time, so you can either update or delete it.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        private void PrepareToEditStartTime(int index)
        {
            // An index with no matching entry is still stored, and a later TimeWasSet will use it
            // as a position in StartTimes.
            _selectedStartTimeIndex = index;

            // Updates the time so when clicked on, will reflect the selected item's time
            var startTime = this.StartTimes.FirstOrDefault(x => x.Index == this._selectedStartTimeIndex)
                            ?? StartTimes.LastOrDefault();

            // StartTime can't be null
            if (startTime != null)
            {
                // The picker is preloaded with the entry's stored minutes. When no Index matches,
                // it falls back to the last entry.
                SelectedTime = TimeSpan.FromMinutes(startTime.Minutes);
            }
        }
    }
}
