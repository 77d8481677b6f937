// Stands in for the Xamarin.Essentials.Interfaces package's implementations (namespace
// Xamarin.Essentials.Implementation): each hands on to the Xamarin.Essentials static of the same name.
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class BrowserImplementation : IBrowser
    {
        public Task OpenAsync(string uri) => Browser.OpenAsync(uri);
    }

    public class DeviceDisplayImplementation : IDeviceDisplay
    {
        public bool KeepScreenOn
        {
            get => DeviceDisplay.KeepScreenOn;
            set => DeviceDisplay.KeepScreenOn = value;
        }
    }

    public class GeolocationImplementation : IGeolocation
    {
        public Task<Location> GetLastKnownLocationAsync() => Geolocation.GetLastKnownLocationAsync();

        public Task<Location> GetLocationAsync() => Geolocation.GetLocationAsync();

        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Geolocation.GetLocationAsync(request, cancelToken);
    }

    /// <summary>
    /// Empty in this stub, unlike the Xamarin.Essentials.Interfaces class, which offers the
    /// Map.OpenAsync overloads.
    /// </summary>
    public class MapImplementation : IMap
    {
    }

    public class ShareImplementation : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Share.RequestAsync(request);
    }
}
