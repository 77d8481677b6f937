// Stands in for Android.Graphics and Android.Media.ExifInterface of Mono.Android: bitmaps, decoding, matrices,
// JPEG encoding and the EXIF orientation, handed on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap image)
        {
            Image = image;
        }

        internal SKBitmap Image { get; }

        public int Width => Image.Width;

        public int Height => Image.Height;

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var encoded = Image.Encode(format.Format, quality);
            if (encoded == null)
            {
                return false;
            }
            encoded.SaveTo(stream);
            return true;
        }

        /// <summary>
        /// The (x, y, width, height) part of source, transformed by m and moved so that the result starts at (0, 0).
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)System.Math.Round(bounds.Width), (int)System.Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None })
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref m.Value);
                canvas.DrawBitmap(source.Image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
            }
            return new Bitmap(result);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Reads the size into the options; unless only the bounds are asked for, decodes the image, shrunk by
        /// InSampleSize. Returns null when the stream is no image.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            using (var codec = SKCodec.Create(stream))
            {
                if (codec == null)
                {
                    return null;
                }
                // Any InSampleSize above 1 is used exactly as given, so 3 turns an image 4000 wide
                // into one 1333 wide. Android rounds the value down to a power of two, so 3 acts
                // as 2 there and the result is 2000 wide.
                var sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
                var info = codec.Info;
                if (opts != null)
                {
                    opts.OutWidth = opts.InJustDecodeBounds ? info.Width : info.Width / sample;
                    opts.OutHeight = opts.InJustDecodeBounds ? info.Height : info.Height / sample;
                    if (opts.InJustDecodeBounds)
                    {
                        return null;
                    }
                }
                var decoded = SKBitmap.Decode(codec, info.WithAlphaType(SKAlphaType.Premul));
                if (sample == 1)
                {
                    return new Bitmap(decoded);
                }
                using (decoded)
                {
                    return new Bitmap(decoded.Resize(new SKImageInfo(info.Width / sample, info.Height / sample), SKFilterQuality.Medium));
                }
            }
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value = SKMatrix.CreateIdentity();

        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class Rect : Java.Lang.Object
    {
    }

    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }
    }
}

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly int _orientation;

        /// <summary>Reads the orientation of the image file at path (0 when it is no image).</summary>
        public ExifInterface(string filename)
        {
            using (var stream = File.OpenRead(filename))
            using (var codec = SKCodec.Create(stream))
            {
                _orientation = codec == null ? 0 : (int)codec.EncodedOrigin;
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            return tag == TagOrientation && _orientation != 0 ? _orientation : defaultValue;
        }
    }

    public enum Orientation
    {
        Undefined = 0,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8
    }
}
