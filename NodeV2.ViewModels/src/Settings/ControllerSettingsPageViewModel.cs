/*
 * Backs the controller settings page: it shows the connected controller's name, serial number,
 * firmware versions, image and location, flags which firmware parts have newer versions, and saves
 * edits to the data store and the device. On navigation, NavigatedToAsync loads the stored
 * peripheral record and decides whether a passcode exists by trying to log in with PIN "0". It
 * then calls LoadControllerData, which refills the fields only when the controller name differs
 * from OriginalControllerName. A picked or deleted image reaches UpdateProfileImageAsync, which
 * copies the file into app image storage. SaveAsync writes image and location changes; on a rename
 * it also sends the name to the device, disconnects, waits and reconnects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using NodeV2.ViewModels.Maps;
using NodeV2.ViewModels.Services;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
	/// <summary>
	/// Also acts as the result receiver for the passcode popup through ISetResultValue, so the
	/// popup's outcome lands in PasscodeSucceeded.
	/// </summary>
	public class ControllerSettingsPageViewModel : FilePickerContentPageViewModelBase, ISetResultValue<PasscodeResult>
	{
		private readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png" };
		/// <summary>
		/// Pause between disconnecting after a rename and trying to reconnect, giving the
		/// controller time to restart.
		/// </summary>
		private static TimeSpan DeviceRebootTime = TimeSpan.FromSeconds(15);
		/// <summary>
		/// CanSave compares the name length against this, so with a value of 1 an empty or null
		/// name disables saving.
		/// </summary>
		private const int ControllerNameMinLength = 1;
		private readonly IDataService _dataService;
		private readonly ISleeper _sleeper;
		private readonly IDeviceStateManager _deviceStateManager;
		private readonly IDialogService _dialogService;
		private readonly IFileService _fileService;
		private readonly ITranslationService _translationService;
		private readonly IFirmwareService _firmwareService;
		private IFirmwareUpdateService _firmwareUpdateService;
		private string _addOrEditPasscodeText;
		private string _addOrEditMapLocationText;
		private string _controllerImage;
		private ImageSource _controllerImageSource;
		private string _controllerName;
		/// <summary>
		/// Serves as a guard: LoadControllerData and SetFirmwareAlertIcon do nothing while the
		/// current controller name equals this value.
		/// </summary>
		private string _originalControllerName;
		private string _bootloaderFirmwareVersion;
		private string _bluetoothFirmwareVersion;
		private string _controllerFirmwareVersion;
		/// <summary>
		/// Set in NavigatedToAsync from the PIN "0" login attempt; it picks the passcode button
		/// text and the route AddOrEditPasscode takes.
		/// </summary>
		private bool _hasPasscode;
		private string _location;
		private PeripheralDevice _peripheralDevice;
		private string _serialNumber;
		private bool _hasPosition;
		private readonly ILocalFirmwareService _localFirmwareService;
		private bool _bluetoothUpdateAvailable;
		private bool _controllerUpdateAvailable;
		private bool _bootloaderUpdateAvailable;

		public ObservableCollection<Pin> Pins { get; set; } = new ObservableCollection<Pin>();
		public ControllerSettingsPageViewModel(
			INavigationService navigationService,
			IDialogService dialogService,
			ITranslationService translationService,
			IDeviceStateManager deviceStateManager,
			IFileService fileService,
			IDataService dataService,
			IFirmwareService firmwareService,
			ILocalFirmwareService localFirmwareService,
			IPermissionsManager permissionsManager,
			IFilePicker filePicker,
			IMediaPlugin mediaPlugin,
			ISleeper sleeper,
			IFirmwareUpdateService firmwareUpdateService) : base(navigationService, dialogService, deviceStateManager, translationService, filePicker, permissionsManager, mediaPlugin)
		{
			_translationService = translationService;
			_deviceStateManager = deviceStateManager;
			_fileService = fileService;
			_localFirmwareService = localFirmwareService;
			_dataService = dataService;
			_sleeper = sleeper;
			_dialogService = dialogService;
			_firmwareService = firmwareService;
			_firmwareUpdateService = firmwareUpdateService;

			Title = translationService.Translate("ControllerSettingsPageTitle");

			SaveCommand = new Command(async () => await SaveAsync(), CanSave);
			AddOrEditPasscodeCommand = new Command(AddOrEditPasscode);
			AddOrEditMapLocationCommand = new Command(async () => await LocateOnMapAsync());
			ModifyControllerImageCommand = new Command(async () => await DisplayControllerImageActions());
			DownloadAndInstallLatestFirmwareCommand = new Command(async () => await DownloadAndInstallLatestFirmware());
		}

		public Command AddOrEditPasscodeCommand { get; }

		public Command AddOrEditMapLocationCommand { get; }

		public Command SaveCommand { get; }

		public Command ModifyControllerImageCommand { get; }

		public Command DownloadAndInstallLatestFirmwareCommand { get; }

		public string AlertIcon => "NodeV2.Resources.Drawable.warning.svg";

		public string GeneralLabel => _translationService.Translate("SettingsGeneralLabel");

		public string SecurityLabel => _translationService.Translate("SettingsSecurityLabel");

		public string ControllerNamePlaceholder => _translationService.Translate("SettingsControllerNamePlaceholder");

		public string AddLocationPlaceholder => _translationService.Translate("SettingsAddLocationPlaceholder");

		public string SerialNumberSettingLabel => _translationService.Translate("SettingsSerialNumberSettingLabel");

		public string BootloaderFirmwareVersionSettingLabel => _translationService.Translate("SettingsBootloaderFirmwareVersionSettingLabel");

		public string BluetoothFirmwareVersionSettingLabel => _translationService.Translate("SettingsBluetoothFirmwareVersionSettingLabel");

		public string ControllerFirmwareVersionSettingLabel => _translationService.Translate("SettingsControllerFirmwareVersionSettingLabel");

		public string PasscodeSettingLabel => _translationService.Translate("SettingsPasscodeSettingLabel");

		public string SaveText => _translationService.Translate("SaveButtonLabel");

		/// <summary>
		/// Nullable so that "no result yet" is distinct from failure; NavigatedToAsync acts only on
		/// true and then resets it to false.
		/// </summary>
		public bool? PasscodeSucceeded { get; set; }

		public bool BluetoothUpdateAvailable
		{
			get => _bluetoothUpdateAvailable;
			set => SetProperty(ref _bluetoothUpdateAvailable, value);
		}
		public bool  ControllerUpdateAvailable
		{
			get => _controllerUpdateAvailable;
			set => SetProperty(ref _controllerUpdateAvailable, value);
		}
		public bool BootloaderUpdateAvailable
		{
			get => _bootloaderUpdateAvailable;
			set => SetProperty(ref _bootloaderUpdateAvailable, value);
		}

		public string ControllerName
		{
			get => _controllerName;
			set
			{
				SetProperty(ref _controllerName, value);
				// Re-evaluates CanSave on every edit so the save button enables or disables as the
				// name becomes empty or non-empty.
				SaveCommand.ChangeCanExecute();
			}
		}

		public string OriginalControllerName
		{
			get => _originalControllerName;
			// Plain setter without change notification, because this value is only compared
			// against, never bound.
			set => _originalControllerName = value;
		}

		public string AddOrEditPasscodeText
		{
			get => _addOrEditPasscodeText;
			set => SetProperty(ref _addOrEditPasscodeText, value);
		}

		public string AddOrEditMapLocationText
		{
			get => _addOrEditMapLocationText;
			set => SetProperty(ref _addOrEditMapLocationText, value);
		}

		public string SerialNumber
		{
			get => _serialNumber;
			set => SetProperty(ref _serialNumber, value);
		}

		public string BootloaderFirmwareVersion
		{
			get => _bootloaderFirmwareVersion;
			set => SetProperty(ref _bootloaderFirmwareVersion, value);
		}

		public string BluetoothFirmwareVersion
		{
			get => _bluetoothFirmwareVersion;
			set => SetProperty(ref _bluetoothFirmwareVersion, value);
		}

		public string ControllerFirmwareVersion
		{
			get => _controllerFirmwareVersion;
			set => SetProperty(ref _controllerFirmwareVersion, value);
		}

		public bool ProfileImageAvailable => !string.IsNullOrWhiteSpace(ControllerImage);

		public string ControllerImage
		{
			get => _controllerImage;
			set
			{
				SetProperty(ref _controllerImage, value);
				RaisePropertyChanged(nameof(ProfileImageAvailable));
				// An empty or whitespace path falls back to the embedded default controller
				// picture; otherwise the image loads from the file path.
				ControllerImageSource = string.IsNullOrWhiteSpace(_controllerImage)
					? ImageSource.FromResource("NodeV2.Resources.Drawable.node-bt-controller.png",
						Application.Current.GetType().Assembly) :
					ImageSource.FromFile(ControllerImage);
			}
		}

		public ImageSource ControllerImageSource
		{
			get => _controllerImageSource;
			set => SetProperty(ref _controllerImageSource, value);
		}

		public string Location
		{
			get => _location;
			set => SetProperty(ref _location, value);
		}

		public string Passcode { get; set; }

		public bool HasPasscode { get; internal set; }

		public bool HasPosition
		{
			get => _hasPosition;
			set => SetProperty(ref _hasPosition, value);
		}

		public void SetResultValue(PasscodeResult result) => PasscodeSucceeded = result.PasscodeSucceeded;

		protected override async Task UpdateProfileImageAsync()
		{
			// Null means nothing was picked. Empty string is the deletion marker set by
			// DeletePicture: the image clears here, and SaveAsync later deletes the stored image.
			if (SelectedFilePath == null) return;

			if (SelectedFilePath == string.Empty)
			{
				ControllerImage = SelectedFilePath;
				RaisePropertyChanged(nameof(ControllerImage));
				return;
			}

			// Only absolute local paths beginning with "/" are accepted; anything else gets a
			// warning and leaves the image unchanged.
			if (!SelectedFilePath.StartsWith("/"))
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "NotLocalFile", "Ok");
				return;
			}

			if (!File.Exists(SelectedFilePath))
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "ImageNotFound", "Ok");
				return;
			}

			// Validate the file extension
			if (_imageExtensions.All(x => !string.Equals(x, Path.GetExtension(SelectedFilePath), StringComparison.OrdinalIgnoreCase)))
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "InvalidImageFileType", "Ok");
				return;
			}

			string destinationPath = null;
			try
			{
				// The copy is named from the device id plus a timestamp. The hour uses "hh", a
				// 12-hour field. The file always gets a .jpg name, whatever the source extension.
				var dateFileName = DateTime.Now.ToString("yyyyMMddhhmmss");
				string fileName = $"{_deviceStateManager.Connection.Device.DeviceId}_"
					+ dateFileName + ".jpg";
				string destinationDirectory = _fileService.GetImageStorageFilePath();

				if (!Directory.Exists(destinationDirectory)) Directory.CreateDirectory(destinationDirectory);
				destinationPath = Path.Combine(destinationDirectory, fileName);
				// The byte read and write run on a background task, wrapped by CallExternalAsync.
				// A failure is caught below, so the image stays unchanged and a warning is shown.
				await CallExternalAsync(() => Task.Run(() =>
				{
					var content = _fileService.GetImageBytes(SelectedFilePath);
					File.WriteAllBytes(destinationPath, content);
				}));
			}
			catch (Exception e)
			{
				Trace.WriteLine("###### " + e);
				await _dialogService.ShowAlertAsync("WarningTitle", "ErrorSavingImageFile", "Ok");
				return;
			}

			// LoadControllerData may return early because of its name guard, so the new path is
			// assigned explicitly afterwards. That assignment also swaps ControllerImageSource to
			// the copied file.
			LoadControllerData();
			if (!string.IsNullOrEmpty(destinationPath))
			{
				ControllerImage = destinationPath;
				RaisePropertyChanged(nameof(ControllerImage));
			}
		}

		/// <summary>
		/// The peripheral record is loaded first because the passcode, position and field-loading
		/// steps below all read _peripheralDevice.
		/// </summary>
		public override async Task NavigatedToAsync()
		{
			if (_deviceStateManager.Connection != null)
			{
				_peripheralDevice = await _dataService.GetConnectedDeviceAsync(_deviceStateManager.Connection.Device.DeviceId);
			}

			// True only when returning from a successful passcode entry. The flag is cleared first
			// so later visits don't reopen the edit page. _hasPasscode is not recomputed on this
			// path.
			if (PasscodeSucceeded == true)
			{
				PasscodeSucceeded = false;
				await NavigationService.PushAsync<AddEditPasscodePageViewModel>(vm => vm.HasPasscode = true);
			}
			else
			{
				// Attempts login with PIN "0"; a false result is taken to mean a real passcode is
				// set, so _hasPasscode becomes true.
				var hasPasscode = await GetDeviceAsync(async () =>
					await _deviceStateManager.LoginUsingPinAsync("0", null),
					_deviceStateManager.Connection?.Device);

				_hasPasscode = hasPasscode == false;
			}

			// A position counts as set when either coordinate is nonzero. For example, latitude 0
			// and longitude 12.5 gives true, while both 0 gives false, as does a missing record.
			HasPosition = _peripheralDevice != null &&
				(_peripheralDevice.Latitude != 0 || _peripheralDevice.Longitude != 0);

			LoadControllerData();
		}

		private void LoadControllerData()
		{
			if (_deviceStateManager.Current == null ||
				_deviceStateManager.Current.Controller.Name == OriginalControllerName)
			{
				return;
			}

			// Runs as async void without being awaited. Its guard executes before
			// OriginalControllerName is updated below, so it sees the same name mismatch this
			// method saw. The fields are then filled while the version fetch is still pending.
			SetFirmwareAlertIcon();

			var controller = _deviceStateManager.Current.Controller;
			OriginalControllerName = controller.Name;
			ControllerName = controller.Name;
			ControllerImage = _peripheralDevice?.ImagePath;
			SerialNumber = _deviceStateManager.Current.Controller.SerialNumber.ToString();
			// Joins version and letter with a space, so version 3 with letter "B" shows as "3 B".
			ControllerFirmwareVersion = controller.Version + " " + controller.VersionLetter;
			BootloaderFirmwareVersion = controller.BootloaderVersion;
			BluetoothFirmwareVersion = controller.BluetoothVersion;

			Location = _peripheralDevice?.Location;

			AddOrEditPasscodeText = _hasPasscode
				? _translationService.Translate("SettingsEditPasscode")
				: _translationService.Translate("SettingsAddPasscode");
		}
		/// <summary>
		/// Compares each available firmware file against the device's versions and raises the
		/// matching update flag. The flags are only ever set to true here, never cleared.
		/// </summary>
		private async void SetFirmwareAlertIcon()
		{
			if (_deviceStateManager.Current == null ||
				_deviceStateManager.Current.Controller.Name == OriginalControllerName)
			{
				return;
			}

			await _firmwareService.GetLatestFirmwareVersionsAsync();

			// Uses the remote version list when the network is reachable, otherwise the firmware
			// files bundled locally.
			var selected = _firmwareService.NetworkAvailable ? _firmwareService.LatestFirmwareVersions : _localFirmwareService.GetFirmwareFileInfo();

			foreach (KeyValuePair<FirmwareType, FirmwareFileInfo> kvp in selected.OrderBy(kvp => kvp.Key))
			{
				var firmwareType = kvp.Key;
				var firmwareFile = kvp.Value;

				var upgradeDeviceVersion = VersionComparisonService.GetDeviceVersionIfNeedsUpgrade(_deviceStateManager,
					firmwareFile.Type,
					firmwareFile.VersionString);

				// A null result means the device is already at or above this file's version, so no
				// flag is raised for it.
				if (upgradeDeviceVersion == null) continue;
				if (firmwareType == FirmwareType.Bluetooth)
				{
					BluetoothUpdateAvailable = true;
				} else if (firmwareType == FirmwareType.Bootloader)
				{
					BootloaderUpdateAvailable = true;
				}
				else
				{
					ControllerUpdateAvailable = true;
				}
			}
		}

		/// <summary>
		/// The delete option is added only when an image is set; otherwise a null tuple is passed
		/// and the sheet offers just take and choose.
		/// </summary>
		private async Task DisplayControllerImageActions()
		{
			await _dialogService.ShowActionSheetAsync(
				"ChangeControllerPhoto", "Cancel", new Dictionary<string, Action>
				{
					{ "TakePhoto", TakePicture },
					{ "ChoosePhoto", OpenFilePicker }
				}, !string.IsNullOrEmpty(ControllerImage)
					? ("DeletePhoto", DeletePicture)
					: ((string, Action)?)null);
		}

		/// <summary>
		/// Writes to the database first and renames the device second. The busy count is held
		/// throughout, and the page is popped at the end.
		/// </summary>
		private async Task SaveAsync()
		{
			IncrementBusyCount();
			try
			{
				await CallDatabaseAsync(async () =>
				{
					// An empty image path means the user deleted the photo, so the stored image is
					// removed. The update below still runs because the path now differs from the
					// record.
					if (ControllerImage == string.Empty)
					{
						await _dataService.DeleteControllerImageAsync(_deviceStateManager.Connection.Device.DeviceId);
					}
					// Writes only when image or location differs from the stored record. The
					// in-memory record is then updated so a second save compares against the new
					// values.
					if (ControllerImage != _peripheralDevice?.ImagePath ||
						Location != _peripheralDevice?.Location)
					{
						await _dataService.UpdateControllerImageLocationAsync(_deviceStateManager.Connection.Device.DeviceId,
							ControllerImage, Location);
						if (_peripheralDevice != null)
						{
							_peripheralDevice.ImagePath = ControllerImage;
							_peripheralDevice.Location = Location;
						}
					}
				});

				// On iOS the current name is read from the advertised name; on other platforms
				// from the device name.
				var oldName = Device.RuntimePlatform == Device.iOS ? _deviceStateManager.Connection.Device.AdvertisedName : _deviceStateManager.Connection.Device.DeviceName;

				if (oldName != ControllerName)
				{
					// The user is warned before renaming, since the device is disconnected and
					// restarted afterwards.
					await _dialogService.ShowUntitledAlertAsync("ControllerSettingsPromptForRename", "Ok");
					await CallDeviceAsync(async () =>
					{
						await _deviceStateManager.UpdateAsync(Commands.ControllerName(ControllerName));
						await _dataService.UpdateControllerNameAsync(_deviceStateManager.Connection.Device.DeviceId,
							ControllerName);
					}, _deviceStateManager.Connection?.Device);

					// The rename takes effect after a restart, so the connection is dropped and
					// reopened after DeviceRebootTime (15 seconds).
					await _deviceStateManager.Connection.DeviceCommunication.DisconnectAsync();

					Trace.WriteLine($"{nameof(ControllerSettingsPageViewModel)}: Waiting {DeviceRebootTime} before reconnecting");

					try
					{
						await _sleeper.SleepAsync(DeviceRebootTime);
						Connection connection = await _deviceStateManager.Connection.DeviceCommunication.ReconnectAsync();
						// A null or unsuccessful reconnection sends the user to the connect tab
						// instead of staying on this page.
						if (connection == null || !connection.IsSuccessful)
						{
							await NavigationService.SwitchTabPageAsync<ConnectPageViewModel>();
						}
						else
						{
							// Stores the new connection and writes the new name into both name
							// fields, so the next save's oldName comparison matches.
							_deviceStateManager.Connection = connection;
							_deviceStateManager.Connection.Device.AdvertisedName = ControllerName;
							_deviceStateManager.Connection.Device.DeviceName = ControllerName;

							OriginalControllerName = ControllerName;
						}

					}
					catch (Exception e)
					{
						Trace.WriteLine(e);

						await NavigationService.SwitchTabPageAsync<ConnectPageViewModel>();
					}
				}
			}
			finally
			{
				// Decremented in finally so the busy indicator clears even when a step throws.
				DecrementBusyCount();
			}

			// Reached after the rename path too, including when it switched to the connect tab. It
			// is skipped if an exception escapes the try block.
			await NavigationService.PopAsync();
		}

		/// <summary>
		/// The null-conditional yields null for a null name, and null &gt;= 1 is false, so saving
		/// stays disabled.
		/// </summary>
		private bool CanSave() => ControllerName?.Length >= ControllerNameMinLength;

		private void DeletePicture() => SelectedFilePath = "";

		/// <summary>
		/// Uses the same network-or-local choice of firmware list as SetFirmwareAlertIcon, then
		/// lets the update service decide what to install.
		/// </summary>
		private async Task DownloadAndInstallLatestFirmware()
		{
			await _firmwareService.GetLatestFirmwareVersionsAsync();
			await _firmwareUpdateService.CheckAndUpdateFirmwareIfNecessaryAsync(_firmwareService.NetworkAvailable ? _firmwareService.LatestFirmwareVersions : _localFirmwareService.GetFirmwareFileInfo());
		}

		private async Task LocateOnMapAsync() => await NavigationService.PushAsync<MapPageViewModel>(vm => vm.MultiDeviceMode = false);

		/// <summary>
		/// With a passcode set, the current one is verified first in a modal popup that reports
		/// back through SetResultValue. NavigatedToAsync then opens the edit page. Without a
		/// passcode, the add page opens directly.
		/// </summary>
		private async void AddOrEditPasscode()
		{
			if (_hasPasscode)
			{
				await NavigationService.PushModalAsync<EnterPasscodePopupViewModel>(vm => vm.ResultSetter = this);
			}
			else
			{
				await NavigationService.PushAsync<AddEditPasscodePageViewModel>(vm => vm.HasPasscode = false);
			}
		}
	}
}
