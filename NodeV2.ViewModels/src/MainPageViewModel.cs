/*
 * Supplies the connect page title and the translated tab titles for the main page. The page title
 * is translated once at construction. Each tab title property calls the translation service again
 * on every read, so its value follows the service's current output.
 */
using NodeV2.Language;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.ViewModels
{
    public class MainPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;

        public MainPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            Title = translationService.Translate("ConnectPageTitle");
        }
        public string ConnectPageTitle
        {
            get { return _translationService.Translate("ConnectPageTitle"); }
        }

        public string DashboardPageTitle
        {
            get { return _translationService.Translate("DashboardPageTitle"); }
        }

        public string SchedulePageTitle
        {
            get { return _translationService.Translate("SchedulePageTitle"); }
        }

        public string MorePageTitle
        {
            get { return _translationService.Translate("MorePageTitle"); }
        }
    }
}
