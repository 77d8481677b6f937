/*
 * Declares camera capability flags and an asynchronous initialization for a media plugin.
 */
using System.Threading.Tasks;

namespace NodeV2.Service.Interface
{
    public interface IMediaPlugin
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task InitializeAsync();
    }
}
