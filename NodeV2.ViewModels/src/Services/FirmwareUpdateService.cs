/*
 * Works out which firmware images are newer than what the connected controller reports, asks the
 * user whether to install them, and on consent opens the firmware update page as a modal.
 * CheckAndUpdateFirmwareIfNecessaryAsync walks the supplied files in key order and asks
 * VersionComparisonService for each device version that needs replacing. It gathers one
 * FirmwareUpdateInfo per hit. PromptToUpdateFirmwareAsync turns those into translated lines inside
 * a dialog body, and only when the user accepts is the array handed to
 * FirmwareUpdatePageViewModel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms.Internals;

namespace NodeV2.ViewModels.Services
{
    public class FirmwareUpdateService : IFirmwareUpdateService
    {

        private readonly IDialogService _dialogService;
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly INavigationService _navigationService;

        public FirmwareUpdateService(IDialogService dialogService,
            ITranslationService translationService,
            IDeviceStateManager deviceStateManager,
            INavigationService navigationService)
        {
            _dialogService = dialogService;
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Returns true only when the user accepted and the update page was pushed; a null map, no
        /// current device, no outdated firmware or a declined prompt all give false.
        /// </summary>
        public async Task<bool> CheckAndUpdateFirmwareIfNecessaryAsync(
            Dictionary<FirmwareType, FirmwareFileInfo> firmwareInfo)
        {
            Trace.WriteLine($"NODEV2TRACE:CheckAndUpdateFirmwareIfNecessaryAsync Start, firmwareInfo={firmwareInfo}");

            if (firmwareInfo == null || _deviceStateManager.Current == null)
            {
                return false;
            }

            Trace.WriteLine("NODEV2TRACE:CheckAndUpdateFirmwareIfNecessaryAsync - continue check");
            
            var updateInfos = new List<FirmwareUpdateInfo>();
            var cancelSource = new CancellationTokenSource();

            // Sorting by the FirmwareType key fixes the order in which updates are listed in the
            // prompt and passed to the update page, whatever order the dictionary holds.
            foreach (var kvp in firmwareInfo.OrderBy(kvp => kvp.Key))
            {
                var firmwareFileType = kvp.Key;
                var firmwareFileInfo = kvp.Value;
                // A non-null result is the device's current version and means the file is newer;
                // the comparison uses the Type stored on the file info, while the recorded
                // FirmwareType comes from the dictionary key.
                string deviceVersionString = VersionComparisonService.GetDeviceVersionIfNeedsUpgrade(
                    _deviceStateManager, firmwareFileInfo.Type, firmwareFileInfo.VersionString);
                Trace.WriteLine($"NODEV2TRACE:deviceVersionString={deviceVersionString}");
                if (deviceVersionString != null)
                {
                    Trace.WriteLine($"Downloading firmware {firmwareFileInfo.Filename}");
                    var updateInfo = new FirmwareUpdateInfo
                           {
                               DownloadFilename = firmwareFileInfo.Filename,
                               DeviceVersion = deviceVersionString,
                               FirmwareType = firmwareFileType,
                               NewVersion = firmwareFileInfo.VersionString
                           };
                    updateInfos.Add(updateInfo);
                }
            }

            var updateInfosArray = updateInfos.ToArray();
            // With nothing to update the user is never prompted.
            if (updateInfosArray.Length == 0)
            {
                return false;
            }
            
            Trace.WriteLine($"NODEV2TRACE:updateInfos={updateInfosArray}");
            
            var shouldUpdate = await PromptToUpdateFirmwareAsync(updateInfosArray);
            if (shouldUpdate)
            {
                // The callback hands the page view model the same array that was listed in the
                // prompt.
                await _navigationService.PushModalAsync<FirmwareUpdatePageViewModel>(
                    vm =>
                    {
                        vm.FirmwareUpdateInfos = updateInfosArray;
                    });

                return true;
            }
            else
            {
                cancelSource.Cancel();

                return false;
            }
        }

        private async Task<bool> PromptToUpdateFirmwareAsync(FirmwareUpdateInfo[] firmwareUpdateInfos)
        {
            var stringBuilder = new StringBuilder();
            // Each update becomes one line of the body: the firmware type name is looked up under
            // "FirmwareType" plus the enum name, then the FirmwareUpdateLineItem template is
            // filled with that name, the device version and the new version.
            foreach (var firmwareUpdateInfo in firmwareUpdateInfos)
            {
                Trace.WriteLine($"NODEV2TRACE:PromptToUpdateFirmwareAsync:firmwareUpdateInfo={firmwareUpdateInfo.FirmwareType}");
                var firmwareType = _translationService.Translate("FirmwareType" + firmwareUpdateInfo.FirmwareType);
                Trace.WriteLine($"NODEV2TRACE:PromptToUpdateFirmwareAsync:Translated firmwareType=" + firmwareType);
                var line = _translationService.Translate(
                    "FirmwareUpdateLineItem",
                    firmwareType,
                    firmwareUpdateInfo.DeviceVersion,
                    firmwareUpdateInfo.NewVersion);
                Trace.WriteLine($"NODEV2TRACE:PromptToUpdateFirmwareAsync:Translated line=" + line);
                stringBuilder.AppendLine(line);
            }
            
            // These four strings go to ShowPromptAsync as they stand; only the body is adjusted
            // further, through the callback.
            var prompt = "FirmwareUpdateTitle";
            string body = "FirmwareUpdateDescription";
            string ok = "Update";
            string cancel = "Skip";

            Trace.WriteLine($"NODEV2TRACE:Call ShowPromptAsync:TranslatedBody=" + string.Format(stringBuilder.ToString()));

            // The callback receives a body string and uses it as a format string whose first
            // placeholder gets the collected lines, one per update.
            bool result = await _dialogService.ShowPromptAsync(prompt, body, ok, cancel, translatedBody => string.Format(translatedBody, stringBuilder.ToString()));
            return result;
        }
    }
}
