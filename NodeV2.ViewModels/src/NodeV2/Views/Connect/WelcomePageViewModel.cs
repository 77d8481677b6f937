/*
 * Backs the welcome page with translated labels read fresh on each access, two embedded images
 * loaded once at construction, and two commands. The continue command does no navigation itself:
 * it only invokes the WhatToDoNext callback that the creator of the view model assigns. The link
 * command opens an external support page.
 */
using NodeV2.Language;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NodeV2.Views.Connect
{
    public class WelcomePageViewModel : PageViewModelBase
    {
        private INavigationService _navigationService;
        private ITranslationService _translationService;
        public Command ContinueToConnectPage { get; set; }
        public Command OpenLinkCommand { get; }

        public ImageSource HeaderImage { get; set; }

        public ImageSource BodyImage { get; set; }

        public WelcomePageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _navigationService = navigationService;
            _translationService = translationService;
            ContinueToConnectPage = new Command(async () => await ContinueToConnectPageAsync());
            OpenLinkCommand = new Command(async () => await OpenLinkAsync());
            // Both images are read from resources embedded in the running application's assembly
            // and are built once here, not on each read.
            HeaderImage = ImageSource.FromResource("NodeV2.Resources.Drawable.welcome-header-image.jpg", Application.Current.GetType().Assembly);
            BodyImage = ImageSource.FromResource("NodeV2.Resources.Drawable.welcome-body-image.jpg", Application.Current.GetType().Assembly);
        }

        public string WelcomeLabel
        {
            get { return _translationService.Translate("WelcomeToLabel"); }
        }

        public string ThankYouLabel
        {
            get { return _translationService.Translate("ThankYouForUsingHunterLabel"); }
        }

        public string AppDescriptionLabel
        {
            get { return _translationService.Translate("NodeAppDescriptionLabel"); }
        }

        public string ControllerDateTimeInfo
        {
            get { return _translationService.Translate("ControllerDateTimeInfoLabel"); }
        }

        public string LearnMoreLabel
        {
            get { return _translationService.Translate("LearnMoreButton"); }
        }

        /// <summary>
        /// Must be set by the owner before the continue command runs, because
        /// ContinueToConnectPageAsync calls it directly; the next step is decided outside this
        /// class.
        /// </summary>
        public Action WhatToDoNext { get; set; }

        private async Task OpenLinkAsync()
        {
            // Launcher hands the address to the platform, which opens it outside the app.
            await Launcher.OpenAsync(new Uri("https://www.vendor-support.example/support/controllers/node-bt"));
        }

        private async Task ContinueToConnectPageAsync()
        {
            WhatToDoNext();
        }
    }
}
