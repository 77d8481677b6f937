/*
 * Two asynchronous ways of obtaining an image, each returning a string.
 */
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Interfaces
{
    public interface IFilePicker
    {
        Task<string> PickImageAsync();
        Task<string> TakeImageAsync();
    }
}
