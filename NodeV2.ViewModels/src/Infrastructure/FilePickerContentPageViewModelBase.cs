/*
 * Base for page view models that let the user choose an image from storage or from the camera. A
 * picked path goes into SelectedFilePath, whose setter hands off to the subclass's
 * UpdateProfileImageAsync. When storage or camera permission is refused, or when camera setup or
 * capture throws, the page is popped instead.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Interfaces;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Infrastructure
{
    public abstract class FilePickerContentPageViewModelBase : CustomContentPageViewModelBase
    {
        private readonly IFilePicker _filePicker;
        private readonly IPermissionsManager _permissionsManager;
        private readonly IMediaPlugin _mediaPlugin;

        private string _selectedFilePath;

        /// <summary>
        /// Called from the SelectedFilePath setter without being awaited, so it can finish after
        /// the setter returns.
        /// </summary>
        protected abstract Task UpdateProfileImageAsync();

        public FilePickerContentPageViewModelBase(
            INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService,
            IFilePicker filePicker,
            IPermissionsManager permissionsManager,
            IMediaPlugin mediaPlugin)
        : base(navigationService, dialogService, deviceStateManager, translationService)
        {
            _filePicker = filePicker;
            _permissionsManager = permissionsManager;
            _mediaPlugin = mediaPlugin;
        }

        public string SelectedFilePath
        {
            get { return _selectedFilePath; }
            set
            {
                SetProperty(ref _selectedFilePath, value);
                // Runs on every assignment, even when the value did not change.
                UpdateProfileImageAsync();
            }
        }

        /// <summary>
        /// Each read builds a new Command wrapping OpenFilePicker.
        /// </summary>
        public ICommand OpenFilePickerCommand => new Command(OpenFilePicker);

        protected async void OpenFilePicker()
        {
            // When storage permission is missing, this pops the page and returns
            // without opening the picker.
            if (!await CheckStoragePermission())
            {
                return;
            }
            SelectedFilePath = await _filePicker.PickImageAsync();
        }

        /// <summary>
        /// Unlike OpenFilePicker, this checks camera permission inline and pops the page itself
        /// when permission is refused.
        /// </summary>
        protected internal async void TakePicture()
        {
            if (!await _permissionsManager.CheckPermissionsAsync(Permission.Camera))
            {
                await NavigationService.PopAsync();
                return;
            }
            try
            {
                // The capability flags are read only after initialization. When no usable camera
                // is reported, nothing happens and the page stays.
                await _mediaPlugin.InitializeAsync();
                if (_mediaPlugin.IsCameraAvailable && _mediaPlugin.IsTakePhotoSupported)
                {
                    SelectedFilePath = await _filePicker.TakeImageAsync();
                }
            }
            catch
            {
                await NavigationService.PopAsync();
            }
        }

        /// <summary>
        /// Without storage permission the page is popped and false is returned.
        /// </summary>
        protected async Task<bool> CheckStoragePermission()
        {
            if (!await _permissionsManager.CheckPermissionsAsync(Permission.Storage))
            {
                await NavigationService.PopAsync();
                return false;
            }
            return true;
        }
    }
}
