/*
 * Wraps the media plugin's camera-availability and photo-support flags behind IMediaPlugin and
 * lets callers initialize the plugin asynchronously.
 */
using System;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using Plugin.Media;

namespace NodeV2.Helpers
{
    public class MediaPlugin : IMediaPlugin
    {
        public bool IsCameraAvailable => CrossMedia.Current.IsCameraAvailable;
        public bool IsTakePhotoSupported => CrossMedia.Current.IsTakePhotoSupported;
        public async Task InitializeAsync()
        {
            await CrossMedia.Current.Initialize();
        }
    }
}
