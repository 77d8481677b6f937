// Stands in for the Xamarin.Essentials.Interfaces package's interfaces (namespace Xamarin.Essentials.Interfaces):
// the Xamarin.Essentials statics behind interfaces that can be injected.
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IBrowser
    {
        Task OpenAsync(string uri);
    }

    public interface IDeviceDisplay
    {
        bool KeepScreenOn { get; set; }
    }

    public interface IGeolocation
    {
        Task<Location> GetLastKnownLocationAsync();

        Task<Location> GetLocationAsync();

        Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
    }

    public interface IMap
    {
    }

    public interface IShare
    {
        Task RequestAsync(ShareTextRequest request);
    }
}
