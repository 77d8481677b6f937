// Stands in for Xamarin.Essentials.Geolocation, GeolocationRequest and Location (whose netstandard build throws):
// the position is read from NODEV2_LOCATION ("latitude,longitude", e.g. "32.08,34.78"); unset means no fix (null).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        /// <summary>
        /// Only Best here; Xamarin.Essentials also has Default, Lowest, Low, Medium and High.
        /// </summary>
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Read());

        public static Task<Location> GetLocationAsync() => Task.FromResult(Read());

        /// <summary>
        /// Ignores the request's accuracy, which Xamarin.Essentials uses when taking a fix.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Read());
        }

        private static Location Read()
        {
            var setting = Environment.GetEnvironmentVariable("NODEV2_LOCATION");
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }

            var parts = setting.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
