/*
 * Formats a Xamarin.Forms colour as a #RRGGBB hex string, leaving out alpha.
 */
using Xamarin.Forms;

namespace NodeV2.Helpers
{
    public static class ColorExtension
    {
        public static string GetHexString(this Color color){
            // Each channel is scaled from 0–1 to 0–255 and truncated, so 0.5 gives 127, written
            // 7F.
            var red = (int)(color.R * 255);
            var green = (int)(color.G * 255);
            var blue = (int)(color.B * 255);
            var hex = $"#{red:X2}{green:X2}{blue:X2}";
            return hex;
        }
    }
}
