/*
 * Shows the device's log list and lets the user share or clear it. Loading runs on navigation only
 * when ShouldLoadLogs is set. It downloads the logs over the device connection with a cancellation
 * token, wraps each record in a LogEntryViewModel, replaces the list newest first and then clears
 * the flag. An unintended disconnect or leaving the page cancels a pending download and detaches
 * the disconnect handler. Clearing asks for confirmation, sends the clear command, sets the flag
 * and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using XamarinUniversity.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;
using NodeV2.Language;
using NodeV2.ViewModels.Interfaces;
using Xamarin.Essentials.Interfaces;

namespace NodeV2.ViewModels.Dashboard
{
    public class LogsPageViewModel : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IShare _shareImplementation;
        private readonly IMessageGenerationService _messageGenerationService;
        /// <summary>
        /// Holds the token source of the current download, so a disconnect or NavigatedFrom can
        /// cancel it; it stays null until the first load.
        /// </summary>
        private CancellationTokenSource _cancelSource;

        public LogsPageViewModel(INavigationService navigationService, IDialogService dialogService, IDeviceStateManager deviceStateManager, ITranslationService translationService, IDeviceInfoService deviceInfoService, IShare shareImplementation, IMessageGenerationService messageGenerationService)
            : base(navigationService, dialogService, translationService)
        {
            Title = translationService.Translate("LogsPageTitle");
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
            _deviceInfoService = deviceInfoService;
            _shareImplementation = shareImplementation;
            _messageGenerationService = messageGenerationService;

            Logs = new ObservableCollection<LogEntryViewModel>();

            ShareLogsCommand = new Command(async () => await ShareLogsAsync());
            ClearLogsCommand = new Command(async () => await ClearLogsAsync());

            // Attached once, here in the constructor, while both OnUnintendedDisconnect and
            // NavigatedFrom detach it, so returning to this same instance later runs without a
            // disconnect handler.
            _deviceStateManager.Connection.DeviceCommunication.UnintendedDisconnect += OnUnintendedDisconnect;
        }

        private void OnUnintendedDisconnect()
        {
            // Null-conditional because the disconnect can arrive before any load has created a
            // source.
            _cancelSource?.Cancel();

            if (_deviceStateManager.Connection != null)
            {
                Trace.WriteLine("### Unsubscribing");
                _deviceStateManager.Connection.DeviceCommunication.UnintendedDisconnect -= OnUnintendedDisconnect;
            }
        }

        public ObservableCollection<LogEntryViewModel> Logs { get; set; }

        public Command ShareLogsCommand { get; }

        public Command ClearLogsCommand { get; }

        /// <summary>
        /// Gate for LoadLogsAsync. It is set to true by callers or by ClearLogsAsync and reset to
        /// false after a successful load, so later visits keep the list already shown.
        /// </summary>
        public bool ShouldLoadLogs { get; set; }

        public override async Task NavigatedToAsync()
        {
            await LoadLogsAsync();
        }

        public override bool NavigatedFrom()
        {
            if (_deviceStateManager.Connection != null)
            {
                Trace.WriteLine("### Unsubscribing");
                _deviceStateManager.Connection.DeviceCommunication.UnintendedDisconnect -= OnUnintendedDisconnect;
            }

            // Cancels only a source that exists and has not already been cancelled.
            if (_cancelSource?.IsCancellationRequested == false)
            {
                _cancelSource.Cancel();
            }

            return base.NavigatedFrom();
        }

        internal async Task LoadLogsAsync()
        {
            if (!ShouldLoadLogs)
            {
                return;
            }

            try
            {
                var list = new List<LogEntryViewModel>();

                // A new source for each load, stored in the field so that this particular download
                // is the one a disconnect or navigation cancels.
                _cancelSource = new CancellationTokenSource();
                var logs = await GetDeviceAsync(async () => await _deviceStateManager.Connection.DeviceCommunication.DownloadLogsAsync(_cancelSource.Token), _deviceStateManager.Connection?.Device);
                // A null result or a null Log leaves the list empty, and the old entries are still
                // cleared below.
                if (logs?.Log != null)
                {
                    foreach (var log in logs.Log)
                    {
                        list.Add(new LogEntryViewModel(_translationService, _deviceInfoService, log));
                    }
                }

                // Clearing happens only after the download returns. If it throws, the old entries
                // stay on screen and ShouldLoadLogs stays true, so the next visit tries again.
                Logs.Clear();
                Logs.AddRange(list.OrderByDescending(x => x.DateTime));

                ShouldLoadLogs = false;
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"{nameof(LoadLogsAsync)} {exception}");
            }
        }

        private async Task ShareLogsAsync()
        {
            // Builds one line per entry in display order, newest first, such as "[date] [time]
            // [text]" followed by a newline; Detail is left out.
            var text = string.Concat(Logs.Select(x => "[" + x.Date + "] [" + x.Time + "] [" + x.Text + "]\n"));
            var extraInfo = _messageGenerationService.GenerateDeviceInfoMessage();

            var request = new ShareTextRequest
            {
                Text = text + "\n\n" + extraInfo,
                Title = "Share Logs",
            };

            await _shareImplementation.RequestAsync(request);
        }

        private async Task ClearLogsAsync()
        {
            // Only a confirmed prompt clears the device log; declining changes nothing.
            var result = await DialogService.ShowUntitledPromptAsync("LogsPageDeleteAllLogs", "Yes", "No");

            if (result)
            {
                await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ClearLog), _deviceStateManager.Connection?.Device);
                // Setting the flag gets LoadLogsAsync past its gate, so the emptied log is fetched
                // again right away.
                ShouldLoadLogs = true;
                await LoadLogsAsync();
            }
        }
    }
}
