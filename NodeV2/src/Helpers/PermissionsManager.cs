/*
 * Checks and requests runtime permissions through the permissions plugin. When a permission stays
 * refused, it shows a translated alert that can send the user to the app's settings.
 * CheckPermissionsAsync is the entry point and falls through to GetPermissionsAsync only when the
 * current status is not granted. GetPermissionsAsync handles the denied case per platform and
 * returns the final status.
 */
using System;
using System.Threading.Tasks;
using NodeV2.Language;
using NodeV2.ViewModels.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace NodeV2.Helpers
{
    public class PermissionsManager : IPermissionsManager
    {
        private readonly ITranslationService _translationService;

        public PermissionsManager(ITranslationService translationService)
        {
            _translationService = translationService;
        }

        public async Task<bool> CheckPermissionsAsync(Permission permission)
        {
            // The || short-circuits, so no request or alert happens when the permission is already
            // granted.
            return await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted ||
                   await GetPermissionsAsync(permission) == PermissionStatus.Granted;
        }

        public async Task<PermissionStatus> GetPermissionsAsync(Permission permission)
        {
            var title = _translationService.Translate("PermissionTitle", permission);
            var question = _translationService.Translate("PermissionQuestion", permission);
            // The positive button reuses the settings-page title text because that button opens
            // the app settings.
            var positive = _translationService.Translate("ControllerSettingsPageTitle");
            var negative = _translationService.Translate("MaybeLater");
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            var needsRequest = false;

            // On iOS a denied permission is not requested again: the user is offered the settings
            // page, and Denied is returned whatever they choose. On Android the permission is
            // requested again.
            if (status == PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    // With no current application or main page, no alert can be shown, so the
                    // status is returned as it is.
                    var showSettingResult = Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (showSettingResult == null)
                    {
                        return status;
                    }

                    if (await showSettingResult)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return status;
                }
                else
                {
                    needsRequest = true;
                }
            }

            // Any status other than Granted, such as Unknown, also leads to a request.
            if (needsRequest || status != PermissionStatus.Granted)
            {
                var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the results hold no entry for this permission, the status from before the
                // request is returned.
                if (!permissionResults.ContainsKey(permission))
                {
                    return status;
                }
                status = permissionResults[permission];

                // A refused request shows the same settings alert, and the refused status is
                // returned whether or not the user opens the settings.
                if (permissionResults[permission] != PermissionStatus.Granted)
                {
                    status = permissionResults[permission];
                    var showResult = Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (showResult == null)
                    {
                        return status;
                    }

                    if (await showResult)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return status;
                }
            }

            return status;
        }
    }
}
