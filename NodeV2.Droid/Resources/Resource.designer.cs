// The Android resource ids of the app (Resources/), as the Android build writes them.
namespace NodeV2.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0001;
            public const int Toolbar = 0x7f0b0002;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f120001;
            public const int SplashScreen = 0x7f120002;
        }
    }
}
