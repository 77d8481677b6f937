/*
 * Backs a menu page whose single action deletes the stored list of previously connected devices
 * and returns to the Connect page with those entries taken out of its found list.
 */
using System;
using System.Threading.Tasks;
using FluentValidation.Validators;
using NodeV2.Language;
using NodeV2.Services;
using NodeV2.Services.BLE;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using INavigationService = NodeV2.ViewModels.Infrastructure.INavigationService;

namespace NodeV2.ViewModels.Connect
{
    public class MenuPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDataService _dataService;

        public MenuPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDataService dataService)
            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _dataService = dataService;
            // The command wraps the async method so the bound UI can invoke it without waiting.
            ClearPreviouslyConnectedDevicesCommand = new Command(async () => await ClearPreviouslyConnectedDevices());
        }

        private async Task ClearPreviouslyConnectedDevices()
        {
            await CallDatabaseAsync(async () => await _dataService.ClearAllPreviouslyConnectedDevicesAsync());
            // The callback runs on the Connect page's view model, so its FoundDevices list drops
            // PreviouslyConnected entries right away instead of waiting for a new scan.
            await NavigationService.PopAsync<ConnectPageViewModel>(vm =>
            {
                vm.FoundDevices.RemoveAll(pvm =>
                    pvm.ConnectionState == DisplayedConnectionState.PreviouslyConnected);
            });
        }

        /// <summary>
        /// Translated each time it is read, not cached.
        /// </summary>
        public string ClearPreviouslyConnectedDevicesLabel => _translationService.Translate("ClearPreviouslyConnectedDevicesLabel");
        public Command ClearPreviouslyConnectedDevicesCommand { get; set; }
    }
}
