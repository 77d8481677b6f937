/*
 * Renames one program on the connected controller. ProgramCode has to be set before navigation;
 * NavigatedToAsync then takes the title and the current name from NameHelper. Saving sends the
 * name to the device, using the title when the name is empty, and pops the page.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class ProgramNameEditPageViewModel
        : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;
        private string _programName;
        private readonly NameHelper _nameHelper;

        public ProgramNameEditPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IDeviceStateManager deviceStateManager)
            : base(
                navigationService, 
                dialogService,
                translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            SaveCommand = new Command(async () => await SaveAsync());

            // NameHelper is built from the same translation and device services, so labels and
            // current names come from the live device state.
            _nameHelper = new NameHelper(translationService, deviceStateManager);
        }

        public Command SaveCommand { get; set; }

        public string ProgramNameLabel => _translationService.Translate("ProgramNameLabel");
        public string SaveLabel => _translationService.Translate("SaveButtonLabel");

        /// <summary>
        /// Selects the program to edit. It is read in NavigatedToAsync and in SaveAsync.
        /// </summary>
        public char ProgramCode { get; set; }

        public string ProgramName
        {
            get { return _programName; }
            set { SetProperty(ref _programName, value); }
        }

        public override Task NavigatedToAsync()
        {
            Title = _nameHelper.GetProgramLabel(ProgramCode);
            ProgramName = _nameHelper.GetProgramNameByCode(ProgramCode);
            return base.NavigatedToAsync();
        }

        async Task SaveAsync()
        {
            // An empty or null name is replaced with the program's label, so the command is never
            // sent with an empty name.
            if (string.IsNullOrEmpty(ProgramName))
            {
                ProgramName = Title;
            }

            // Send the name to the controller
            await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.ProgramName(ProgramCode, ProgramName)), _deviceStateManager.Connection.Device);

            await NavigationService.PopAsync();
        }
    }
}
