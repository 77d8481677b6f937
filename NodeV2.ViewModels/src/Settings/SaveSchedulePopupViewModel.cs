/*
 * Popup view model that names and saves the current schedule. SaveAsync builds a SavedSchedules
 * holding only the name and checks it with SavedSchedulesValidator backed by the copy program
 * service. On success it stores the schedule with the current time and closes the modal; on
 * failure it shows the validation text. Cancel closes the modal without saving.
 */
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using FluentValidation.Results;
using NodeV2.Language;
using Xamarin.Forms;
using NodeV2.Services.Validators;
using NodeV2.Services.Data;
using NodeV2.Service.Interface;

namespace NodeV2.ViewModels.Settings
{
    public class SaveSchedulePopupViewModel : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private readonly ICopyProgramService _copyProgramService;
        private string _scheduleName;

        public SaveSchedulePopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService,
            ICopyProgramService copyProgramService)
                            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;
            _copyProgramService = copyProgramService;

            // SaveCommand is disabled while busy; CancelCommand has no such check.
            SaveCommand = new Command( async () => {await SaveAsync();}, () => !IsBusy);
            CancelCommand = new Command(async () => { await CancelAsync(); });

            TextEnterScheduleName = translationService.Translate("EnterScheduleNamePrompt");
            TextCancel = translationService.Translate("Cancel");
            TextSave = translationService.Translate("SaveButtonLabel");
        }

        public string TextEnterScheduleName { get; set; }
        public string TextCancel { get; set; }
        public string TextSave { get; set; }

        private string _validationError;
        public string ValidationError {
            get => _validationError;
            set => SetProperty(ref _validationError, value);
        }

        public string ScheduleName {
            get => _scheduleName;
            set => SetProperty(ref _scheduleName, value);
        }

        public ISetResultValue<string> ResultSetter { get; internal set; }
        public Command CancelCommand { get; set; }
        public Command SaveCommand { get; set; }

        private async Task SaveAsync()
        {
            var schedules = new SavedSchedules() { Name = ScheduleName };
            var validator = new SavedSchedulesValidator(_copyProgramService);
            ValidationResult results = await validator.ValidateAsync(schedules);

            // The schedule is saved before the busy count is raised, so the busy state only covers
            // closing the popup; on failure ValidationError gets the joined FluentValidation error
            // messages and nothing is saved.
            if (results.IsValid)
            {
                _copyProgramService.SaveScheduleWithNameAndCreatedDate(ScheduleName, DateTime.Now);

                IncrementBusyCount();
                SaveCommand.ChangeCanExecute();

                // Any exception from closing the popup is caught here, so once the save has
                // happened SaveAsync still completes normally.
                try
                {
                    await PopInternalAsync(true);
                }
                catch (Exception)
                {
                }
                finally
                {
                    DecrementBusyCount(true);
                    SaveCommand.ChangeCanExecute();
                }
            }
            else
                ValidationError = results.ToString();            
        }

        private async Task PopInternalAsync(bool succeeded)
        {
            await NavigationService.PopModalAsync();
        }

        /// <summary>
        /// Closes the popup without saving; ScheduleName and ValidationError are left as they were.
        /// </summary>
        private async Task CancelAsync()
        {
            await PopInternalAsync(false);
        }
    }

}
