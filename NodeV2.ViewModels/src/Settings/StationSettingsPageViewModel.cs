/*
 * Edits one station's name, cycle and soak times and photo, then saves the first three to the
 * device and the photo path to the local database. A caller sets StationViewModel before
 * navigation, and NavigatedToAsync copies its values into the page's properties once and then
 * drops it. The photo path arrives in SelectedFilePath through the base class's picker and photo
 * actions, and UpdateProfileImageAsync validates it and copies the image into app storage. Save
 * writes the station through IDeviceStateManager, reconciles the database image record, then pops
 * the page.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class StationSettingsPageViewModel : FilePickerContentPageViewModelBase
	{
		/// <summary>
		/// Accepted photo extensions, which UpdateProfileImageAsync compares ignoring case.
		/// </summary>
		private readonly string[] _imageExtensions = new[] { ".jpg", ".jpeg", ".png" };
		private readonly ITranslationService _translationService;
		private readonly IDeviceStateManager _deviceStateManager;
		private readonly IFileService _fileService;
		private readonly IDataService _dataService;
		private readonly IDialogService _dialogService;
		private readonly NameHelper _nameHelper;

		private string _stationName;
		private string _stationNamePlaceholder;
		private string _stationImagePath;
		private bool _cycleSoakSetting;
		private int _cycleSecondsSetting;
		private int _soakSecondsSetting;

		public StationSettingsPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager, IFileService fileService, IDataService dataService, IPermissionsManager permissionsManager, IMediaPlugin mediaPlugin, IFilePicker filePicker) : base(navigationService, dialogService, deviceStateManager, translationService, filePicker, permissionsManager, mediaPlugin)
		{
			_translationService = translationService;
			_deviceStateManager = deviceStateManager;
			_fileService = fileService;
			_dataService = dataService;
			_dialogService = dialogService;
			_nameHelper = new NameHelper(_translationService, _deviceStateManager);

			SaveCommand = new Command(Save);
			NavigateToCycleSettingCommand = new Command(async () => await NavigateToCycleSetting());
			NavigateToSoakSettingCommand = new Command(async () => await NavigateToSoakSetting());
			ModifyStationImageCommand = new Command(async () => await DisplayStationImageActions());
		}

		public string SaveText => _translationService.Translate("SaveButtonLabel");
		public string EditLabel => _translationService.Translate("Edit");

		public Command SaveCommand { get; set;  }
		public Command NavigateToCycleSettingCommand { get; set; }
		public Command NavigateToSoakSettingCommand { get; set; }
		public Command ModifyStationImageCommand { get; set; }

		public string StationNamePlaceholder
		{
			get => _stationNamePlaceholder;
			set => SetProperty(ref _stationNamePlaceholder, value);
		}

		/// <summary>
		/// Input set by the caller before navigation and cleared once NavigatedToAsync has read it.
		/// </summary>
		internal Dashboard.StationViewModel StationViewModel { get; set; }

		public string StationName
		{
			get => _stationName;
			set => SetProperty(ref _stationName, value);
		}

		public string CycleSoakLabel => _translationService.Translate("SettingsCycleSoakLabel");
		public string CycleSettingLabel => _translationService.Translate("SettingsCycleSettingLabel");
		public string SoakSettingLabel => _translationService.Translate("SettingsSoakSettingLabel");
		/// <summary>
		/// True for any path with a non-whitespace character; the empty path set when the photo is
		/// deleted hides the image.
		/// </summary>
		public bool ProfileImageAvailable => !string.IsNullOrWhiteSpace(StationImagePath);

		public int StationNumber { get; set; }

		public string StationImagePath
		{
			get => _stationImagePath;
			set
			{
				SetProperty(ref _stationImagePath, value);
				RaisePropertyChanged(nameof(ProfileImageAvailable));
			}
		}

		/// <summary>
		/// Turning the switch off also zeroes both times, so Save then sends zero cycle and zero
		/// soak. Every set, even of an unchanged value, sends the CycleSoakSetting message.
		/// </summary>
		public bool CycleSoakSetting
		{
			get => _cycleSoakSetting;
			set
			{
				SetProperty(ref _cycleSoakSetting, value);
				if (!CycleSoakSetting)
				{
					CycleSecondsSetting = 0;
					SoakSecondsSetting = 0;
				}
				ReflowCycleSoakSetting();
			}
		}

		public int CycleSecondsSetting
		{
			get => _cycleSecondsSetting;
			set
			{
				SetProperty(ref _cycleSecondsSetting, value);
				RaisePropertyChanged(nameof(CycleSecondsFormatted));
			}
		}

		/// <summary>
		/// Uses the general short TimeSpan format, so for example 90 seconds shows as 0:01:30.
		/// </summary>
		public string CycleSecondsFormatted => TimeSpan.FromSeconds(CycleSecondsSetting).ToString("g");

		public int SoakSecondsSetting
		{
			get => _soakSecondsSetting;
			set
			{
				SetProperty(ref _soakSecondsSetting, value);
				RaisePropertyChanged(nameof(SoakSecondsFormatted));
			}
		}

		public string SoakSecondsFormatted => TimeSpan.FromSeconds(SoakSecondsSetting).ToString("g");	

		public override async Task NavigatedToAsync()
		{
			if (StationViewModel != null)
			{
				// Looks up the saved image record for this device and station; a missing record
				// gives a null path.
				var stationImagePath = await GetDatabaseAsync(async () => (await _dataService.GetStationImageDataAsync(_deviceStateManager.Connection.Device.DeviceId, StationViewModel.StationNumber))?.ImagePath);

				StationNamePlaceholder = _translationService.Translate("StationAndNumber", StationViewModel.StationNumber);
				StationName = StationViewModel.Name;
				// StationNumber is one-based while the helper takes a zero-based index, so station
				// 3 is looked up at index 2. When the placeholder equals that name, the name field
				// is left empty, and Save later falls back to the placeholder.
				if (StationNamePlaceholder == _nameHelper.GetStationNameByIndex(StationViewModel.StationNumber - 1, false))
				{
					StationName = "";
				}

				StationNumber = StationViewModel.StationNumber;
				CycleSecondsSetting = StationViewModel.Cycle;
				SoakSecondsSetting = StationViewModel.Soak;
				StationImagePath = stationImagePath;
				// Clearing the input means any later call keeps the values edited on this page
				// instead of reloading them.
				StationViewModel = null;
			}
			// The switch is on when either time is positive: cycle 0 with soak 300 gives true, and
			// both at 0 gives false.
			CycleSoakSetting = (CycleSecondsSetting > 0 || SoakSecondsSetting > 0);
			ReflowCycleSoakSetting();
		}

		/// <summary>
		/// Handles the path left in SelectedFilePath. Null changes nothing, and an empty string
		/// clears the station image. Otherwise the file must exist and have an accepted extension
		/// before it is copied, and each failed check shows an alert and keeps the old image.
		/// </summary>
		protected override async Task UpdateProfileImageAsync()
		{
			if (SelectedFilePath == null)
			{
				return;
			}

			if (SelectedFilePath == string.Empty)
			{
				StationImagePath = SelectedFilePath;
				RaisePropertyChanged(nameof(StationImagePath));
				return;
			}

			if (!File.Exists(SelectedFilePath))
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "ImageNotFound", "Ok");
				return;
			}

			// The extension comparison ignores case, so ".JPG" is accepted.
			if (_imageExtensions.All(x => !string.Equals(x, Path.GetExtension(SelectedFilePath), StringComparison.OrdinalIgnoreCase)))
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "InvalidImageFileType", "Ok");
				return;
			}

			string destinationPath = null;

			try
			{
				// The copy is named from the device id, the station number, a timestamp and the
				// source extension; for example station 3 with a .png source gives the device id,
				// then _3_, then the timestamp and .png, inside the image storage folder.
				var date = DateTime.Now.ToString("yyyyMMddhhmmss");

				var destinationFileName = $"{_deviceStateManager.Connection.Device.DeviceId.ToString()}_{StationNumber}_{date}{Path.GetExtension(SelectedFilePath)}";

				var directoryPath = _fileService.GetImageStorageFilePath();

				if (!Directory.Exists(directoryPath))
				{
					Directory.CreateDirectory(directoryPath);
				}

				destinationPath = Path.Combine(directoryPath, destinationFileName);

				// The read and the write run on a background thread through Task.Run inside
				// CallExternalAsync.
				await CallExternalAsync(async () => { await Task.Run(SaveProfileImage); });
			}
			catch (Exception ex)
			{
				// Exceptions are only written to the trace output. If one happens before
				// destinationPath is built, destinationPath stays null and the station image is
				// left as it was.
				System.Diagnostics.Trace.WriteLine($"###### {ex}");
			}

			if (!string.IsNullOrEmpty(destinationPath))
			{
				StationImagePath = destinationPath;
				RaisePropertyChanged(nameof(StationImagePath));
			}

			void SaveProfileImage()
			{
				var imageData = _fileService.GetImageBytes(SelectedFilePath);
				File.WriteAllBytes(destinationPath, imageData);
			}
		}

		private async Task NavigateToCycleSetting()
		{
			await NavigationService.PushAsync<CycleSoakTimePickerViewModel>(vm =>
			{
				vm.IsSoaking = false;
				vm.SelectStartTimeLabel = _translationService.Translate("CycleTimeLabel");
				vm.SelectedTimeSpan = TimeSpan.FromSeconds(CycleSecondsSetting);
			});
		}

		private async Task NavigateToSoakSetting()
		{
			await NavigationService.PushAsync<CycleSoakTimePickerViewModel>(vm =>
			{
				vm.IsSoaking = true;
				vm.SelectStartTimeLabel = _translationService.Translate("SoakTimeLabel");
				vm.SelectedTimeSpan = TimeSpan.FromSeconds(SoakSecondsSetting);
			});
		}

		private async Task DisplayStationImageActions()
		{
			// The delete option is offered only when an image path is set; otherwise a null option
			// is passed.
			await _dialogService.ShowActionSheetAsync("ChangeStationPhoto", "Cancel",
				new Dictionary<string, Action> { { "TakePhoto", TakePicture }, { "ChoosePhoto", OpenFilePicker } },
				!string.IsNullOrEmpty(StationImagePath) ? ("DeletePhoto", DeletePicture) : default((string, Action)?));
		}

		/// <summary>
		/// An empty name is replaced by the placeholder before sending. The device update comes
		/// first, then the database step: an empty image path deletes the record, and any other
		/// path is saved only if it differs from the stored one. A null path with no stored record
		/// compares equal, so nothing is written.
		/// </summary>
		private async void Save()
		{
			if (StationName == "")
			{
				StationName = StationNamePlaceholder;
			}

			await CallDeviceAsync(async () =>
			{
				await _deviceStateManager.UpdateAsync(Commands.Station(StationNumber, StationName, CycleSecondsSetting, SoakSecondsSetting));
			}, _deviceStateManager.Connection?.Device);

			await CallDatabaseAsync(async () =>
			{
				if (StationImagePath == string.Empty)
				{
					await _dataService.DeleteStationImageDataAsync(_deviceStateManager.Connection.Device.DeviceId, StationNumber);
				}
				else
				{
					var stationImage = await _dataService.GetStationImageDataAsync(_deviceStateManager.Connection.Device.DeviceId, StationNumber);

					if (StationImagePath != stationImage?.ImagePath)
					{
						await _dataService.SaveStationImageInfoAsync(_deviceStateManager.Connection.Device.DeviceId, StationNumber, StationImagePath);
					}
				}
			});

			await NavigationService.PopAsync();
		}

		/// <summary>
		/// Sets an empty path, which UpdateProfileImageAsync treats as removing the image and which
		/// Save turns into a database delete.
		/// </summary>
		private void DeletePicture()
		{
			SelectedFilePath = "";
		}

		/// <summary>
		/// Broadcasts through MessagingCenter with this view model as sender, to any subscribers
		/// listening for CycleSoakSetting.
		/// </summary>
		private void ReflowCycleSoakSetting()
		{
			MessagingCenter.Send(this, "CycleSoakSetting");
		}
	}
}
