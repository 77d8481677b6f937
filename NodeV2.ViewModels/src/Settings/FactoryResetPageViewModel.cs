/*
 * Performs a controller factory reset as soon as the page is shown, then returns to settings. It
 * removes the locally stored data for the connected controller, sends the reset command with a
 * 30-second timeout, disconnects, waits for the device to reboot and tries to reconnect. After a
 * successful reconnect it saves the new device, rereads all controller state, pushes the current
 * time and copies the controller's name onto the device's advertised and display names. Whatever
 * the outcome, the finally block pops the modal to SettingsPageViewModel and gives it the current
 * controller name.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class FactoryResetPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Time allowed for the controller to restart between the disconnect and the reconnect
        /// attempt.
        /// </summary>
        static TimeSpan DeviceRebootTime = TimeSpan.FromSeconds(15.0);

        readonly IDataService _dataService;
        readonly IDeviceStateManager _deviceStateManager;
        readonly ISleeper _sleeper;

        string _factoryResetInProgressLabel;

        public FactoryResetPageViewModel(
            INavigationService navigationService,
            ITranslationService translationService,
            IDialogService dialogService,
            IDataService dataService,
            IDeviceStateManager deviceStateManager,
            ISleeper sleeper)
            : base(navigationService, dialogService, translationService)
        {
            _dataService = dataService;
            _deviceStateManager = deviceStateManager;
            _sleeper = sleeper;

            Title = translationService.Translate("FactoryResetTitle");

            FactoryResetInProgressLabel = translationService.Translate("FactoryResetInProgress");
        }

        public string FactoryResetInProgressLabel
        {
            get => _factoryResetInProgressLabel;
            set => SetProperty(ref _factoryResetInProgressLabel, value);
        }
        /// <summary>
        /// The reset starts as soon as the page is shown, with no confirmation step here.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
            await FactoryResetAsync();
        }

        async Task FactoryResetAsync()
        {
            try
            {
                // Cancels the send of the reset command once 30 seconds have passed.
                var cancelSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                await CallDeviceAsync(async () =>
                {
                    // Local data is removed before the reset command is sent.
                    await _dataService.RemoveControllerLocalDataAsync(_deviceStateManager.Connection.Device.DeviceId);

                    IsDisconnecting = true;
                    await _deviceStateManager.Connection.DeviceCommunication.SendStatusCommandAsync(Commands.FactoryReset,
                        cancelSource.Token);
                }, _deviceStateManager.Connection?.Device);

                // Sits outside the inner try, so an exception here skips the reconnect while the
                // outer finally still navigates away.
                await _deviceStateManager.Connection.DeviceCommunication.DisconnectAsync();
                IsDisconnecting = false;

                Trace.WriteLine($"{nameof(ControllerSettingsPageViewModel)}: Waiting {DeviceRebootTime} before reconnecting");
                // Waits through the injected sleeper rather than Task.Delay.
                await _sleeper.SleepAsync(DeviceRebootTime);

                try
                {
                    var connection = await _deviceStateManager.Connection.DeviceCommunication.ReconnectAsync();
                    // A null or unsuccessful connection keeps the old Connection and skips the
                    // re-sync.
                    if (connection?.IsSuccessful == true)
                    {
                        // Replaced before the CallDeviceAsync below, so both the sync calls and
                        // the device argument use the new connection.
                        _deviceStateManager.Connection = connection;
                        await CallDeviceAsync(async () =>
                        {
                            await _dataService.SaveConnectedDeviceAsync(connection.Device);

                            // Need to re-sync after reconnecting
                            await _deviceStateManager.ReadAllAsync();

                            // Send the current time since this isn't in sync after factory reset
                            await _deviceStateManager.UpdateAsync(Commands.SetCurrentDateTime(DateTime.Now.ToUnixTimestamp()));
                        }, _deviceStateManager.Connection?.Device);

                        // Read after ReadAllAsync, so the name reflects the state the controller
                        // reports after the reset.
                        var newControllerName = _deviceStateManager.Current.Controller.Name;
                        _deviceStateManager.Connection.Device.AdvertisedName = newControllerName;
                        _deviceStateManager.Connection.Device.DeviceName = newControllerName;
                    }
                }
                catch (Exception exception)
                {
                    // Failures while reconnecting or re-syncing are only traced, and navigation
                    // still happens in finally.
                    Trace.WriteLine(exception);
                }
            }
            finally
            {
                // Runs on both success and failure, so after a failed reconnect the name comes
                // from whatever state Current already held.
                await NavigationService.PopModalAsync<SettingsPageViewModel>(vm =>
                    vm.ControllerName = _deviceStateManager.Current.Controller.Name);
            }
        }
    }
}
