/*
 * Runs the settings page for the controller's manual run time, using a time picker limited to 60
 * to 43200 seconds with seconds hidden. On arrival it loads the controller's current ManualRunTime
 * into the picker. Save sends the chosen number of seconds through CallDeviceAsync and pops the
 * page. SaveCommand is enabled only while the selection lies within the bounds, and this is
 * re-checked on every change of SelectedTimeSpan.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.UserControls;

namespace NodeV2.ViewModels.Settings
{
    public class ManualRunTimePageViewModel : BaseTimePickerPageViewModel
    {
        readonly ITranslationService _translationService;
        readonly IDeviceStateManager _deviceStateManager;

        public ManualRunTimePageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager)
            :base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            Title = _translationService.Translate("SettingsManualRunTimeLabel");

            SaveCommand = new Command(async _ => await SaveAsync(), CanSave);
            // Turns off the seconds part of the base picker.
            ShouldShowSeconds = false;
        }

        /// <summary>
        /// 60 seconds is one minute.
        /// </summary>
        public override int MinimumTimeInSeconds => 60;

        /// <summary>
        /// 43200 seconds is twelve hours.
        /// </summary>
        public override int MaximumTimeInSeconds => 43200;

        public override TimeSpan? SelectedTimeSpan
        {
            get => _selectedTimeSpan;

            set
            {
                SetProperty(ref _selectedTimeSpan, value);
                // Lets bound controls re-ask CanSave, e.g. going from 30 s (disabled) to 60 s
                // (enabled).
                SaveCommand.ChangeCanExecute();
            }
        }

        public Command SaveCommand { get; set; }

        public string SaveText => _translationService.Translate("SaveButtonLabel");

        public string SetManualRunTimeText => _translationService.Translate(
            "SettingsSetManualRunTime",
            _translationService.TranslateSecondsMultipleUnits(MinimumTimeInSeconds, TimeUnits.Minutes),
            _translationService.TranslateSecondsMultipleUnits(MaximumTimeInSeconds, TimeUnits.Minutes));

        public override Task NavigatedToAsync()
        {
            // A stored value outside the bounds, such as 0, still loads, but Save stays disabled
            // until the user changes it.
            SelectedTimeSpan = TimeSpan.FromSeconds(_deviceStateManager.Current.Controller.ManualRunTime);
            return base.NavigatedToAsync();
        }

        async Task SaveAsync()
        {
            // A null span falls back to 30 minutes (1800 s), and a fractional span is truncated,
            // e.g. 90.5 s becomes 90.
            var numberOfSeconds = (int) (SelectedTimeSpan?.TotalSeconds ?? TimeSpan.FromMinutes(30).TotalSeconds);

            await CallDeviceAsync(() => _deviceStateManager.UpdateAsync(Commands.SetManualRuntime(numberOfSeconds)), _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync(true);
        }

        /// <summary>
        /// Both bounds are inclusive, and a null selection compares false, which disables Save.
        /// </summary>
        bool CanSave(object arg) => SelectedTimeSpan >= TimeSpan.FromSeconds(MinimumTimeInSeconds) && SelectedTimeSpan <= TimeSpan.FromSeconds(MaximumTimeInSeconds);
    }
}
