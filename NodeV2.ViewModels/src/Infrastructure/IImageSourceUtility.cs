/*
 * Builds Xamarin.Forms image sources from a resource name or a file path.
 */
using Xamarin.Forms;

namespace NodeV2.ViewModels.Infrastructure
{
    public interface IImageSourceUtility
    {
        ImageSource FromResource(string resource);
        ImageSource FromFile(string imagePath);
    }
}
