namespace NodeV2.ViewModels.Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using NodeV2.Language;
    using NodeV2.ViewModels.Dialogs;
    using NodeV2.ViewModels.Infrastructure;

    using Xamarin.Forms;

    /// <summary>
    /// Water Days Day Picker Page View Model
    /// </summary>
    public class WaterDaysDayPickerPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The _translation service.
        /// </summary>
        private readonly ITranslationService _translationService;

        /// <summary>
        /// The day selected.
        /// </summary>
        private int _daySelected;

        /// <summary>
        /// Gets or sets the days in month.
        /// </summary>
        public IEnumerable<int> DaysInMonth { get; set; }

        /// <summary>
        /// Gets or sets the day selected.
        /// </summary>
        public int DaySelected
        {
            get
            {
                return this._daySelected;
            }

            set
            {
                // There is no equality check, so picking the same day again still runs
                // OnDaySelected.
                this._daySelected = value;
                // Assigning a day closes this page, so a value set from the binding acts as a
                // command.
                this.OnDaySelected(value);
            }
        }

        /// <summary>
        /// Gets the no days label.
        /// </summary>
        public string NoDaysLabel => this._translationService.Translate("NoDaysLabel");

        /// <summary>
        /// Gets the selected program code.
        /// </summary>
        public char SelectedProgramCode { get; internal set; }

        /// <summary>
        /// Gets or sets the is no days selected command.
        /// </summary>
        public Command NoDaysSelectedCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaterDaysDayPickerPageViewModel"/> class.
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
        public WaterDaysDayPickerPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            this._translationService = translationService;

            // Range 1-31 contains max # of days selectable.
            this.DaysInMonth = Enumerable.Range(1, 31).ToList();
            this.Title = translationService.Translate("WaterDaysDayPickerPageTitle");

            // A day count of 0 is sent back to the water days page, which then falls back from the
            // interval type to the day schedule on save.
            this.NoDaysSelectedCommand = new Command(() => { this.SetSelectedDays(0); });
        }

        /// <summary>
        /// Called when day selected changes
        /// </summary>
        /// <param name="day">
        /// The day.
        /// </param>
        private void OnDaySelected(int day)
        {
            // Zero is ignored here because 0 is the picker's default, and an unset program code
            // ('\0') means there is no program to return to. Such values are only traced.
            if (day == 0 || this.SelectedProgramCode == '\0')
            {
                Trace.WriteLine($"### Day: {day}, Selected Program: {SelectedProgramCode}");
            }
            else
            {
                this.SetSelectedDays(day);
            }
        }

        /// <summary>
        /// Sets the selected days on the schedule
        /// </summary>
        /// <param name="day">
        /// The day.
        /// </param>
        private void SetSelectedDays(int day)
        {
            NavigationService.PopAsync<WaterDaysPageViewModel>(
                vm =>
                    {
                        // 2 is the value SaveWateringMode checks for the interval type. IsEditMode
                        // stops LoadWateringSchedule from overwriting these values with the stored
                        // program data.
                        vm.ScheduleType = 2;
                        vm.SelectedWaterEveryNDays = day;
                        vm.SelectedProgramCode = SelectedProgramCode;
                        vm.IsEditMode = true;
                    });
        }
    }
}
