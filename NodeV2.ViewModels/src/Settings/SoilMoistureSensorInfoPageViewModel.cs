/*
 * Provides the translated text blocks of a soil moisture sensor help screen, plus one command that
 * opens a fixed support web page in the system browser through Launcher. Each text property calls
 * ITranslationService on every read, and nothing else on the page changes after construction.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class SoilMoistureSensorInfoPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        /// <summary>
        /// Fixed support page address opened by NavigateToSupportWebsiteCommand.
        /// </summary>
        private const string SupportWebsiteUrl = "https://www.vendor.example/support/node-bt-connecting-sc-probe-soil-moisture-sensor";

        public SoilMoistureSensorInfoPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService) : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            // The lambda builds the Uri from the constant each time the command runs.
            NavigateToSupportWebsiteCommand = new Command(() => Launcher.OpenAsync(new Uri(SupportWebsiteUrl)));
        }

        public string SoilMoistureSensorInfoHeader => _translationService.Translate("SoilMoistureSensorInfoHeader");
        
        public string SoilMoistureSensorInfoTextIntro => _translationService.Translate("SoilMoistureSensorInfoTextIntro");
        public string SoilMoistureSensorInfoTextLevelDescription => _translationService.Translate("SoilMoistureSensorInfoTextLevelDescription");
        public string SoilMoistureSensorInfoTextSetPointDescription => _translationService.Translate("SoilMoistureSensorInfoTextSetPointDescription");
        /// <summary>
        /// Ends with one space, so a view that places the support-link text right after it keeps a
        /// gap between the two.
        /// </summary>
        public string SoilMoistureSensorInfoTextMoreInformation => _translationService.Translate("SoilMoistureSensorInfoTextMoreInformation") + " ";
        public string SoilMoistureSensorInfoTextSupportLink => _translationService.Translate("SoilMoistureSensorInfoTextSupportLink");

        public Command NavigateToSupportWebsiteCommand { get; }
    }
}
