/*
 * Creates Xamarin.Forms image sources. Resources are looked up in the assembly of the running
 * Application subclass, so Application.Current must be set first; files load by path.
 */
using Xamarin.Forms;

namespace NodeV2.ViewModels.Infrastructure
{
    public class ImageSourceUtility : IImageSourceUtility
    {
        public ImageSource FromResource(string resource)
        {
            var type = Application.Current.GetType();
            var assembly = type.Assembly;
            return ImageSource.FromResource(resource, assembly);
        }

        public ImageSource FromFile(string imagePath)
        {
            return ImageSource.FromFile(imagePath);
        }
    }
}
