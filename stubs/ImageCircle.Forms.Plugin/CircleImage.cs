// Stands in for ImageCircle.Forms.Plugin.Abstractions.CircleImage (ImageCircle.Forms.Plugin package): an image
// that a renderer would clip to a circle; nothing is drawn here, so it is a plain Xamarin.Forms image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
