/*
 * Time picker for a station's cycle or soak duration. On accept it pops back to
 * StationSettingsPageViewModel and writes the selected span, in whole seconds, to either the soak
 * or the cycle setting.
 */
using System;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Language;
using NodeV2.ViewModels.UserControls;

namespace NodeV2.ViewModels.Settings
{
	public class CycleSoakTimePickerViewModel : BaseTimePickerPageViewModel
	{
		private readonly ITranslationService _translationService;

		private string _selectStartTimeLabel;

		public CycleSoakTimePickerViewModel(INavigationService navigationService, IDialogService dialogService,
			ITranslationService translationService) :
			base(navigationService, dialogService, translationService)
		{
			_translationService = translationService;
		}

		public string SelectStartTimeLabel
		{
			get => _selectStartTimeLabel;
			set
			{
				SetProperty(ref _selectStartTimeLabel, value);
			}
		}

		/// <summary>
		/// Chosen by the caller; true routes the picked time to the soak setting, false to the
		/// cycle setting.
		/// </summary>
		public bool IsSoaking { get; set; }

		public string CancelButtonLabel => _translationService.Translate("Cancel");

		public string AcceptButtonLabel => _translationService.Translate("StationRunTimeSetButtonLabel");

		protected override async void Accept(object arg)
		{
			await NavigationService.PopAsync<StationSettingsPageViewModel>(vm =>
			{
				// With no time selected, the page is still popped but neither setting changes.
				if (!SelectedTimeSpan.HasValue)
				{
					return;
				}

				if (IsSoaking)
				{
					// The cast truncates fractional seconds, so 90.7 seconds is stored as 90.
					vm.SoakSecondsSetting = (int)SelectedTimeSpan.Value.TotalSeconds;
				}
				else
				{
					vm.CycleSecondsSetting = (int)SelectedTimeSpan.Value.TotalSeconds;
				}
			});
		}
	}
}
