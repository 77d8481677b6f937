/*
 * Hooks a page view model gets when it is left or shown; the leave hook returns a bool.
 */
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Infrastructure
{
    public interface IPageViewModel
    {
        bool NavigatedFrom();
        Task NavigatedToAsync();
    }
}
