/*
 * Adds navigation, a bindable title and a disconnected flag to the busy-tracking base for
 * full-page view models, along with navigation hooks that subclasses override. Also holds
 * PasscodeResult, a plain pair of an entered passcode and whether it succeeded.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System.Threading.Tasks;

namespace NodeV2.ViewModels
{
    public class PageViewModelBase : BusyViewModelBase, IPageViewModel
    {
		private string _title;
        private bool _isDisconnected;

        public PageViewModelBase(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService)
            : base(dialogService, translationService)
        {
            NavigationService = navigationService;
        }

        public bool IsDisconnected
        {
            get { return _isDisconnected; }
            set { SetProperty(ref _isDisconnected, value); }
        }

        protected INavigationService NavigationService { get; private set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Returns true by default; overrides decide otherwise.
        /// </summary>
        public virtual bool NavigatedFrom()
        {
            return true;
        }

        /// <summary>
        /// Returns an already completed task, so callers can await it when there is no work to do.
        /// </summary>
        public virtual Task NavigatedToAsync()
        {
#pragma warning disable 0618
            return Task.FromResult(0);
#pragma warning restore 0618
        }
    }

    public class PasscodeResult
    {
        public string Passcode { get; set; }
        public bool PasscodeSucceeded { get; set; }
    }
}
