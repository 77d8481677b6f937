/*
 * Runs the settings page that edits the controller's delay between stations, using a time picker
 * limited to 10 to 14400 seconds. On arrival, whether the delay is on is worked out from the
 * controller's current StationDelay. The toggle command flips that flag, and when it turns the
 * delay off it also zeroes the picker and saves at once. Saving sends the picked seconds, or 0
 * while disabled, through CallDeviceAsync and then pops the page. SaveCommand's can-execute is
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
    public class DelayBetweenStationsPageViewModel : BaseTimePickerPageViewModel
    {
        readonly ITranslationService _translationService;
        readonly IDeviceStateManager _deviceStateManager;

        /// <summary>
        /// Backing field for DelayEnabled: set from the controller on arrival, then flipped by the
        /// toggle command.
        /// </summary>
        bool _delayEnabled;

        public DelayBetweenStationsPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager)
            :base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            Title = _translationService.Translate("SettingsDelayBetweenStationsLabel");

            // CanSave is only re-queried when ChangeCanExecute is called, which the
            // SelectedTimeSpan setter does.
            SaveCommand = new Command(async _ => await SaveAsync(_), CanSave);
            ToggleDelayCommand = new Command(async _ => await ToggleDelayAsync(_));

        }

        public override int MinimumTimeInSeconds => 10;

        /// <summary>
        /// 14400 seconds is four hours.
        /// </summary>
        public override int MaximumTimeInSeconds => 14400;

        public override TimeSpan? SelectedTimeSpan
        {
            get => _selectedTimeSpan;

            set
            {
                SetProperty(ref _selectedTimeSpan, value);
                // Lets bound controls re-ask CanSave, e.g. going from 5 s (disabled) to 10 s
                // (enabled).
                SaveCommand.ChangeCanExecute();
            }
        }

        public bool DelayEnabled
        {
            get => _delayEnabled;

            set
            {
                SetProperty(ref _delayEnabled, value);
                // ToggleDelayButtonText is computed from DelayEnabled, so it gets no change notice
                // of its own unless one is raised here.
                RaisePropertyChanged(nameof(ToggleDelayButtonText));
            }
        }

        public Command SaveCommand { get; }

        public Command ToggleDelayCommand { get; }

        public string SaveText => _translationService.Translate("SaveButtonLabel");

        public string ToggleDelayButtonText
        {
            get
            {
                if (!DelayEnabled)
                    return _translationService.Translate("SettingsTurnOn");
                return _translationService.Translate("SettingsTurnOff");
            }
        }


        /// <summary>
        /// Both bounds are passed to TranslateSecondsMultipleUnits with minutes as the unit and
        /// inserted into the prompt.
        /// </summary>
        public string SelectValueBetweenText =>
            _translationService.Translate("SettingsSelectValueBetween",
                 _translationService.TranslateSecondsMultipleUnits(MinimumTimeInSeconds, TimeUnits.Minutes),
                 _translationService.TranslateSecondsMultipleUnits(MaximumTimeInSeconds, TimeUnits.Minutes));

        public override async Task NavigatedToAsync()
        {
            // Any StationDelay above zero counts as enabled, and exactly 0 counts as off.
            DelayEnabled = _deviceStateManager.Current.Controller.StationDelay > 0;

            await base.NavigatedToAsync();
        }

        async Task SaveAsync(object arg)
        {
            // The ?? binds tighter than ?:, so when enabled a null span gives 0, and a span of
            // 90.7 s is truncated by the int cast to 90. When disabled the result is always 0.
            var numberOfSeconds = DelayEnabled ? (int?) SelectedTimeSpan?.TotalSeconds ?? 0 : 0;
            await CallDeviceAsync(() => _deviceStateManager.UpdateAsync(Commands.DelayBetweenStations(numberOfSeconds)), _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync(true);
        }


        async Task ToggleDelayAsync(object arg)
        {
            DelayEnabled = !DelayEnabled;
            // Turning the delay on only flips the flag, and the user still has to pick a time and
            // tap Save. Turning it off saves 0 at once, which leaves the page.
            if (!DelayEnabled)
            {
                // Zero is below the 10 s minimum, so this also disables SaveCommand through the
                // setter.
                SelectedTimeSpan = TimeSpan.Zero;
                await SaveAsync(null);
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and a null SelectedTimeSpan compares false under the lifted
        /// operators, so Save stays disabled with no selection.
        /// </summary>
        bool CanSave(object arg) => SelectedTimeSpan >= TimeSpan.FromSeconds(MinimumTimeInSeconds) && SelectedTimeSpan <= TimeSpan.FromSeconds(MaximumTimeInSeconds);
    }
}
