/*
 * Gets an image file path, either by letting the user pick an existing file or by taking a photo
 * with the camera. Picking uses the file-picker plugin with MIME filters on Android and a platform
 * IPicturePicker service on iOS, while capture uses the media plugin. A cancelled pick or capture
 * gives null.
 */
using System;
using System.Threading.Tasks;
using NodeV2.ViewModels.Interfaces;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace NodeV2.Helpers
{
    public class FilePickerHelper : IFilePicker
    {
        public async Task<string> PickImageAsync()
        {
            string fileUri = null;
            // On platforms other than Android and iOS neither branch runs, so fileUri stays null
            // and null is returned.
            if (Device.RuntimePlatform == "Android")
            {
                var allowedTypes = GetAllowedTypes();

                var file = await CrossFilePicker.Current.PickFile(allowedTypes);
                // A cancelled pick on Android returns null before any path is read.
                if (file == null)
                {
                    return null;
                }

                fileUri = file.FilePath;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                fileUri = await DependencyService.Get<IPicturePicker>().GetImageFileAsync();
            }

            return fileUri;
        }

        public async Task<string> TakeImageAsync()
        {
            var mediaService =  CrossMedia.Current;
            var options = new StoreCameraMediaOptions
            {
                Directory = "pictures",
                SaveToAlbum = false,
                DefaultCamera = CameraDevice.Rear
            };

            // Photos go to a "pictures" directory and are not saved to the album; a cancelled
            // capture gives a null file and therefore a null path.
            var file = await mediaService.TakePhotoAsync(options);
            return file?.Path;
        }

        /// <summary>
        /// Gives MIME types for Android and a type identifier for iOS, and throws for any other
        /// platform.
        /// </summary>
        private static string[] GetAllowedTypes()
        {
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    return new[]
                    {
                        "image/png",
                        "image/jpeg",
                    };
                case "iOS":
                    return new[]
                    {
                        "UTType.Image"
                    };

                default:
                    throw new Exception("This app is only for use on Android and iOS. RuntimePlatform: " + Device.RuntimePlatform);
            }
        }
    }
}
