/*
 * Resolves the image for one station of the connected device. Stored image data comes through the
 * view model's GetDatabaseAsync wrapper. When there is no record, or its ImagePath is null, a
 * bundled resource named after the station number is used instead. Both kinds of source come from
 * the IImageSourceUtility registered with the XLabs resolver.
 */
using System;
using System.Threading.Tasks;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Services;
using Xamarin.Forms;
using XLabs.Ioc;
using NodeV2.Service.Interface;

namespace NodeV2.ViewModels.Infrastructure
{
    public static class BusyViewModelBaseExtensions
    {
        public static async Task<ImageSource> GetStationImageSource(this BusyViewModelBase vm, int stationNumber, IDeviceStateManager deviceStateManager, IDataService dataService)
        {

            // Connection and Connection.Device are dereferenced without null checks, so this needs
            // an open device connection.
            var data = await vm.GetDatabaseAsync(async () => await dataService.GetStationImageDataAsync(deviceStateManager.Connection.Device.DeviceId, stationNumber));

            var imageUtility = Resolver.Resolve<IImageSourceUtility>();

            ImageSource imageSource;

            if (data?.ImagePath == null)
            {
                // Station 3 maps to the embedded resource NodeV2.Resources.Drawable.Station3.jpeg.
                string path = "NodeV2.Resources.Drawable." + string.Format("Station{0}.jpeg", stationNumber);

                imageSource = imageUtility.FromResource(path);
            }
            else
            {
                imageSource = imageUtility.FromFile(data.ImagePath);
            }
            return imageSource;
        }
    }
}
