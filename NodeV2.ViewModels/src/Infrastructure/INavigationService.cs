/*
 * Navigates between pages by view model type. View model types are first mapped to view types,
 * either by scanning an assembly or one pair at a time. After that, the service pushes and pops
 * pages on the normal and modal stacks, or swaps the detail or tab page. Most generic calls come
 * in two forms: one takes a ready view model, and the other takes an optional callback that
 * receives the typed view model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using XLabs.Ioc;
using Xamarin.Forms;


namespace NodeV2.ViewModels.Infrastructure
{
    public interface INavigationService
    {
        IResolver Resolver { get;  set; }

        IDependencyContainer Container { get; set; }

        Dictionary<Type, Type> ViewModelViewDictionary { get; }

        IPageViewModel CurrentViewModel { get; }

        void RegisterViewsAndTheirViewModels(Assembly asm);

        void Register(Type viewModelType, Type viewType);

        Task PopAsync(bool animate = true);

        /// <summary>
        /// The callback receives the view model of the page that comes back into view after the
        /// pop.
        /// </summary>
        Task PopAsync<T>(Action<T> reInitialize = null) where T : class, IPageViewModel;

        Task PopModalAsync(bool animate = true);

        Task PopModalAsync<T>(Action<T> reInitialize = null) where T : class, IPageViewModel;

        Task PopToRootAsync(bool animate = true);

        Task PushAsync<T>(T viewModel) where T : class, IPageViewModel;

        Task PushAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel;

        Task PushModalAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel;

        Task PushModalAsync<T>(T viewModel) where T : class, IPageViewModel;

        Task SwitchDetailPageAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel;

        Task SwitchDetailPageAsync<T>(T viewModel) where T : class, IPageViewModel;

        Task SwitchTabPageAsync<T>(T viewModel) where T : class, IPageViewModel;

        Task SwitchTabPageAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel;

        void Initialize();

        /// <summary>
        /// Pops the given number of pages rather than just one.
        /// </summary>
        Task PopAsync(int pagesToPop, bool animate = true);
    }
}
