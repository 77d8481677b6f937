// Stands in for Android.Locations.LocationManager of Mono.Android: the enabled providers come from
// NODEV2_LOCATION_PROVIDERS (comma list, default "gps,network").
using System;
using System.Linq;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider)
        {
            var enabled = (Environment.GetEnvironmentVariable("NODEV2_LOCATION_PROVIDERS") ?? "gps,network").Split(',');
            return enabled.Contains(provider);
        }
    }
}
