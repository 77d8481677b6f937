/*
 * Edits the rain-sensor click delay of the current controller in whole days, from Off up to seven.
 * Navigation converts the controller's stored seconds to days, shows zero as the translated Off
 * text, and fills the choice list. Saving parses the selected string back to days, sends that
 * value to the device as seconds, and then navigates back.
 */
using NodeV2.Language;
using NodeV2.Language.Resources;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
	public class ClikDelayPageViewModel : PageViewModelBase
	{
		private readonly IDialogService _dialogService;
		private readonly ITranslationService _translationService;
		private readonly IDeviceStateManager _deviceStateManager;
		private string _selectedClikDelay;
		private bool _clikDelayEnabled;

		public ObservableCollection<string> ClikDelayTimes { get; set; } = new ObservableCollection<string>();

		public ClikDelayPageViewModel(
			INavigationService navigationService, 
			IDialogService dialogService, 
			ITranslationService translationService,
			IDeviceStateManager deviceStateManager) 
			: base(navigationService, dialogService, translationService)
		{
			_dialogService = dialogService;
			_translationService = translationService;
			_deviceStateManager = deviceStateManager;

			SelectedClikDelay = "";

			Title = translationService.Translate("SettingsRainClikDelayLabel");
			SaveCommand = new Command(async () => await SaveAsync());
		}

		public Command SaveCommand { get; set; }
		public Command SelectClikDelayCommand { get; set; }
		public string SelectedClikDelay
		{
			get
			{
				return _selectedClikDelay;
			}
			set
			{
				SetProperty(ref _selectedClikDelay, value);
			}
		}
		public bool ClikDelayEnabled
		{
			get
			{
				return _clikDelayEnabled;
			}
			set
			{
				SetProperty(ref _clikDelayEnabled, value);
			}
		}

		public string ClikDelayLabel
		{
			get
			{
				return _translationService.Translate("ClikDelayLabel");
			}
		}
		 
		public string RainSensorOffLabel
		{
			get
			{
				return _translationService.Translate("RainSensorOffLabel");
			}
		}
		public string SaveLabel
		{
			get
			{
				return _translationService.Translate("SaveButtonLabel");
			}
		}

		public override Task NavigatedToAsync()
		{

			// The Days component truncates partial days, so 129600 seconds (one and a half days)
			// is shown as "1".
			var days = TimeSpan.FromSeconds(_deviceStateManager.Current.Controller.ClickDelaySeconds).Days;

			var clikDelayString = days.ToString();
			if (days == 0)
				clikDelayString =  _translationService.Translate(AppResources.Off);

			SelectedClikDelay = clikDelayString;

			PopulateClikDelays();

			return base.NavigatedToAsync();
		}

		private void PopulateClikDelays()
		{
			ClikDelayTimes.Clear();
			ClikDelayTimes.Add(_translationService.Translate(AppResources.Off));

			// Choices 1 to 7 are plain digit strings, so they match the string built on navigation
			// and parse back to a number when saving.
			for (var i = 1; i <= 7; ++i)
			{
				ClikDelayTimes.Add(i.ToString());
			}

			RaisePropertyChanged(nameof(ClikDelayTimes));
		}

		private async Task SaveAsync()
		{
			// The translated Off text does not parse, which leaves days at 0 so Off is sent as
			// zero seconds. A choice of "3" is sent as 259200 seconds.
			int.TryParse(SelectedClikDelay, out int days);

			await CallDeviceAsync(async () =>
			{
				// TotalSeconds of whole days is always a multiple of 86400, so the cast to int
				// loses nothing for the offered choices.
				await _deviceStateManager.UpdateAsync(Commands.ClickDelay((int)TimeSpan.FromDays(days).TotalSeconds));
			}, _deviceStateManager.Connection?.Device);

			await NavigationService.PopAsync();
		}
	}
}
