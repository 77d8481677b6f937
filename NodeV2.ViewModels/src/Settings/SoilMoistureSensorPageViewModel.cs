/*
 * Drives the soil moisture sensor settings screen. On arrival it reads sensor data from the
 * device, shows the current moisture reading and the stored trigger level, and loads the enabled
 * flag from the controller state. The on/off commands and the trigger level only change local
 * properties; nothing reaches the device until Save sends one combined command through
 * IDeviceStateManager and pops the page. Device calls go through CallDeviceAsync from the base
 * class with the current connection's device, and the values shown are read back from
 * _deviceStateManager.Current after each call.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Settings
{
    public class SoilMoistureSensorPageViewModel : PageViewModelBase
    {
        private readonly ITranslationService _translationService;
        private readonly IDeviceStateManager _deviceStateManager;

        /// <summary>
        /// Backing fields raise change notifications through SetProperty so the bound view updates.
        /// </summary>
        private int _selectedMoistureTriggerLevel;
        private string _soilMoistureLevel;
        private bool _sensorEnabled;
        private string _sensorStatusLabel;

        public SoilMoistureSensorPageViewModel(INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager) : base(navigationService, dialogService, translationService)
        {
            _translationService = translationService;
            _deviceStateManager = deviceStateManager;

            SaveCommand = new Command(async () => await SaveAsync());
            TurnOffSensorCommand = new Command(TurnOffSensor);
            TurnOnSensorCommand = new Command(TurnOnSensor);
			MoistureLevelInfoPageCommand = new Command(async () => await PushInfoPage());
            RefreshCommand = new Command(async () => await RefreshSoilMoistureDateAsync());
            
            Title = _translationService.Translate("SoilMoistureSensorPageTitle");
            PullToRefreshLabel = _translationService.Translate("PullToRefreshLabel");
            VeryDryLabel = _translationService.Translate("VeryDryLabel");
            VeryWetLabel = _translationService.Translate("VeryWetLabel");
            // The ends of the scale are plain fixed strings and are not translated.
            ZeroLabel = "0";
            OneHundredLabel = "100";
        }

        public string PullToRefreshLabel { get; set; }
        public string VeryWetLabel { get; set; }
        public string VeryDryLabel { get; set; }
        public string ZeroLabel { get; set; }
        public string OneHundredLabel { get; set; }
        public Command SaveCommand { get; }
        public Command TurnOffSensorCommand { get; }
        public Command TurnOnSensorCommand { get; }
        public Command MoistureLevelInfoPageCommand { get; }
        public Command RefreshCommand { get; }
        public int SelectedMoistureTriggerLevel
        {
            get => _selectedMoistureTriggerLevel;
            set => SetProperty(ref _selectedMoistureTriggerLevel, value);
        }

        public string SoilMoistureLevel
        {
            get => _soilMoistureLevel;
            set => SetProperty(ref _soilMoistureLevel, value);
        }

        public bool SensorEnabled
        {
            get => _sensorEnabled;
            set => SetProperty(ref _sensorEnabled, value);
        }

        public string SensorStatusLabel
        {
            get => _sensorStatusLabel;
            set => SetProperty(ref _sensorStatusLabel, value);
        }

        public string SensorTurnOff => _translationService.Translate("SettingsTurnOff");
        public string SensorTurnOn => _translationService.Translate("SettingsTurnOn");
        public string SelectedMoistureTriggerLabel => _translationService.Translate("SelectedMoistureTriggerLabel");
        public string CurrentMoistureLevelLabel => _translationService.Translate("CurrentMoistureLevelLabel");
        public string SaveLabel => _translationService.Translate("SaveButtonLabel");

        /// <summary>
        /// Refreshes first so the reading and trigger level come from the device, then takes
        /// SensorEnabled from the controller state. A later pull-to-refresh does not reset
        /// SensorEnabled, because RefreshCommand only runs the refresh.
        /// </summary>
        public override async Task NavigatedToAsync()
        {
            await RefreshSoilMoistureDateAsync();
            SensorEnabled = (_deviceStateManager.Current.Controller.SoilSensorEnabled);
        }

        /// <summary>
        /// Sends the trigger level and the enabled flag together in one SetMoistureLevelTrigger
        /// command, then pops the page once CallDeviceAsync returns. The device argument is null
        /// when there is no connection.
        /// </summary>
        private async Task SaveAsync()
        {
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.UpdateAsync(Service.Interface.Commands.SetMoistureLevelTrigger(SelectedMoistureTriggerLevel, SensorEnabled));
            }, _deviceStateManager.Connection?.Device);
            await NavigationService.PopAsync();
        }

        /// <summary>
        /// Only sets the local flag; the device sees the change on Save.
        /// </summary>
        private void TurnOnSensor(object obj) 
        {
            SensorEnabled = true;
        }

        private void TurnOffSensor(object obj)
        {
            SensorEnabled = false;
        }

        private async Task PushInfoPage()
        {
            await NavigationService.PushAsync<SoilMoistureSensorInfoPageViewModel>();
        }

        /// <summary>
        /// Clears the shown level first so the old reading disappears while the device is read.
        /// After the read, the level becomes the sensor's MoistureSensor value as text, and the
        /// trigger level is reloaded from the controller, so refreshing discards any trigger level
        /// that was picked but not yet saved.
        /// </summary>
        private async Task RefreshSoilMoistureDateAsync()
        {
            SoilMoistureLevel = string.Empty;
            await CallDeviceAsync(async () =>
            {
                await _deviceStateManager.ReadPartAsync<Service.Interface.SensorWrapper>(Commands.ReadSensor);
            }, _deviceStateManager.Connection?.Device);
            SoilMoistureLevel = _deviceStateManager.Current.Sensor.MoistureSensor.ToString();
            SelectedMoistureTriggerLevel = _deviceStateManager.Current.Controller.SoilTriggerLevel;
        }
    }
}
