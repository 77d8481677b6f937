// Stands in for Plugin.Media (the phone's camera): taking a photo writes a real JPEG through SkiaSharp into
// the folder NODEV2_MEDIA_DIR (default: nodev2-media in the temp folder), under the options' Directory.
// When NODEV2_CAMERA is "cancel" the user backs out and the photo is null.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();

        class Camera : IMedia
        {
            public bool IsCameraAvailable { get; private set; }

            public bool IsTakePhotoSupported { get; private set; }

            public Task<bool> Initialize()
            {
                // Both flags are set true unconditionally here, whereas Plugin.Media reports what
                // the device actually offers.
                IsCameraAvailable = true;
                IsTakePhotoSupported = true;
                return Task.FromResult(true);
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (Environment.GetEnvironmentVariable("NODEV2_CAMERA") == "cancel")
                {
                    return Task.FromResult<MediaFile>(null);
                }

                var root = Environment.GetEnvironmentVariable("NODEV2_MEDIA_DIR") ?? Path.Combine(Path.GetTempPath(), "nodev2-media");
                var folder = Path.Combine(root, options.Directory ?? string.Empty);
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");

                // Instead of a camera shot, a plain 640 by 480 image of one colour is saved;
                // SaveToAlbum is ignored, whereas Plugin.Media also copies the photo to the
                // gallery.
                using (var bitmap = new SKBitmap(640, 480))
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(options.DefaultCamera == CameraDevice.Rear ? SKColors.ForestGreen : SKColors.SteelBlue);
                    using (var image = SKImage.FromBitmap(bitmap))
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    using (var file = File.Create(path))
                    {
                        data.SaveTo(file);
                    }
                }

                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum CameraDevice
    {
        Rear
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public bool SaveToAlbum { get; set; }

        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
