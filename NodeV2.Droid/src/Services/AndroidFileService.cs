/*
 * File locations and image loading for Android. Paths are built from the Personal folder: its
 * parent holds the databases and cache directories, which are created when missing, and images sit
 * under Personal itself. GetImageBytes reads the EXIF orientation and decodes a downsampled
 * bitmap. It then rotates the bitmap upright and returns it as a JPEG at quality 50.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Media;
using NodeV2.Service.Interface;
using System.IO;
using ExifInterface = Android.Media.ExifInterface;
using Path = System.IO.Path;

namespace NodeV2.Droid.Services
{
    public class AndroidFileService : IFileService
    {
        public AndroidFileService()
        {

        }
        public string GetDatabaseFilePath(string databaseFilename)
        {
            // GetFullPath resolves the "..", so the database directory sits next to Personal. It
            // is created if missing, so callers can open the returned file path at once.
            var appdataDirectory = Path.GetFullPath(Path.Combine(GetAppHomePath(), "..", "databases"));
            if (!Directory.Exists(appdataDirectory))
            {
                Directory.CreateDirectory(appdataDirectory);
            }
            return Path.Combine(appdataDirectory, databaseFilename);
        }

        public string GetTempFirmwareFilePath(string firmwareFilename)
        {
            // Same pattern as the database path, using the cache directory next to Personal for
            // firmware downloads.
            var appdataDirectory = Path.GetFullPath(Path.Combine(GetAppHomePath(), "..", "cache"));
            if (!Directory.Exists(appdataDirectory))
            {
                Directory.CreateDirectory(appdataDirectory);
            }
            return Path.Combine(appdataDirectory, firmwareFilename);
        }

        public string GetImageStorageFilePath()
        {
            // Unlike the database and cache paths, this directory is not created here.
            return Path.Combine(GetAppHomePath(), "images");
        }

        /// <summary>
        /// Returns null for a null or empty path, a missing file, or a failed decode.
        /// </summary>
        public byte[] GetImageBytes(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            var exif = new ExifInterface(filePath);
            // When the tag is absent, Undefined is returned and the image takes the default case
            // below, so it is not rotated.
            var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);

            var bitmap = GetBitmapFromFilePath(filePath);
            if (bitmap == null)
            {
                return null;
            }

            Bitmap rotatedBitmap;
            switch (orientation)
            {
                case (int)Orientation.Rotate90:
                    rotatedBitmap = RotateImage(bitmap, 90);
                    break;
                case (int)Orientation.Rotate180:
                    rotatedBitmap = RotateImage(bitmap, 180);
                    break;
                case (int)Orientation.Rotate270:
                    rotatedBitmap = RotateImage(bitmap, 270);
                    break;
                default:
                    rotatedBitmap = bitmap;
                    break;
            }
            using (var memoryStream = new MemoryStream())
            {
                // Orientations other than the three rotations, such as normal, flipped or
                // undefined, reach this point with the bitmap unrotated.
                rotatedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, memoryStream);
                return memoryStream.ToArray();
            }
        }

        private string GetAppHomePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public byte[] ReadAllBytes(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        private Bitmap GetBitmapFromFilePath(string filePath)
        {
            var file = new Java.IO.File(filePath);
            if (!file.Exists())
            {
                return null;
            }

            try
            {
                return DecodeFile(file.AbsolutePath);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes in two passes: the first reads only the image bounds to choose a power-of-two
        /// sample size, and the second decodes the pixels at that size.
        /// </summary>
        private Bitmap DecodeFile(string imagePath, int width = 512)
        {
            var o = new BitmapFactory.Options();
            o.InJustDecodeBounds = true;
            var scale = 1;
            using (var stream1 = new FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                BitmapFactory.DecodeStream(stream1, null, o);

                // Doubles the scale while both sides, halved once more, would stay at least width.
                // Example: a 3000x2000 image moves to scale 2, then stops because 2000/2/2 = 500
                // is below 512, so it decodes at 1500x1000.
                while (o.OutWidth / scale / 2 >= width && o.OutHeight / scale / 2 >= width)
                    scale *= 2;
            }

            var o2 = new BitmapFactory.Options();
            o2.InSampleSize = scale;
            using (var stream2 = new FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                return BitmapFactory.DecodeStream(stream2, null, o2);
        }

        private static Bitmap RotateImage(Bitmap source, float angle)
        {
            var matrix = new Matrix();
            matrix.PostRotate(angle);
            // Creates a new rotated bitmap. The true argument turns on filtering so the rotated
            // image is smoothed.
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
        }

        public string GetImageFilePath(string imagePath)
        {
            return imagePath;
        }

        public string GetAppFolder()
        {
            // Returns the parent of the Personal folder with the ".." left in the path.
            return Path.Combine(GetAppHomePath(), "..");
        }
    }
}
