// Stands in for Xamarin.Essentials.DeviceDisplay (whose netstandard build throws): this machine has no screen
// lock, so KeepScreenOn only holds the value the app set. The main display is the phone screen of the headless
// Forms device (1080 x 1920 pixels at density 3).
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }
}
