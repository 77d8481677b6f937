/*
 * Lists schedules saved through the copy-program service and lets the user import one onto the
 * connected device, or delete one or all of them. Navigating to the page loads the list. Each
 * delete asks for confirmation, calls the service and reloads the whole list. An import asks for
 * confirmation, pushes the saved schedule to the device and re-reads all device state inside
 * CallDeviceAsync, then shows a completion alert naming the schedule.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Services;
using NodeV2.Service.Interface;
using NodeV2.Language;
using NodeV2.ViewModels.Interfaces;
using XamarinUniversity.Infrastructure;

namespace NodeV2.ViewModels.More
{
    public class SchedulesPageViewModel : PageViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly ITranslationService _translationService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IMessageGenerationService _messageGenerationService;
        private readonly ICopyProgramService _copyProgramService;
        private readonly IDeviceStateManager _deviceStateManager;

        private ObservableCollection<ScheduleListItem> _items;
        private ObservableCollection<ScheduleListItem> _scheduleItems;

        public SchedulesPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDeviceInfoService deviceInfoService,
            IMessageGenerationService messageGenerationService,
            ICopyProgramService copyProgramService,
            IDeviceStateManager deviceStateManager)
            : base(navigationService, dialogService, translationService)
        {
            _dialogService = dialogService;
            _translationService = translationService;
            _deviceInfoService = deviceInfoService;
            _messageGenerationService = messageGenerationService;
            _copyProgramService = copyProgramService;
            _deviceStateManager = deviceStateManager;
        }

        public ObservableCollection<ScheduleListItem> ScheduleItems
        {
            get { return _scheduleItems; }
            set { SetProperty(ref _scheduleItems, value); }
        }

        public string Instructions
        {
            // Two translated paragraphs separated by a blank line. The translated save-button
            // caption is passed as a format argument to the second one.
            get { return _translationService.Translate("SchedulesImportInstructions") + "\n\n" + _translationService.Translate("SchedulesSaveInstructions", _translationService.Translate("SaveScheduleButton")); }
        }

        public string DeleteLabel
        {
            get { return _translationService.Translate("DeleteButtonLabel"); }
        }

        public string DeleteAllLabel
        {
            get { return _translationService.Translate("DeleteAllButtonLabel"); }
        }

        public async System.Threading.Tasks.Task BuildListItems()
        {
            Trace.WriteLine(string.Format("### SchedulesPageViewModel {0}", GetHashCode()));

            // Each load starts from an empty collection and then assigns a copy to ScheduleItems,
            // so the bound list is replaced as a whole rather than changed in place.
            _items = new ObservableCollection<ScheduleListItem>();

            Title = _translationService.Translate("SavedSchedulesLabel");

            _items.AddRange(await _copyProgramService.GetScheduleList());

            ScheduleItems = _items.ToObservableCollection();
        }


        public Xamarin.Forms.Command CopyScheduleCommand
        {
            // The command parameter must be a ScheduleListItem, since SavedSchedules casts it to
            // one.
            get { return new Xamarin.Forms.Command<object>(async (schedule) => await SavedSchedules(schedule)); }
        }

        public Xamarin.Forms.Command DeleteScheduleCommand
        {
            get { return new Xamarin.Forms.Command<object>(async (schedule) => await DeleteSchedule(schedule)); }
        }

        public Xamarin.Forms.Command DeleteAllSchedulesCommand
        {
            get { return new Xamarin.Forms.Command(async () => await DeleteAllSchedules()); }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so it has to be set before the view
        /// reads it. MorePageViewModel does this through its navigation initializer.
        /// </summary>
        public bool ShowImportButtons { get; set; }

        private async System.Threading.Tasks.Task DeleteAllSchedules()
        {
            // Only a Yes answer deletes; the list is then reloaded from the service.
            var result = await DialogService.ShowUntitledPromptAsync("DeleteAllSchedulesMessage", "Yes", "No");
            if (result)
            {
                await _copyProgramService.DeleteAllSchedules();
                await BuildListItems();
            }
        }

        private async System.Threading.Tasks.Task DeleteSchedule(object schedule)
        {
            var scheduleListItem = (ScheduleListItem)schedule;
            // The schedule's Name fills the first placeholder of the translated message.
            var result = await DialogService.ShowUntitledPromptAsync("DeleteSingleScheduleMessage", "Yes", "No",
                getMessage: (translatedBody) => string.Format(translatedBody, scheduleListItem.Name));
            if (result)
            {
                // Deletion goes by Id, so schedules that share a name stay distinct.
                await _copyProgramService.DeleteScheduleById(scheduleListItem.Id);
                await BuildListItems();
            }
        }

        private async System.Threading.Tasks.Task SavedSchedules(object schedule)
        {
            var scheduleListItem = (ScheduleListItem)schedule;
            // Same confirm-then-act pattern as delete, with the schedule name formatted into the
            // translated message.
            var result = await DialogService.ShowPromptAsync("ScheduleImportTitle", "ScheduleImportMessage", "ImportButton", "Cancel", getMessage: (translatedBody) => string.Format(translatedBody, scheduleListItem.Name));
            if (result)
            {
                // The push comes before ReadAllAsync, so the state read back reflects the imported
                // schedule. When there is no connection, null is passed as the device.
                await CallDeviceAsync(async () =>
                {
                    await _copyProgramService.PushSavedToDevice(scheduleListItem.Id);
                    await _deviceStateManager.ReadAllAsync();
                }, _deviceStateManager.Connection?.Device);

                // Shown once CallDeviceAsync returns, with the schedule name passed as the message
                // argument.
                await _dialogService.ShowAlertAsync("ScheduleImportCompletedTitle", "ScheduleImportCompleteMessage", "Ok", new object[] { scheduleListItem.Name });
            }
        }

        public override async System.Threading.Tasks.Task NavigatedToAsync()
        {
            // The list is reloaded on every visit, so the page shows the service's current
            // schedules each time it appears.
            await BuildListItems();
        }

    }
}
