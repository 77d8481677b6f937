/*
 * Backs the suspend-watering page, which shows how many days watering is suspended and the date
 * range up to the chosen last day. The range is picked on SuspendPageCalendarPickerViewModel,
 * which saves to the device itself and writes Duration and SelectedDate back into this view model
 * before returning. On its own, this page reads the suspension from the controller's
 * ProgrammableDaysOff timestamp, can clear it locally, and can write SelectedDate to the device.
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
    public class SuspendPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private int _duration;
        private DateTime _selectedDate;
        private bool _buttonIconVisible;
        private string _buttonText;

        public SuspendPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager) : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            SaveDaysOffCommand = new Command(async () => await SaveDaysOffAsync());
            ShowCalendarCommand = new Command(async () => await NavigateToCalendarAsync());
            RemoveDaysOffCommand = new Command(RemoveDaysOff);

            Title = _translationService.Translate("SuspendWateringTitle");
        }

        public string RemoveDaysOffLabel => _translationService.Translate("RemoveDaysOffLabel");

        public string SaveLabel => _translationService.Translate("SaveButtonLabel");

        public string DurationLabel => _translationService.Translate("SuspendDurationLabel");

        public string SuspendPageSuspendWateringLabel => _translationService.Translate("SuspendPageSuspendWateringLabel");

        public string ButtonText { get => _buttonText; set => SetProperty(ref _buttonText, value); }

        /// <summary>
        /// Notifies IsDurationSet and DurationText as well, because both are computed from
        /// Duration.
        /// </summary>
        public int Duration
        {
            get => _duration;
            set
            {
                SetProperty(ref _duration, value);
                RaisePropertyChanged(nameof(IsDurationSet));
                RaisePropertyChanged(nameof(DurationText));
            }
        }

        public bool IsDurationSet => Duration > 0;

        public bool ButtonIconVisible { get => _buttonIconVisible; set => SetProperty(ref _buttonIconVisible, value); }

        /// <summary>
        /// Shows the bare day count, e.g. "5", or the "NotSet" text when Duration is 0 or below.
        /// </summary>
        public string DurationText => Duration >= 1 ? Duration.ToString() : _translationService.Translate("NotSet");

        public DateTime SelectedDate { get => _selectedDate; set => SetProperty(ref _selectedDate, value); }

        public Command SaveDaysOffCommand { get; set; }

        public Command ShowCalendarCommand { get; set; }

        public Command RemoveDaysOffCommand { get; set; }

        public override async Task NavigatedToAsync()
        {
            // Duration above 0 together with a set date only happens when the calendar page has
            // saved and returned, so this page closes too.
            if (Duration > 0)
            {
                if (SelectedDate != default)
                {
                    await NavigationService.PopAsync(true);
                    await base.NavigatedToAsync();
                    return;
                }
            }

            // A Duration passed back with a default date is kept; only a zero Duration is
            // recomputed from the controller, e.g. a timestamp five days ahead gives 5 and a past
            // one gives 0.
            if (Duration <= 0)
            {
                var today = DateTime.Today;
                var selectedDay = _deviceStateManager.Current.Controller.ProgrammableDaysOff.UnixTimestampToDateTime();
                Duration = Math.Max(0, (int)(selectedDay.Subtract(today).TotalDays));
            }

            // The date is always reloaded from the controller, replacing any date the calendar
            // page passed back.
            SelectedDate = _deviceStateManager.Current.Controller.ProgrammableDaysOff.UnixTimestampToDateTime().Date;

            SetSelectedDaysDisplay();
            await base.NavigatedToAsync();
        }

        private void SetSelectedDaysDisplay()
        {
            var dateFormat = _translationService.Translate("SuspendPageDateFormatting");
            // Example: with Duration 5, the result is today and SelectedDate, each in the
            // translated "SuspendPageDateFormatting" format, joined by " - "; with Duration below
            // 1 it is the "SelectDaysLabel" text.
            ButtonText = Duration < 1 ? _translationService.Translate("SelectDaysLabel") : $"{DateTime.Today.ToString(dateFormat)} - {SelectedDate.ToString(dateFormat)}";
        }

        private async Task SaveDaysOffAsync()
        {
            // After RemoveDaysOff this writes the timestamp of default(DateTime).
            var newDaysOff = (long)SelectedDate.Date.ToUnixTimestamp();
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.UpdateAsync(Commands.SetProgrammableDaysOff(newDaysOff));
                await Task.Delay(100);
                await _deviceStateManager.ReadPartAsync<ControllerWrapper>(Commands.ReadController);
            }, _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync(true);
        }

        /// <summary>
        /// The backing fields are cleared directly, so no change notifications fire and the page
        /// display is left as it was while the calendar is open.
        /// </summary>
        private async Task NavigateToCalendarAsync()
        {
            // Cleared so that only values passed back by the calendar page count as returned.
            _duration = 0;
            _selectedDate = default;
            await NavigationService.PushAsync<SuspendPageCalendarPickerViewModel>();
        }

        /// <summary>
        /// Only local state changes here; the device keeps its value until SaveDaysOffCommand runs.
        /// </summary>
        private void RemoveDaysOff()
        {
            Duration = 0;
            SelectedDate = default;
            SetSelectedDaysDisplay();
        }
    }
}
