/*
 * Lets the user choose how long after a battery change a reminder falls due, for the currently
 * connected device. On navigation it rebuilds a fixed list of durations and starts a load. The
 * load selects the entry whose duration and unit match the device's stored record. Saving writes
 * the selected entry back to that record, stamps a change date if none exists yet, and then
 * navigates back.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
	public class BatteryChangeReminderPageViewModel : PageViewModelBase
	{
		private readonly ITranslationService _translationService;
		private readonly IDeviceStateManager _deviceStateManager;
		private readonly IDataService _dataService;
		private ChangeReminder _selectedReminder;

		public ObservableCollection<ChangeReminder> ChangeReminderDurations { get; set; } = new ObservableCollection<ChangeReminder>();

		public BatteryChangeReminderPageViewModel(
			INavigationService navigationService, 
			IDialogService dialogService, 
			ITranslationService translationService, 
			IDeviceStateManager deviceStateManager,
			IDataService dataService)
			: base(navigationService, dialogService, translationService)
		{
			_translationService = translationService;
			_deviceStateManager = deviceStateManager;
			_dataService = dataService;

			SaveCommand = new Command(async () => await SaveAsync());
			LoadCommand = new Command(async() => await LoadAsync());
		}

		public string SaveLabel
		{
			get
			{
				return _translationService.Translate("SaveButtonLabel");
			}
		}

		public string BatteryChangeReminderLabel
		{
			get
			{
				return _translationService.Translate("SettingsBatteryChangeReminderLabel");
			}
		}

		public ChangeReminder SelectedReminder
		{
			get
			{
				return _selectedReminder;
			}
			// Every entry's flag is cleared and only the new value is marked, so at most one row
			// shows as selected. Setting null leaves none marked.
			set
			{
				Trace.WriteLine("SelectedReminder ");
				SetProperty(ref _selectedReminder, value);

				foreach (var d in ChangeReminderDurations)
					d.IsSelected = false;

				if (_selectedReminder != null)
					_selectedReminder.IsSelected = true; ;
			}
		}

		public Command SaveCommand { get; set; }
		public Command LoadCommand { get; set; }

		public override Task NavigatedToAsync()
		{

			// Clearing first keeps repeated navigation from appending a second set of entries.
			ChangeReminderDurations.Clear();

			// Zero with TimeUnits.Unknown is the "no reminder" entry; SaveAsync relies on Unknown to
			// skip setting a change date.
			ChangeReminderDurations.Add(new ChangeReminder(0, TimeUnits.Unknown, _translationService));
			ChangeReminderDurations.Add(new ChangeReminder(1, TimeUnits.Months, _translationService));
			ChangeReminderDurations.Add(new ChangeReminder(3, TimeUnits.Months, _translationService));
			ChangeReminderDurations.Add(new ChangeReminder(6, TimeUnits.Months, _translationService));
			ChangeReminderDurations.Add(new ChangeReminder(9, TimeUnits.Months, _translationService));
			ChangeReminderDurations.Add(new ChangeReminder(12, TimeUnits.Months, _translationService));
			
			// Execute runs the async lambda without awaiting it, so the base navigation continues
			// before the load finishes. The list must already be filled here because LoadAsync
			// matches against it.
			LoadCommand.Execute(null);
			return base.NavigatedToAsync();
		}

		private async Task LoadAsync()
		{
			await CallDatabaseAsync(async () => 
			{
						var dbdevice = await _dataService.GetConnectedDeviceAsync(_deviceStateManager.Connection.Device.DeviceId);
			
						foreach (var d in ChangeReminderDurations)
						{
							// A match needs both the duration and the unit, so a stored 3 with
							// Months selects the third entry. If nothing matches, the current
							// selection is left unchanged.
							if (dbdevice.BatteryReminderDuration == d.Duration && dbdevice.BatteryReminderTimeUnit == d.TimeUnit)
							{
								SelectedReminder = d;
								return;
							}
						}
					});
		}

		private async Task SaveAsync()
		{
			await CallDatabaseAsync(async () =>
			{
				var dbdevice = await _dataService.GetConnectedDeviceAsync(_deviceStateManager.Connection.Device.DeviceId);

				dbdevice.BatteryReminderDuration = SelectedReminder.Duration;
				dbdevice.BatteryReminderTimeUnit = SelectedReminder.TimeUnit;

				// A date is stamped only for a real reminder when none is recorded yet, so an
				// existing change date is kept. Choosing the no-reminder entry leaves the date as
				// it was.
				if (SelectedReminder.TimeUnit != TimeUnits.Unknown && !dbdevice.BatteryChangeDate.HasValue)
					dbdevice.BatteryChangeDate = DateTime.Now;

				Trace.WriteLine($"SAVING BATTERY CHANGE REMINDER {dbdevice.BatteryChangeDate} {SelectedReminder.Duration} {SelectedReminder.TimeUnit}");

				await _dataService.SaveConnectedDeviceAsync(dbdevice);

			});

			// Navigation back happens only after the awaited database call returns.
			await NavigationService.PopAsync();
		}
	}
}
