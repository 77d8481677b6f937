/*
 * Supplies the text and one link command for an about screen. Every label is a translation key
 * passed through ITranslationService on each read, and the version label appends the string from
 * IAppVersion. The title is translated once in the constructor, while the other labels are
 * translated again whenever a binding reads them.
 */
using System;
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NodeV2.ViewModels.More
{
    public class AboutPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IAppVersion _appVersion;

        public AboutPageViewModel(INavigationService navigationService, IDialogService dialogService,
            ITranslationService translationService, IAppVersion appVersion) : base(navigationService,
            dialogService, translationService)
        {
            _translationService = translationService;
            _appVersion = appVersion;
            Title = _translationService.Translate("AboutTitle");
            OpenLinkCommand = new Command(OpenLink);
        }

        public string AppTitlePart1 => _translationService.Translate("AppTitlePart1");
        public string AppTitlePart2 => _translationService.Translate("AppTitlePart2");

        public Command OpenLinkCommand { get;  }

        /// <summary>
        /// Yields the translated word, one space, then the version string. With no IAppVersion it
        /// yields just the word and the trailing space.
        /// </summary>
        public string AppVersion =>
            _translationService.Translate("Version") + " " + _appVersion?.Version;

        public string ResidentialAndCommercialIrrigationText => _translationService.Translate(
            "AboutResidentialAndCommercialIrrigation");

        public string WebsiteUrlText => _translationService.Translate("AboutWebsiteUrl");

        public string AddressLine1Text => _translationService.Translate("AboutAddressLine1");

        public string AddressLine2Text => _translationService.Translate("AboutAddressLine2");        

        /// <summary>
        /// Opens a fixed web address in the system browser through Launcher.
        /// </summary>
        private void OpenLink()
        {
            Launcher.OpenAsync(new Uri("https://www.vendor.example/"));
        }
    }
}
