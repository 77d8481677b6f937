/*
 * A non-generic marker plus a generic form that exposes the page's typed view model.
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public interface IViewFor
    {
    }

    public interface IViewFor<T> : IViewFor where T : IPageViewModel
    {
        T ViewModel { get; set; }
    }
}
