namespace NodeV2
{
    /// <summary>
    /// Whether the app runs inside a designer; the running app turns it off when it starts.
    /// </summary>
    public static class DesignTimeDetector
    {
        public static bool IsInDesignMode { get; private set; } = Xamarin.Forms.DesignMode.IsDesignModeEnabled;

        public static void TurnOffDesignMode()
        {
            IsInDesignMode = false;
        }
    }
}
