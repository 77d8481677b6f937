/*
 * Runs a modal popup that asks for the controller's current passcode and reports the outcome to
 * its opener through ResultSetter. Accept first checks that the entry parses as an integer, then
 * tries a PIN login through the device state manager. On success it closes the popup and passes
 * back the PIN. A false result or any exception shows the invalid-PIN message. Dismiss closes the
 * popup with a failed result and no passcode. A busy count keeps AcceptCommand disabled while an
 * attempt runs.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class EnterPasscodePopupViewModel : PageViewModelBase
    {
        readonly IDeviceStateManager _deviceStateManager;
        readonly ITranslationService _translationService;

        string _devicePin;
        bool _showInvalidPinMessage;

        public EnterPasscodePopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;

            // The can-execute reads IsBusy, so AcceptAsync calls ChangeCanExecute after each
            // change to the busy count.
            AcceptCommand = new Command(async () => await AcceptAsync(), () => !IsBusy);
            DismissCommand = new Command(async () => await DismissAsync());

            TextEnterCurrentPasscode = translationService.Translate("EnterCurrentPasscodePrompt");
            TextCancel = translationService.Translate("Cancel");
            TextConfirm = translationService.Translate("Confirm");
        }

        public string TextEnterCurrentPasscode { get; set; }
        public string TextCancel { get; set; }
        public string TextConfirm { get; set; }

        public Command DismissCommand { get; set; }
        public Command AcceptCommand { get; set; }

        public string DevicePin
        {
            get => _devicePin;
            set => SetProperty(ref _devicePin, value);
        }

        public bool ShowInvalidPinMessage
        {
            get => _showInvalidPinMessage;
            set => SetProperty(ref _showInvalidPinMessage, value);
        }

        public string InvalidPinMessage => _translationService.Translate("InvalidPinMessage");

        /// <summary>
        /// Must be assigned by the opener before Accept or Dismiss closes the popup, since
        /// PopInternalAsync uses it without a null check.
        /// </summary>
        public ISetResultValue<PasscodeResult> ResultSetter { get; internal set; }

        async Task AcceptAsync()
        {
            IncrementBusyCount();
            AcceptCommand.ChangeCanExecute();

            try
            {
                // Clears the message left by any earlier attempt before a new one starts.
                ShowInvalidPinMessage = false;

                // Only the format is checked here, and the parsed number is thrown away. "0123"
                // passes, while an empty, null or "12a" entry fails without contacting the device.
                if (!int.TryParse(DevicePin, out _))
                {
                    ShowInvalidPinMessage = true;
                    return;
                }

                var loginSucceeded =
                    await this.GetDeviceAsync(async () => await _deviceStateManager.LoginUsingPinAsync(_devicePin), _deviceStateManager.Connection.Device);

                // A result that matches neither true nor false leaves the message hidden and the
                // popup open.
                if (loginSucceeded is true)
                {
                    await PopInternalAsync(true);
                    return;
                }

                if (loginSucceeded is false)
                {
                    ShowInvalidPinMessage = true;
                    // Because the busy count is released only in finally, the button stays
                    // disabled for one more second after a wrong PIN.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception)
            {
                // Any exception from the login is shown as an invalid PIN and is not rethrown.
                ShowInvalidPinMessage = true;
            }
            finally
            {
                // Runs on every path, including the early return for a non-numeric entry, so the
                // button is always re-enabled.
                DecrementBusyCount(true);
                AcceptCommand.ChangeCanExecute();
            }

        }

        async Task PopInternalAsync(bool succeeded)
        {
            // The passcode is only carried back on success, so a dismissal yields a null Passcode
            // with PasscodeSucceeded false.
            ResultSetter.SetResultValue(new PasscodeResult { Passcode = succeeded ? DevicePin : null, PasscodeSucceeded = succeeded });
            await NavigationService.PopModalAsync(true);
        }

        async Task DismissAsync()
        {
            await PopInternalAsync(false);
        }
    }
}
