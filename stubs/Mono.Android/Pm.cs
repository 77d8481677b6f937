// Stands in for Android.Content.PM and Android.Content.Res of Mono.Android: the installed package's info, the
// activity attribute enums, and the resources of a plain phone (display metrics from NODEV2_SCREEN).
using System;
using System.Globalization;
using Android.Util;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Both arguments are ignored and any package gets this app's version, where Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = Context.VersionName };
        }
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        const int StatusBarHeightId = 0x01050000;

        public DisplayMetrics DisplayMetrics { get; } = DisplayMetrics.FromSetting();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id != StatusBarHeightId)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            // A fixed 24 dp rather than the device's own value; with the default density 3 that is
            // 72 pixels.
            return (int)Math.Round(24 * DisplayMetrics.Density);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }

        /// <summary>NODEV2_SCREEN is WIDTHxHEIGHT@DENSITY in pixels, default 1080x1920@3.</summary>
        internal static DisplayMetrics FromSetting()
        {
            var parts = (Environment.GetEnvironmentVariable("NODEV2_SCREEN") ?? "1080x1920@3").Split('x', '@');
            return new DisplayMetrics
            {
                WidthPixels = int.Parse(parts[0], CultureInfo.InvariantCulture),
                HeightPixels = int.Parse(parts[1], CultureInfo.InvariantCulture),
                Density = float.Parse(parts[2], CultureInfo.InvariantCulture)
            };
        }
    }

    public enum ComplexUnitType
    {
        Dip = 1
    }
}
