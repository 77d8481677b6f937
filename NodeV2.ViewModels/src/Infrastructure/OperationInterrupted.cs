/*
 * Static flags shared app-wide; any code can set or read them.
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public static class OperationInterrupted
    {
        public static bool IsFilePickerOpen { get; set; }

        public static bool WasUpdatingFirmware { get; set; }
    }
}
