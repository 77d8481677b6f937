/*
 * View model for the screen that sets, changes or removes the controller's passcode. The caller
 * sets HasPasscode before NavigatedToAsync, which then swaps the add texts for edit texts, and the
 * toggle command flips IsPasscodeOff and its own label. Saving sends "0" when the passcode is
 * being turned off, or otherwise a validated four-character PIN. It writes the PIN through the
 * device state manager, then pops back to ControllerSettingsPageViewModel with the new passcode
 * state. The busy count is raised for the whole save and disables SavePinCommand meanwhile.
 */
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Service.Interface;
using System;
using System.Threading.Tasks;
using NodeV2.Language;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class AddEditPasscodePageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly IDataService _dataService;

        public Command SavePinCommand { get; }

        public AddEditPasscodePageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDeviceStateManager deviceStateManager,
            IDataService dataService)
                            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _dataService = dataService;
            // The can-execute check reads IsBusy, so it only changes after ChangeCanExecute is
            // raised, as SavePinAsync does around its work.
            SavePinCommand = new Command(async () => { await SavePinAsync(); }, () => !IsBusy);
            Title = _translationService.Translate("SettingsAddPasscode");
            AddEditPasscodeLabel = _translationService.Translate("SettingsCreatePasscodeLabel");

            ToggleOffText = _translationService.Translate("SettingsTurnOff");
            // Each press flips IsPasscodeOff; the label then offers the opposite action, Turn On
            // while the passcode is marked off.
            ToggleOffCommand = new Command(() =>
            {
                IsPasscodeOff = !IsPasscodeOff;
                ToggleOffText = IsPasscodeOff ? _translationService.Translate("SettingsTurnOn") : _translationService.Translate("SettingsTurnOff");
            });
        }

        public string SaveText => _translationService.Translate("SaveButtonLabel");

        private string _toggleOffText;
        public string ToggleOffText
        {
            get => _toggleOffText;
            set => SetProperty(ref _toggleOffText, value);
        }

        public string PasscodeWillBeRemovedText => _translationService.Translate("PasscodeWillBeRemovedLabel");

        public Command ToggleOffCommand { get; set; }

        private bool _hasPasscode;
        public bool HasPasscode
        {
            get => _hasPasscode;
            set => SetProperty(ref _hasPasscode, value);
        }

        private bool _isPasscodeOff;
        public bool IsPasscodeOff
        {
            get => _isPasscodeOff;
            set => SetProperty(ref _isPasscodeOff, value);
        }

        private string _devicePin;
        public string DevicePin
        {
            get => _devicePin;
            set => SetProperty(ref _devicePin, value);
        }

        private string _addEditPasscodeLabel;
        public string AddEditPasscodeLabel
        {
            get => _addEditPasscodeLabel;
            set => SetProperty(ref _addEditPasscodeLabel, value);
        }

        private bool _showErrorMessage;
        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set => SetProperty(ref _showErrorMessage, value);
        }

        public string PasscodeValidationErrorMessage => _translationService.Translate("PasscodeValidationErrorMessage");

        public override Task NavigatedToAsync()
        {
            // HasPasscode must already be set by the navigating page; otherwise the add title and
            // label from the constructor stay.
            if (HasPasscode)
            {
                Title = _translationService.Translate("SettingsEditPasscode");
                AddEditPasscodeLabel = _translationService.Translate("SettingsEditPasscodeLabel");
            }
            return Task.FromResult(0) ;
        }

        private async Task SavePinAsync()
        {
            IncrementBusyCount();
            SavePinCommand.ChangeCanExecute();
            try
            {
                // Turning the passcode off is stored as the PIN "0", and any typed PIN is ignored
                // in that case.
                if(IsPasscodeOff)
                {
                    var passCode = 0;
                    await SetPasscodeAndPopAsync(passCode.ToString());
                }
                else if (DevicePin?.Length == 4 && Int32.TryParse(DevicePin, out var passCode))
                {
                    // A PIN counts as valid when it is exactly four characters and parses as an
                    // Int32, e.g. "1234"; anything else, null included, shows the validation
                    // message and skips the device call.
                    ShowErrorMessage = false;
                    await SetPasscodeAndPopAsync(DevicePin);
                }
                else
                {
                    ShowErrorMessage = true;
                    return;
                }
            }
            finally
            {
                // Runs on every path, including the invalid-PIN return and a failed device call,
                // so the save button is re-enabled.
                DecrementBusyCount();
                SavePinCommand.ChangeCanExecute();
            }
        }

        private async Task SetPasscodeAndPopAsync(string devicePin)
        {
            // The PIN is written through CallDeviceAsync with the connected device, which is null
            // when there is no connection; the pop only follows once that call returns.
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.SetPinAsync(devicePin);
            },
            _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync<ControllerSettingsPageViewModel>(vm =>
            {
                // The settings page is told whether a passcode now exists.
                vm.HasPasscode = !IsPasscodeOff;
            });
        }
    }
}
