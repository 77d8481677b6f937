/*
 * Runs firmware updates for the connected device from a modal page, one FirmwareUpdateInfo entry
 * at a time in array order. For each entry it downloads the image to the phone if no local copy
 * exists, reads it into memory, uploads it over the device connection, then disconnects, waits for
 * the reboot and reconnects. HandleResponseAsync turns each FirmwareUpdateResult into an alert and
 * a continue-or-stop decision, and runs a settings restore after a Controller update.
 * OperationInterrupted.WasUpdatingFirmware and the keep-screen-on setting are set before each
 * entry and cleared by HandleResponseAsync, and the first failing entry ends the loop before the
 * page is popped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation.Validators;
using NodeV2.Language;
using NodeV2.Services;
using NodeV2.Services.BLE;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using INavigationService = NodeV2.ViewModels.Infrastructure.INavigationService;

namespace NodeV2.ViewModels.Connect
{
    public class FirmwareUpdatePageViewModel : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly IFileService _fileService;
        private readonly IDataService _dataService;
        private readonly ITranslationService _translationService;
        private readonly IDialogService _dialogService;
        private readonly IDeviceDisplay _deviceDisplay;
        private readonly IPlatformServices _platformServices;
        private readonly ISleeper _sleeper;

        /// <summary>
        /// Fixed wait between disconnecting and reconnecting, giving the device time to reboot into
        /// the new image; the wait goes through ISleeper rather than Task.Delay.
        /// </summary>
        static TimeSpan DeviceRebootTime = TimeSpan.FromSeconds(25);
        /// <summary>
        /// Fraction of the current image sent so far, from 0 to 1; UploadPercentage is the same
        /// value as a truncated whole percent.
        /// </summary>
        private double _uploadProgress;
        private string _updatingFirmwareLabel;
        private int _uploadPercentage;
        private string _firmwareUpdateStatus;
        private FirmwareUpdateResult _firmwareUpdateResult;
        /// <summary>
        /// Null between uploads; started by the first progress event of an upload and stopped and
        /// cleared in HandleResponseAsync, so the logged Elapsed covers one upload.
        /// </summary>
        private Stopwatch _stopwatch;

        private ILocalFirmwareService _localFirmwareService;
        private readonly IFirmwareService _awsFirmwareService;

        public FirmwareUpdatePageViewModel(
            INavigationService navigationService,
            IDeviceStateManager deviceStateManager,
            IFileService fileService,
            ILocalFirmwareService localFirmwareService,
            IFirmwareService awsFirmwareService,
            IDataService dataService,
            ITranslationService translationService,
            IDialogService dialogService,
            IDeviceDisplay deviceDisplay,
            IPlatformServices platformServices,
            ISleeper sleeper)
            : base(navigationService, dialogService, translationService)
        {
            Title = translationService.Translate("FirmwareUpdateTitle");
            _deviceStateManager = deviceStateManager;
            _fileService = fileService;
            _localFirmwareService = localFirmwareService;
            _awsFirmwareService = awsFirmwareService;
            _dataService = dataService;
            _translationService = translationService;
            _dialogService = dialogService;
            _deviceDisplay = deviceDisplay;
            _platformServices = platformServices;
            _sleeper = sleeper;
        }

        public double UploadProgress
        {
            get => _uploadProgress;
            set => SetProperty(ref _uploadProgress, value);
        }

        public int UploadPercentage
        {
            get => _uploadPercentage;
            set => SetProperty(ref _uploadPercentage, value);
        }

        public string UpdatingFirmwareLabel
        {
            get => _updatingFirmwareLabel;
            set => SetProperty(ref _updatingFirmwareLabel, value);
        }

        public string FirmwareUpdateStatus
        {
            get => _firmwareUpdateStatus;
            set => SetProperty(ref _firmwareUpdateStatus, value);
        }

        public FirmwareUpdateResult FirmwareUpdateResult
        {
            get { return _firmwareUpdateResult; }
            set { SetProperty(ref _firmwareUpdateResult, value); }
        }

        /// <summary>
        /// Must be set before NavigatedToAsync runs; entries are processed in order and the first
        /// failing entry stops the rest.
        /// </summary>
        public FirmwareUpdateInfo[] FirmwareUpdateInfos { get; set; }

        public override async Task NavigatedToAsync()
        {
            // Without a connection there is nothing to update, so the modal is closed and the user
            // is sent back to the Connect tab.
            if (_deviceStateManager.Connection == null)
            {
                await NavigationService.PopModalAsync(true);
                await NavigationService.SwitchTabPageAsync<ConnectPageViewModel>();
                return;
            }

            // A second call while the flag is still set returns at once without starting another
            // run; the flag also stays set if an earlier run ended before reaching
            // HandleResponseAsync.
            if (OperationInterrupted.WasUpdatingFirmware)
            {
                return;
            }
            OperationInterrupted.WasUpdatingFirmware = true;
            _deviceDisplay.KeepScreenOn = true;

            var success = false;

            foreach (var updateInfo in FirmwareUpdateInfos)
            {
                // Set again on every entry because HandleResponseAsync clears both in its finally
                // block after each entry.
                OperationInterrupted.WasUpdatingFirmware = true;
                _deviceDisplay.KeepScreenOn = true;
                var formattedLineItem = _translationService.Translate("FirmwareUpdateLineItem", updateInfo.FirmwareType, updateInfo.DeviceVersion, updateInfo.NewVersion);
                UpdatingFirmwareLabel = _translationService.Translate("FirmwareUpdateMessage", formattedLineItem);
                var firmwarePath = _localFirmwareService.GetFirmwareFilePath(updateInfo.DownloadFilename);
                if (!File.Exists(_localFirmwareService.GetFirmwareFilePath(updateInfo.DownloadFilename)))
                {
                    SetFirmwareUpdateStatus(FirmwareUpdateState.Downloading);
                    // A download failure is caught here and reported as UnableToDownload before
                    // the upload starts.
                    try
                    {
                        await _awsFirmwareService.DownloadFirmwareToPhoneAsync(updateInfo.DownloadFilename, CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"DownloadFirmwareToPhoneAsync {ex}");
                        FirmwareUpdateResult = FirmwareUpdateResult.UnableToDownload;
                        // HandleResponseAsync returns false for UnableToDownload, so the loop ends
                        // and the page closes without switching to the dashboard.
                        success = await HandleResponseAsync(updateInfo.FirmwareType, FirmwareUpdateResult);
                        break;
                    }

                }
                // The whole image is held in memory and handed to the upload call as one byte
                // array.
                var file = _fileService.ReadAllBytes(firmwarePath);
                var cancelSource = new CancellationTokenSource();

                var deviceCommunication = _deviceStateManager.Connection.DeviceCommunication;
                // Progress events drive UploadProgress and UploadPercentage through
                // OnUploadFirmwareProgress.
                deviceCommunication.UploadFirmwareProgress += OnUploadFirmwareProgress;
                // Reset through the field, so no change notification is raised; if the upload
                // lambda never assigns a result, Unknown reaches HandleResponseAsync, whose
                // default branch returns false.
                _firmwareUpdateResult = FirmwareUpdateResult.Unknown;

                await CallDeviceAsync(async () =>
                {
                    SetFirmwareUpdateStatus(FirmwareUpdateState.Uploading);
                    try
                    {
                        if (updateInfo.FirmwareType == FirmwareType.Bluetooth)
                        {
                            // After a Bluetooth radio update the status becomes Installing; for the
                            // other types it becomes Rebooting. Both paths then go through the
                            // same disconnect and reconnect.
                            await deviceCommunication.UpdateBluetoothFirmwareAsync(file, cancelSource.Token);
                            SetFirmwareUpdateStatus(FirmwareUpdateState.Installing);

                        }
                        else
                        {
                            // Controller and Bootloader images go to their own BLE service; the
                            // Guid picks which one receives the bytes.
                            var serviceGuid = GetServiceGuidfromFirmwareType(updateInfo.FirmwareType);
                            await deviceCommunication.UpdateFirmwareAsync(serviceGuid, file, cancelSource.Token);
                            SetFirmwareUpdateStatus(FirmwareUpdateState.Rebooting);

                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"BleDeviceCommunications UpdateFirmwareAsync {ex}");
                        FirmwareUpdateResult = FirmwareUpdateResult.UnableToUpload;
                        throw;
                    }

                    // Runs only when the upload call returned without throwing; a reconnect
                    // failure does not throw but turns into UnableToReconnect.
                    var connected = await PostFirmwareDisconnectAndReconnect(deviceCommunication);
                    FirmwareUpdateResult = connected ? FirmwareUpdateResult.Success : 
                                                       FirmwareUpdateResult.UnableToReconnect;
                }, _deviceStateManager.Connection?.Device);

                // The result is passed by value, but HandleResponseAsync then reads the property
                // again, because RestoreAsync may change it to UnableToRestore.
                success = await HandleResponseAsync(updateInfo.FirmwareType, FirmwareUpdateResult);
                // Only a Success result returns true, so any other result stops later entries from
                // being flashed.
                if (!success)
                {
                    break;
                }

            }

            // With an empty FirmwareUpdateInfos array the loop never runs, success stays false and
            // the modal is only popped.
            await CompleteFirmwareUpdateProcessAsync(success);
        }

        /// <summary>
        /// Returns true only when the reconnect produced a successful connection; any exception
        /// from disconnect, wait or reconnect is logged and reported as false instead of being
        /// thrown.
        /// </summary>
        private async Task<bool> PostFirmwareDisconnectAndReconnect(IDeviceCommunication deviceCommunication)
        {
            try
            {
                Trace.WriteLine("BleDeviceCommunications UpdateFirmwareAsync: Disconnect");
                // The device reboots after taking a new image, so the old link is closed first and
                // a new one is opened after DeviceRebootTime.
                await deviceCommunication.DisconnectAsync();

                Trace.WriteLine($"BleDeviceCommunications UpdateFirmwareAsync: Waiting {DeviceRebootTime} before reconnecting");
                await _sleeper.SleepAsync(DeviceRebootTime);
                SetFirmwareUpdateStatus(FirmwareUpdateState.Reconnecting);

                var connectResult = await deviceCommunication.ReconnectAsync();
                if (connectResult == null)
                {
                    return false;
                }
                // The new connection is stored even when IsSuccessful is false, so later calls
                // through the state manager use this connection object.
                _deviceStateManager.Connection = connectResult;
                return connectResult.IsSuccessful;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"PostFirmwareDisconnectAndReconnect {ex}");
                return false;
            }
        }

        /// <summary>
        /// Only Controller and Bootloader map to a service; Bluetooth goes through its own
        /// call and never reaches this method. Any other type throws.
        /// </summary>
        private Guid GetServiceGuidfromFirmwareType(FirmwareType firmwareType)
        {
            if (firmwareType == FirmwareType.Controller)
                return BleGuids.ControllerFirmwareService;
            else if (firmwareType == FirmwareType.Bootloader)
                return BleGuids.BootloaderFirmwareService;
            else
                throw new Exception("Unknown Firmware type, can't find service");
        }

        private async Task<bool> HandleResponseAsync(FirmwareType firmwareType, FirmwareUpdateResult firmwareUpdateResult)
        {
            // _stopwatch is null here when no progress event arrived, for example after a download
            // failure, and the elapsed part is then empty.
            Trace.WriteLine($"Handling response. FirmwareUpdateResult: {firmwareUpdateResult} {_stopwatch?.Elapsed}");
            try
            {
                switch (firmwareUpdateResult)
                {
                    case FirmwareUpdateResult.Success:
                        await CallDeviceAsync(async () =>
                        {
                            // Only a Controller update triggers the restore of programs and
                            // stations; every successful type re-reads the controller state.
                            if (firmwareType == FirmwareType.Controller)
                            {
                                await RestoreAsync();
                            }
                            // Refreshes the state manager's controller data from the device, which
                            // now reports the new firmware.
                            await _deviceStateManager.ReadPartAsync<ControllerWrapper>(Commands.ReadController);
                        }, _deviceStateManager.Connection?.Device);

                        // Checked again because RestoreAsync may have set UnableToRestore. In that case
                        // no success alert is shown, yet true is still returned.
                        if (FirmwareUpdateResult == FirmwareUpdateResult.Success)
                        {
                            await _dialogService.ShowAlertAsync("SuccessTitle",
                                                                "FirmwareUpdateSuccessMessage",
                                                                "Ok",
                                                                firmwareType.ToString());
                        }
                        return true;
                    case FirmwareUpdateResult.UnableToReconnect:
                        await _dialogService.ShowAlertAsync("ErrorTitle",
                                                            "FirmwareReconnectFailureMessage",
                                                            "Ok");
                        break;
                    case FirmwareUpdateResult.UnableToUpload:
                        Trace.WriteLine($"Handling response. UnableToUpload after {UploadPercentage}%");
                        await _dialogService.ShowAlertAsync("ErrorTitle",
                                                           "FirmwareUploadFailureMessage",
                                                           "Ok");
                        break;
                    case FirmwareUpdateResult.UnableToDownload:
                        Trace.WriteLine($"Handling response. UnableToDownload");
                        await _dialogService.ShowAlertAsync("ErrorTitle",
                                                            "FirmwareDownloadFailureMessage",
                                                            "Ok");
                        break;
                    default:
                        Trace.WriteLine($"Handling response. Unknown error");
                        break;
                }

                // Every result other than Success reaches this line and stops the update loop.
                return false;
            }
            finally
            {
                // Runs whether the result was success or failure, and even if an alert throws, so
                // the flag and the screen setting never outlive one entry.
                OperationInterrupted.WasUpdatingFirmware = false;
                _deviceDisplay.KeepScreenOn = false;

                _stopwatch?.Stop();
                _stopwatch = null;
            }
        }

        /// <summary>
        /// The modal is always closed; only a fully successful run moves on to the dashboard tab.
        /// </summary>
        private async Task CompleteFirmwareUpdateProcessAsync(bool success)
        {
            await NavigationService.PopModalAsync(true);
            if (success)
                await NavigationService.SwitchTabPageAsync<DashboardPageViewModel>();
        }

        private void OnUploadFirmwareProgress(TransferProgress obj)
        {
            Trace.WriteLine($"{nameof(OnUploadFirmwareProgress)} Before BeginInvoke {Thread.CurrentThread.ManagedThreadId}");
            // Progress arrives on the communication thread, so the bound properties are set on the
            // main thread.
            _platformServices.BeginInvokeOnMainThread(() =>
            {
                if (_stopwatch == null)
                {
                    _stopwatch = Stopwatch.StartNew();
                }
                // For example 51200 of 204800 bytes gives 0.25, and the next line gives 25.
                UploadProgress = (double) obj.TransferredBytes / obj.TotalBytes;
                // The cast truncates, so 0.999 shows 99 and 100 appears only once every byte is
                // sent.
                UploadPercentage = (int) (UploadProgress * 100);
            });
        }

        private void SetFirmwareUpdateStatus(FirmwareUpdateState state)
        {
            // The resource key is built from the enum name, e.g. "FirmwareUpdateStateUploading", so
            // renaming an enum member needs a matching key.
            FirmwareUpdateStatus = _translationService.Translate($"FirmwareUpdateState{state}");
        }

        private async Task RestoreAsync()
        {
            CommandModel commandModel;
            try
            {

                // Reads the state manager's current model and writes its settings back to the
                // device after a Controller update.
                commandModel = _deviceStateManager.Current;

                await CallDeviceAsync(async () =>
                {
                    // The main restore is sent first, stamped with the phone's current local time
                    // as Unix seconds, then programs A, B and C follow.
                    await _deviceStateManager.UpdateAsync(Commands.MainRestoreCommand(commandModel,
                        (long)DateTimeExtensions.ToUnixTimestamp(DateTime.Now)));
                    await _deviceStateManager.UpdateAsync(DeviceProperty.Program_A(commandModel.Program_A));

                    await _deviceStateManager.UpdateAsync(DeviceProperty.Program_B(commandModel.Program_B));

                    await _deviceStateManager.UpdateAsync(DeviceProperty.Program_C(commandModel.Program_C));

                    // Stations are written last, with the controller's station count and the four
                    // station slots from the same model.
                    await _deviceStateManager.UpdateAsync(Commands.RestoreAllStations(commandModel.Controller.StationCount,
                        new Station[]
                        {
                            commandModel.Station_1,
                            commandModel.Station_2,
                            commandModel.Station_3,
                            commandModel.Station_4
                        }));
                }, _deviceStateManager.Connection?.Device);
            }
            catch (Exception)
            {
                // A failed restore is reported as UnableToRestore and the page is popped. This is a
                // normal pop, separate from the modal pop done later in
                // CompleteFirmwareUpdateProcessAsync.
                FirmwareUpdateResult = FirmwareUpdateResult.UnableToRestore;
                await _dialogService.ShowAlertAsync("ErrorTitle",
                    "FirmwareRestoreFailureMessage",
                    "Ok");
                await NavigationService.PopAsync(true);
            }
        }
    }
}
