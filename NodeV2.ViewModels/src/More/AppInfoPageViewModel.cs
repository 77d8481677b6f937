/*
 * Backs an app information menu with translated labels for help and contact sections, the version
 * string and six commands. Two commands push other pages through the navigation service, two open
 * fixed web addresses with Launcher, one hands off to the store-rating service, and one composes a
 * feedback email. Labels are translation lookups done on each read, and only the title is fixed at
 * construction. The constructor must receive every service, since the commands call them directly.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.Services;
using System;
using NodeV2.Service.Interface;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NodeV2.ViewModels.More
{
    public class AppInfoPageViewModel : PageViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly ITranslationService _translationService;
        private readonly IAppVersion _appVersion;
        private readonly IRateInStore _rateInStore;
        private readonly IMessageService _messageService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IMessageGenerationService _messageGenerationService;

        /// <summary>
        /// Stores the injected services in fields. The base class also receives the navigation,
        /// dialog and translation services, and the NavigationService used for page pushes is
        /// inherited from it.
        /// </summary>
        public AppInfoPageViewModel(INavigationService navigationService, IDialogService dialogService,
            ITranslationService translationService, IAppVersion appVersion, IRateInStore rateInStore, IMessageService messageService, IDeviceInfoService deviceInfoService, IMessageGenerationService messageGenerationService) : base(navigationService,
            dialogService, translationService)
        {
            _dialogService = dialogService;
            _translationService = translationService;
            _appVersion = appVersion;
            _rateInStore = rateInStore;
            _messageService = messageService;
            _deviceInfoService = deviceInfoService;
            _messageGenerationService = messageGenerationService;
            Title = _translationService.Translate("AppInfo");
            NavigateToSupportCommand = new Command(NavigateToSupport);
            NavigateToAboutCommand = new Command(NavigateToAbout);
            NavigateToHunterWebsiteCommand = new Command(NavigateToHunterWebsite);
            NavigateToSubmitFeedbackCommand = new Command(NavigateToSubmitFeedbackAsync);
            NavigateToRateUsCommand = new Command(NavigateToRateUs);
            NavigateToFeaturesCommand = new Command(NavigateToFeaturesAsync);
        }

        public string HelpTitle => _translationService.Translate("MoreHelpTitle");
        public string ConnectWithUsTitle => _translationService.Translate("MoreConnectWithUsTitle");
        public string SupportText => _translationService.Translate("MoreSupportText");
        public string AboutText => _translationService.Translate("MoreAboutText");
        public string FeaturesText => _translationService.Translate("Features");
        public string VisitHunterWebsiteText => _translationService.Translate("MoreVisitHunterWebsiteText");
        public string SubmitFeedbackText => _translationService.Translate("MoreSubmitFeedbackText");
        public string RateUsText => _translationService.Translate("MoreRateUsText");

        public Command NavigateToSupportCommand { get; }
        public Command NavigateToAboutCommand { get; }
        public Command NavigateToHunterWebsiteCommand { get; }
        public Command NavigateToSubmitFeedbackCommand { get; }
        public Command NavigateToRateUsCommand { get; }
        public Command NavigateToFeaturesCommand { get; }
        
        /// <summary>
        /// Reads the version straight from IAppVersion with no translated prefix, unlike the label
        /// built by AboutPageViewModel.
        /// </summary>
        public string VersionText => _appVersion.Version;


        private void NavigateToSupport(object obj)
        {
            Launcher.OpenAsync(new Uri("https://support.example/nodebthelp"));
        }

        /// <summary>
        /// Pushes AboutPageViewModel onto the navigation stack and waits for the push to finish.
        /// </summary>
        private async void NavigateToAbout()
        {
            await NavigationService.PushAsync<AboutPageViewModel>();
        }

        private void NavigateToHunterWebsite(object obj)
        {
            Launcher.OpenAsync(new Uri("https://www.vendor.example"));
        }

        /// <summary>
        /// Recipient and subject used for every feedback email; only the body varies, and it comes
        /// from IMessageGenerationService.
        /// </summary>
        private const string FeedbackEmailAddress = "NODEBT@vendor.example";
        private const string FeedbackEmailSubject = "NODE-BT App Feedback";

        /// <summary>
        /// Builds the body first, then asks IMessageService to send it as a single-recipient email.
        /// SendEmail reports success as a bool, and on false an alert is shown using keys for its
        /// title, body and button.
        /// </summary>
        private async void NavigateToSubmitFeedbackAsync(object obj)
        {
            var emailBody = _messageGenerationService.GenerateEmailFeedbackMessage();

            if (!_messageService.SendEmail(new[] { FeedbackEmailAddress }, FeedbackEmailSubject, emailBody))
            {
                await _dialogService.ShowAlertAsync("CouldNotSendEmailAlertTitle", "CouldNotSendEmailAlertBody", "Ok");
            }
        }

        /// <summary>
        /// Leaves how the store is opened entirely to IRateInStore.
        /// </summary>
        private void NavigateToRateUs(object obj)
        {
            _rateInStore.RateInStore();
        }

        /// <summary>
        /// Pushes FeaturesPageViewModel onto the navigation stack, the same way the about page is
        /// pushed.
        /// </summary>
        private async void NavigateToFeaturesAsync()
        {
            await NavigationService.PushAsync<FeaturesPageViewModel>();
        }
    }
}
