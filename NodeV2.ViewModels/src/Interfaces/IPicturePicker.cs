/*
 * Asynchronously returns a string for an image file.
 */
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Interfaces
{
    public interface IPicturePicker
    {
        Task<string> GetImageFileAsync();
    }
}
