/*
 * Treats location as available when either the GPS or the network provider is enabled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.Droid.Services
{
    public class AndroidLocationServices : ILocationServices
    {
        public bool LocationIsEnabled()
        {
            var locMan = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

            bool gps_enabled;
            // Each provider is checked on its own, and an exception counts as disabled, so the
            // other provider can still decide the result.
            try
            {
                gps_enabled = locMan.IsProviderEnabled(LocationManager.GpsProvider);
            }
            catch (Exception)
            {
                gps_enabled = false;
            }

            bool network_enabled;
            try
            {
                network_enabled = locMan.IsProviderEnabled(LocationManager.NetworkProvider);
            }
            catch (Exception)
            {
                network_enabled = false;
            }

            return gps_enabled || network_enabled;
        }
    }
}
