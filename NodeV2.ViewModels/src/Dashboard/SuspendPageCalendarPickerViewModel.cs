/*
 * Backs the calendar page pushed from SuspendPageViewModel, where the user picks the last day of a
 * watering suspension between today and 99 days ahead. On arrival the picked date starts at the
 * controller's stored ProgrammableDaysOff date. Selecting a date turns it into a whole-day
 * Duration counted from today and updates DaysLabel. Saving writes the date to the device, reads
 * the controller back, and pops to SuspendPageViewModel, handing it Duration and SelectedDate.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Dashboard
{
    public class SuspendPageCalendarPickerViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private int _duration;
        private DateTime _selectedDate;
        private string _daysLabel;
        private DateTime _minDate;
        private DateTime _maxDate;

        public SuspendPageCalendarPickerViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager) : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            DateSelectedCommand = new Command(DateSelected);
            SaveDaysOffCommand = new Command(async () => await SaveAsync());
            MinDate = DateTime.Today;
            // Allows dates from today through today plus 99 days.
            MaxDate = MinDate.AddDays(99);
        }

        public Command DateSelectedCommand { get; }

        public Command SaveDaysOffCommand { get; set; }

        public string TodayDateText => _translationService.TranslateDateWithWeekday(DateTime.Today);

        public string SaveLabel => _translationService.Translate("SaveButtonLabel");

        public string DurationLabel => _translationService.Translate("SuspendDurationLabel");

        public DateTime MinDate { get => _minDate; set => SetProperty(ref _minDate, value); }

        public DateTime MaxDate { get => _maxDate; set => SetProperty(ref _maxDate, value); }

        public int Duration { get => _duration; set => SetProperty(ref _duration, value); }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
                RaisePropertyChanged(nameof(SelectedDayText));
            }
        }

        public string DaysLabel { get => _daysLabel; set => SetProperty(ref _daysLabel, value); }

        public string SelectedDayText
        {
            // Today or any earlier date shows the "SuspendLastDay" text instead of a dated label.
            get => SelectedDate <= DateTime.Today ? _translationService.Translate("SuspendLastDay") : _translationService.TranslateDateWithWeekday(SelectedDate);
        }

        public override Task NavigatedToAsync()
        {
            // .Date drops the time of day, so Duration counts whole days from midnight.
            SelectedDate = _deviceStateManager.Current.Controller.ProgrammableDaysOff.UnixTimestampToDateTime().Date;

            return base.NavigatedToAsync();
        }

        private void DateSelected()
        {
            // Example: today the 10th and the 13th selected gives 3; the cast truncates, and past
            // dates clamp to 0.
            Duration = Math.Max(0, (int)(SelectedDate.Subtract(DateTime.Today).TotalDays));
            // DaysLabel is set only here, so it stays empty until the user selects a date.
            SetDaysLabel();
        }

        private async Task SaveAsync()
        {
            // A default date skips the device write, but the page still pops and passes back its
            // values.
            if (SelectedDate.Date != default)
            {
                var newDaysOff = (long)SelectedDate.Date.ToUnixTimestamp();
                await CallDeviceAsync(async () =>
                {
                    await _deviceStateManager.UpdateAsync(Commands.SetProgrammableDaysOff(newDaysOff));
                    // The controller part is read back after a 100 ms pause; SuspendPageViewModel
                    // later reads ProgrammableDaysOff from Current.Controller.
                    await Task.Delay(100);
                    await _deviceStateManager.ReadPartAsync<ControllerWrapper>(Commands.ReadController);
                }, _deviceStateManager.Connection?.Device);
            }
            // With Duration above 0 and a set date, SuspendPageViewModel.NavigatedToAsync then
            // pops itself as well, since the save has already happened here.
            await NavigationService.PopAsync<SuspendPageViewModel>((vm) =>
            {
                vm.Duration = Duration;
                vm.SelectedDate = SelectedDate;
            });
        }

        private void SetDaysLabel()
        {
            // Picks the plural unit name unless Duration is exactly 1, so 0 and 5 are plural and 1
            // is singular.
            var label = _translationService.Translate(TimeUnits.Days.GetTimeUnitTranslationName(false, Duration != 1));
            // The first letter is upper-cased; a null label or one of length 0 or 1 leaves
            // DaysLabel as it was.
            if (label?.Length > 1)
            {
                DaysLabel = label[0].ToString().ToUpper() + label.Substring(1);
            }
        }
    }
}
