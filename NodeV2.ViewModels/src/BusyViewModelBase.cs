/*
 * Tracks a nested busy state for view models and wraps calls to devices and the database so that a
 * failure becomes a translated alert instead of an exception. Every wrapper goes through
 * GetExternalAsync or CallExternalAsync. These raise the busy count before awaiting the work and
 * lower it afterwards, on both success and failure. When an error resource id is given, the
 * exception is traced and HandleCommunicationError shows the alert unless IsDisconnecting is set.
 * Without a resource id, the exception is rethrown to the caller.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NodeV2.ViewModels
{
    ///<summary>
    ///A ViewModel supporting a busy state
    ///</summary>
    public class BusyViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Count of calls in flight, so IsBusy stays true until every increment has been matched.
        /// For example, two overlapping calls raise it to 2, and the flag clears only after both
        /// finish.
        /// </summary>
        private volatile int _busyCount;
        private bool _isDisconnecting;
        /// <summary>
        /// Translated fallback name used as the alert's format argument when no device, or no
        /// device name, is given; it is read once in the constructor.
        /// </summary>
        private string _node;

        public BusyViewModelBase(IDialogService dialogService, ITranslationService translationService)
        {
            DialogService = dialogService;
            TranslationService = translationService;
            TextConnectYourNode = translationService.Translate("ConnectPageConnectYourNode");
            _node = translationService.Translate("Node");
        }

        public string TextConnectYourNode { get; set; }

        protected IDialogService DialogService { get; private set; }

        public ITranslationService TranslationService { get; }

        public virtual bool IsBusy
        {
            get { return _busyCount > 0; }
        }

        public void IncrementBusyCount()
        {
            System.Threading.Interlocked.Increment(ref _busyCount);
            RaisePropertyChanged(nameof(IsBusy));
        }

        /// <summary>
        /// Passing toZero clears the count outright, however many calls are still outstanding,
        /// which ends the busy state at once.
        /// </summary>
        public void DecrementBusyCount(bool toZero = false)
        {
            if (toZero)
            {
                System.Threading.Interlocked.Exchange(ref _busyCount, 0);
            }
            else
            {
                System.Threading.Interlocked.Decrement(ref _busyCount);
            }
            RaisePropertyChanged(nameof(IsBusy));
        }


        public bool IsDisconnecting
        {
            get { return _isDisconnecting; }
            set { SetProperty(ref _isDisconnecting, value); }
        }

        public async Task<T> GetDeviceAsync<T>(Func<Task<T>> action, PeripheralDevice device)
        {
            // The device name, or the translated fallback, becomes the format argument of the
            // communication issue message.
            return await GetExternalAsync(action, "CommunicationIssueMessage", device?.DeviceName ?? _node);
        }

        public async Task<T> GetDatabaseAsync<T>(Func<Task<T>> action)
        {
            return await GetExternalAsync(action, "ErrorCommunicatingWithDatabase");
        }

        public async Task<T> GetExternalAsync<T>(Func<Task<T>> action, string resourceId = null, params object[] args)
        {
            IncrementBusyCount();
            try
            {
                var x = await action();
                DecrementBusyCount();
                return x;
            }
            catch (Exception ex)
            {
                // The count is lowered before the rethrow or the dialog. This way the busy
                // indicator is gone while the alert is on screen, and a rethrown exception leaves
                // no count behind.
                DecrementBusyCount();
                if (resourceId == null)
                {
                    throw;
                }
                await HandleCommunicationError(resourceId, args, ex);
            }
            // Reached only after a handled failure; callers get default(T), such as null or 0, and
            // cannot tell it apart from a real default result.
            return default(T);
        }

        public async Task<bool> CallDeviceAsync(Func<Task> action, PeripheralDevice device)
        {
            return await CallExternalAsync(
                action, "CommunicationIssueMessage", device?.DeviceName ?? _node);
        }

        public async Task<bool> CallDatabaseAsync(Func<Task> action)
        {
            return await CallExternalAsync(
                action, "ErrorCommunicatingWithDatabase");
        }

        public async Task<bool> CallExternalAsync(Func<Task> action, string resourceId = null, params object[] args)
        {
            IncrementBusyCount();
            try
            {
                await action();
                DecrementBusyCount();
                return true;
            }
            catch (Exception ex)
            {
                DecrementBusyCount();
                if (resourceId == null)
                {
                    throw;
                }
                await HandleCommunicationError(resourceId, args, ex);
            }
            // False means the action failed and the error was reported; success returns true from
            // inside the try.
            return false;
        }

        private async Task HandleCommunicationError(string resourceId, object[] args, Exception ex)
        {
            Trace.WriteLine(ex);
            Trace.WriteLine($"BusyViewModelBase ExternalAsync: IsDisconnecting {IsDisconnecting}");
            // While disconnecting, errors are only traced, so a deliberate disconnect does not
            // raise alerts.
            if (!IsDisconnecting)
            {
                var dialogResult = await DialogService.ShowAlertWithHelpAsync("CommunicationIssueTitle", resourceId, "Ok", "Help", args);
                // A false result from the alert opens a web address through the system launcher.
                if (!dialogResult)
                {
                    await Launcher.OpenAsync(new Uri("https://help-link.example/nodebthelp"));
                }
            }
        }

        public ImageSource DefaultControllerImage
        {
            get
            {
                // A new image source is built on each read, from the resource embedded in the
                // running application's assembly.
                var assembly = Application.Current.GetType().Assembly;
                return ImageSource.FromResource("NodeV2.Resources.Drawable.node-bt-controller.png", assembly);
            }
        }
    }
}
