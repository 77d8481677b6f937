/*
 * Places controller pins on a map, centres the view on them and lets the user move them and save
 * the new positions. NavigatedToAsync first reads the phone's location twice: a quick fix, then a
 * more accurate one. It then pins either the one connected device or every previously connected
 * device that has coordinates, and frames the view around them. SaveAsync writes each pin's
 * NewPosition to the data service, and also to the connected device in single mode. It then
 * returns whether any pin has a location to ControllerSettingsPageViewModel. Pins, CurrentPosition
 * and _errorReadingLocation are shared between the loading, framing and saving steps.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Services;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Maps;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using MapType = Xamarin.Forms.Maps.MapType;
using System.Diagnostics;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace NodeV2.ViewModels.Settings
{
    public class MapPageViewModel
        : PageViewModelBase
    {
        /// <summary>
        /// These spans in degrees are used when the view is centred on one point, and as the floor
        /// when several controllers are framed.
        /// </summary>
        public const double MinLatDegrees = 0.005;
        public const double MinLongDegrees = 0.005;

        private readonly IGeolocation _geolocation;
        private readonly IDataService _dataService;
        private readonly IDeviceStateManager _deviceStateManager;
        private MapSpan _visibleRegion;
        private Position _currentLocation;
        /// <summary>
        /// Set when UpdateCurrentPosition fails and cleared when it succeeds. While it is true,
        /// SetVisibleRegionUsingSetOfPositionsAsync returns at once.
        /// </summary>
        private bool _errorReadingLocation;
        private readonly ITranslationService _translationService;

        public MapPageViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITranslationService translationService,
            IGeolocation geolocation,
            IDataService dataService,
            IDeviceStateManager deviceStateManager)
            : base(
                   navigationService,
                   dialogService,
                   translationService)
        {
            _geolocation = geolocation;
            _dataService = dataService;
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;

            Pins = new ObservableCollection<Maps.Pin>();
            SaveCommand = new Command(async () => await SaveAsync());

            // The map starts in Hybrid, so the toggle label names Street, the type the button
            // switches to.
            MapTypeSetting = MapType.Hybrid;
            MapTypeToggleLabel = _translationService.Translate("MapStreetLabel");
            MapTypeToggleCommand = new Command(MapTypeToggle);
        }

        public MapType MapTypeSetting { get; internal set; }

        public string MapTypeToggleLabel { get; internal set; }

        public Command MapTypeToggleCommand { get; }

        /// <summary>
        /// Flips between Hybrid and Street and sets the label to name the other type. Any value
        /// other than Hybrid goes back to Hybrid.
        /// </summary>
        void MapTypeToggle()
        {
            if (MapTypeSetting == MapType.Hybrid)
            {
                MapTypeSetting = MapType.Street;
                MapTypeToggleLabel = _translationService.Translate("MapSatelliteLabel");
            }
            else
            {
                MapTypeSetting = MapType.Hybrid;
                MapTypeToggleLabel = _translationService.Translate("MapStreetLabel");
            }

            // MapTypeSetting and MapTypeToggleLabel are auto-properties that raise no change
            // event, so a change for all properties is raised for the view to re-read them.
            RaiseAllPropertiesChanged();
        }

        public MapSpan VisibleRegion
        {
            get { return _visibleRegion; }
            set
            {
                SetProperty(ref _visibleRegion, value);
            }
        }

        public Position CurrentPosition
        {
            get { return _currentLocation; }
            set
            {
                SetProperty(ref _currentLocation, value);
            }
        }

        public string SaveText => TranslationService.Translate("SaveButtonLabel");

        public string MapPinHelpText => TranslationService.Translate("MapPinHelpTextLabel");

        public ObservableCollection<Maps.Pin> Pins { get; private set; }
        public Command SaveCommand { get; }

        /// <summary>
        /// Chooses between the single-device and multi-device paths in NavigatedToAsync and
        /// SaveAsync. The setter is internal, so it has to be set before the page is navigated to.
        /// </summary>
        public bool MultiDeviceMode { get; internal set; }

        /// <summary>
        /// The very first phase of page navigation where the instance is available
        /// </summary>
        /// <returns>Task</returns>
        public override async Task NavigatedToAsync()
        {
            // The quick read comes first. If CallExternalAsync reports failure, the page is popped
            // and no pins are placed.
            if(!await CallExternalAsync(async () =>
            {
                await UpdateCurrentPositionFastAndInaccurate();
                SetVisibleRegion(CurrentPosition);
            }, "ErrorReadingLocationInformation"))
            {
                await NavigationService.PopAsync();
                return;
            }

            // The accurate read refines the quick one. Its result is not checked, so if it fails,
            // the quick position from the step above stays in use.
            await CallExternalAsync(async () =>
            {
                await UpdateCurrentPositionSlowAndAccurate();
                SetVisibleRegion(CurrentPosition);
            }, "ErrorReadingLocationInformation");

            // Cleared so that navigating to the page again does not add duplicate pins.
            Pins.Clear();
            if (!MultiDeviceMode)
            {
                var deviceName = _deviceStateManager.Current.Controller.Name;
                var deviceLocation = _deviceStateManager.Connection.Device.Location;
                var deviceId = _deviceStateManager.Connection.Device.DeviceId;

                // A position of (0, 0) means no stored location. A device counts as located if
                // either coordinate is non-zero.
                if (_deviceStateManager.Connection.Device.Latitude != 0 ||
                    _deviceStateManager.Connection.Device.Longitude != 0)
                {
                    var position = new Position(_deviceStateManager.Connection.Device.Latitude,
                        _deviceStateManager.Connection.Device.Longitude);
                    AddPin(deviceName, deviceLocation, deviceId, position);
                    SetVisibleRegion(position);
                }
                else
                {
                    // A device with no stored location is pinned at the phone's current position,
                    // and that position is copied into the connected device's record.
                    AddPin(deviceName, deviceLocation, deviceId, CurrentPosition);
                    SetVisibleRegion(CurrentPosition);
                    _deviceStateManager.Connection.Device.Latitude = CurrentPosition.Latitude;
                    _deviceStateManager.Connection.Device.Longitude = CurrentPosition.Longitude;
                }
            }
            else
            {
                // Devices whose latitude and longitude are both zero get no pin, but they are
                // still passed to the framing step below.
                var devices = await GetDatabaseAsync(() => _dataService.GetPreviouslyConnectedDevicesAsync());
                foreach (var pd in devices)
                {
                    // Falls back to AdvertisedName when DeviceName is null.
                    var deviceName = pd.DeviceName ?? pd.AdvertisedName;
                    var deviceLocation = pd.Location;
                    var deviceId = pd.DeviceId;

                    if (pd.Latitude != 0 || pd.Longitude != 0)
                    {
                        AddPin(deviceName, deviceLocation, deviceId, new Position(pd.Latitude, pd.Longitude));
                    }
                }

                await SetVisibleRegionUsingSetOfPositionsAsync(devices);
            }
        }

        /// <summary>
        /// Frames all controllers. The centre is the midpoint of the bounding box of the non-zero
        /// coordinates. Example: latitudes 10.0 and 10.01 give a centre of 10.005
        /// and a span of max(0.005, 0.01 + 0.001) = 0.011.
        /// </summary>
        async Task SetVisibleRegionUsingSetOfPositionsAsync(List<PeripheralDevice> controllers)
        {
            // Skips framing after a failed location read, so the view keeps the region set
            // earlier.
            if (_errorReadingLocation)
                return;

            // With no devices at all, the view falls back to the phone's own position, which is
            // read again.
            if(!controllers.Any())
            {
                await UpdateCurrentPosition();
                SetVisibleRegion(CurrentPosition);
                return;
            }

            // Zero values are dropped separately from latitudes and longitudes. If none remain,
            // the region is left as it was.
            var latitudes = controllers.Select(pd => pd.Latitude).Where(l => l != 0);
            if(!latitudes.Any())
                return;

            var longitudes = controllers.Select(pd => pd.Longitude).Where(l => l != 0);
            if (!longitudes.Any())
                return;

            var minLatitude = latitudes.Min();
            var maxLatitude = latitudes.Max();
            var minLongitude = longitudes.Min();
            var maxLongitude = longitudes.Max();

            var centerLatitude = (minLatitude + maxLatitude) / 2;
            var centerLongitude = (minLongitude + maxLongitude) / 2;

            // A single controller gives a span of 0 + 0.001 = 0.001, which the floor raises to
            // 0.005. Longitudes 20.0 and 20.1 give a span of 0.101 and a centre of 20.05.
            var latDegrees = Math.Max(MinLatDegrees, maxLatitude - minLatitude+0.001);
            var longDegress = Math.Max(MinLongDegrees, maxLongitude - minLongitude + 0.001);

            SetVisibleRegion(new Position(centerLatitude, centerLongitude), latDegrees, longDegress);
        }

        /// <summary>
        /// Runs the quick read and then the accurate read, and any exception from either aborts
        /// both. On the first failure with a DialogService, an alert is shown and the page is
        /// popped. Later failures, or a missing DialogService, only set the flag.
        /// </summary>
        async Task UpdateCurrentPosition()
        {
            try
            {
                await UpdateCurrentPositionFastAndInaccurate();
                await UpdateCurrentPositionSlowAndAccurate();
            }
            catch(Exception)
            {
                if(DialogService != null && !_errorReadingLocation)
                {
                    _errorReadingLocation = true;

                    await DialogService.ShowAlertAsync(
                        "ErrorTitle",
                        "ErrorReadingLocationInformation",
                        "Ok");                

                    await NavigationService.PopAsync();
                }
                else
                {
                    _errorReadingLocation = true;
                }
                return;
            }

            _errorReadingLocation = false;
        }

        // Slow
        async Task UpdateCurrentPositionSlowAndAccurate()
        {
            // The 30-second timeout cancels the best-accuracy request. Exceptions go up to the
            // caller's wrapper.
            var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));

            var request = new GeolocationRequest(GeolocationAccuracy.Best);
            var location = await _geolocation.GetLocationAsync(request, tokenSource.Token);

            CurrentPosition = new Position(location.Latitude, location.Longitude);             
        }

        // Fast
        async Task UpdateCurrentPositionFastAndInaccurate()
        {
            var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            // The last cached fix is used when there is one. Otherwise a request with default
            // settings is made.
            var location = await _geolocation.GetLastKnownLocationAsync();

            if (location == null)
            {
                location = await _geolocation.GetLocationAsync();
            }

            CurrentPosition = new Position(location.Latitude, location.Longitude);
        }

        /// <summary>
        /// Position holds the starting point. SaveAsync reads NewPosition and treats (0, 0) there
        /// as a pin that was not moved.
        /// </summary>
        void AddPin(string controllerName,
                   string controllerLocation,
                   Guid deviceId,
                   Position position)
        {
            Trace.WriteLine($"Dropping Pin {controllerName} at {position.Latitude},{position.Longitude}");

            var pin = new Maps.Pin
            {
                Label = controllerName,
                Address = controllerLocation,
                Position = position,
                Type = PinType.Generic,
                DeviceId = deviceId
            };

            Pins.Add(pin);
        }

        /// <summary>
        /// The default span is MinLatDegrees by MinLongDegrees, which gives a tight view around one
        /// point.
        /// </summary>
        void SetVisibleRegion(Position position,
                              double latDegrees = MinLatDegrees,
                              double longDegrees = MinLongDegrees)
        {
            VisibleRegion = new MapSpan
            {
                Center = position,
                LatitudeDegrees = latDegrees,
                LongitudeDegrees = longDegrees
            };
        }

        /// <summary>
        /// Each pin is saved separately, including pins that were not moved. hasPosition becomes
        /// true if any pin ends with a non-zero coordinate.
        /// </summary>
        async Task SaveAsync()
        {
            bool hasPosition = false;
            foreach (var pin in Pins)
            {               
                Trace.WriteLine($"OldPosition at {pin.Position.Latitude},{pin.Position.Longitude}");
                Trace.WriteLine($"NewPosition at {pin.NewPosition.Latitude},{pin.NewPosition.Longitude}");
                // A pin with NewPosition (0, 0) is treated as unmoved and saved at its original
                // position.
                if (pin.NewPosition.Latitude == 0 && pin.NewPosition.Longitude == 0)
                {
                    pin.NewPosition = new Position(pin.Position.Latitude, pin.Position.Longitude);
                }

                // The live device record is updated only in single mode, and only for the pin
                // whose DeviceId matches the connected device.
                if (!MultiDeviceMode && _deviceStateManager.Connection.Device.DeviceId == pin.DeviceId)
                {
                    // Single mode so device the pin is for is the same as the device we took the update for
                    _deviceStateManager.Connection.Device.Latitude = pin.NewPosition.Latitude;
                    _deviceStateManager.Connection.Device.Longitude = pin.NewPosition.Longitude;
                }

                // Each save goes through CallDatabaseAsync, one call per pin.
                await CallDatabaseAsync(async () =>
                {
                    await _dataService.UpdateControllerLocationAsync(pin.DeviceId,  pin.NewPosition);
                });

                if (pin.NewPosition.Latitude != 0 || pin.NewPosition.Longitude != 0)
                {
                    hasPosition = true;
                }
            }

            // Hands the result back to the settings page being returned to by setting its
            // HasPosition.
            await NavigationService.PopAsync<ControllerSettingsPageViewModel>(vm =>
            {
                vm.HasPosition = hasPosition;
            });
        }
    }

}
