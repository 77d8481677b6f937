/*
 * Navigates the app by view model. Each view model type is registered with the view type that
 * implements IViewFor for it. Pushing, popping, switching tabs or replacing the detail page then
 * creates or finds that view, binds the view model and moves the Xamarin.Forms navigation. One
 * shared instance tracks CurrentViewModel: it calls NavigatedFrom on the old view model, which can
 * cancel the move by returning false, and then NavigatedToAsync on the new one. Container must be
 * set before registering or resolving, and Initialize hooks tab changes and back pops on a tabbed
 * main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NodeV2.ViewModels.Infrastructure;
using XLabs.Ioc;
using Xamarin.Forms;
using IResolver = XLabs.Ioc.IResolver;

namespace NodeV2.Services
{
    public class ViewModelNavigationService : INavigationService
    {
        /// <summary>
        /// Created on first access and then shared by every later caller.
        /// </summary>
        public static INavigationService Instance => instance ?? (instance = new ViewModelNavigationService());

        private static INavigationService instance;
        private IDependencyContainer _container;
        /// <summary>
        /// Set while SwitchTabPageAsync changes the tab, so the tab-changed handler skips
        /// NavigatedFrom and NavigatedToAsync, which the switch already handles.
        /// </summary>
        private bool _navigationTriggeredTabSwitch;
        /// <summary>
        /// Set while a pop started by this service runs, so the Popped handler ignores that pop.
        /// </summary>
        private bool _navigationTriggeredPop;
        /// <summary>
        /// Maps each view model type to its view type; Register fills it and InstantiateView and
        /// GetTabFor read it.
        /// </summary>
        private readonly Dictionary<Type, Type> _viewModelViewDictionary = new Dictionary<Type, Type>();
        private ViewModelNavigationService()
        {
        }

        /// <summary>
        /// Does nothing unless the main page is a TabbedPage. Only tabs that are NavigationPages at
        /// this moment get the Popped handler.
        /// </summary>
        public void Initialize()
        {
            if (!(Xamarin.Forms.Application.Current.MainPage is TabbedPage tabbedPage)) return;
            tabbedPage.CurrentPageChanged += TabController_CurrentPageChanged;
            foreach (var page in tabbedPage.Children)
            {
                if (!(page is NavigationPage navigationpage)) continue;
                navigationpage.Popped += Popped;
            }
        }

        public IResolver Resolver { get; set; }
        public IDependencyContainer Container
        {
            get => _container;
            // Setting the container also replaces Resolver with that container's resolver.
            set
            {
                _container = value;
                Resolver = _container.GetResolver();
            }
        }
        public IPageViewModel CurrentViewModel { get; private set; }

        private Xamarin.Forms.INavigation FormsNavigation
        {
            get
            {
                // Prefers the current tab's stack, then the current tab of a tabbed detail, then a
                // master-detail detail stack.
                var navigation = (Xamarin.Forms.Application.Current.MainPage as TabbedPage)?.CurrentPage?.Navigation
                                 ?? (((Application.Current.MainPage as MasterDetailPage)?.Detail as TabbedPage)?.CurrentPage?.Navigation)
                                 ?? (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage)?.Detail?.Navigation;
                if (navigation != null)
                {
                    return navigation;
                }

                // Reached only when none of the operands above found a stack; the master-detail
                // operand is then null again, so the main page's own navigation is used.
                return (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage)?.Detail?.Navigation
                           ?? Xamarin.Forms.Application.Current.MainPage.Navigation;
            }
        }

        /// <summary>
        /// Handles tab changes the user makes. The old view model is told it was left, and its
        /// refusal is ignored. The visible page of the new tab then supplies the current view
        /// model.
        /// </summary>
        private async void TabController_CurrentPageChanged(object sender, EventArgs e)
        {
            if (!_navigationTriggeredTabSwitch)
            {
                CurrentViewModel?.NavigatedFrom();
            }

            if (!(Xamarin.Forms.Application.Current.MainPage is TabbedPage tabbedPage)) return;
            var page = tabbedPage.CurrentPage;

            // For a NavigationPage tab, the top page of its stack is the one whose view model
            // counts.
            if (page is NavigationPage navigationpage)
            {
                page = navigationpage.CurrentPage;
            }

            // A tab whose page has no IPageViewModel binding context leaves CurrentViewModel null,
            // and NavigatedToAsync is then skipped.
            CurrentViewModel = page.BindingContext as IPageViewModel;
            if (!_navigationTriggeredTabSwitch && CurrentViewModel != null)
            {
                await CurrentViewModel.NavigatedToAsync();
            }
        }

        private Page DetailPage
        {
            get
            {
                return (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage)?.Detail ?? Xamarin.Forms.Application.Current.MainPage;
            }
            set
            {
                // On a master-detail main page the new page replaces the detail and the master
                // pane is closed; otherwise the whole main page is replaced.
                if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage mpage)
                {
                    mpage.Detail = value;
                    mpage.IsPresented = false;
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage = value;
                }
            }
        }

        public Dictionary<Type, Type> ViewModelViewDictionary => _viewModelViewDictionary;

        /// <summary>
        /// A TabbedPage view is shown as it is. Any other view is wrapped in a new NavigationPage
        /// so that later pushes have a stack.
        /// </summary>
        public async Task SwitchDetailPageAsync<T>(T viewModel) where T : class, IPageViewModel
        {
            // A null current view model counts as consent. NavigatedFrom returning false cancels
            // the switch and nothing changes; the push and pop methods use the same rule.
            if (!(CurrentViewModel?.NavigatedFrom() ?? true))
            {
                return;
            }
            var view = InstantiateViewForSwitchDetailPage(viewModel);
            Xamarin.Forms.Page detailsPage ;

            if (view is TabbedPage page)
            {
                detailsPage = page;
            }
            else
            {
                detailsPage = new NavigationPage((Page)view);
            }

            // CurrentViewModel is set before the page is shown, so NavigatedToAsync runs with it
            // already current.
            CurrentViewModel = viewModel;
            DetailPage = detailsPage;
            await viewModel.NavigatedToAsync();
        }

        public async Task SwitchDetailPageAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel
        {
            // Resolves a fresh view model from the container, lets the caller set it up, then
            // switches to it.
            var viewModel = Resolver.Resolve<T>();
            initialize?.Invoke(viewModel);

            await SwitchDetailPageAsync(viewModel);
        }

        /// <summary>
        /// Registers every non-abstract type that implements IViewFor, paired with the view model
        /// type taken from the first IViewFor&lt;T&gt; interface found on it.
        /// </summary>
        public void RegisterViewsAndTheirViewModels(Assembly asm)
        {
            //register all views
            var viewTypes = asm.DefinedTypes.Where(dt => !dt.IsAbstract && dt.ImplementedInterfaces.Any(ii => ii == typeof(IViewFor)));
            foreach (var viewType in viewTypes)
            {
                var viewForInterface = viewType.ImplementedInterfaces
                                               .FirstOrDefault(ii => ii.IsConstructedGenericType &&
                                                                     ii.GetGenericTypeDefinition() == typeof(IViewFor<>));

                var viewModelType = viewForInterface.GenericTypeArguments[0];

                Register(viewModelType, viewType.AsType());
            }
        }

        public void Register(Type viewModelType, Type viewType)
        {
            // The first view registered for a view model type is kept. Later ones are ignored and
            // are not added to the container.
            if (ViewModelViewDictionary.ContainsKey(viewModelType))
            {
                return;
            }
            // Both types go into the container so the Resolve calls used by the push, switch and
            // instantiate methods can build them.
            Container.Register(viewModelType);
            Container.Register(viewType);
            ViewModelViewDictionary.Add(viewModelType, viewType);
        }

        /// <summary>
        /// After the pop, if the page now on top is a view for T, its view model is passed to
        /// reInitialize before NavigatedToAsync runs on the current view model.
        /// </summary>
        public async Task PopAsync<T>(Action<T> reInitialize = null) where T : class, IPageViewModel
        {
            await PopAsyncInternalAsync(() => FormsNavigation.PopAsync());
            if (FormsNavigation.NavigationStack.Last() is IViewFor<T> view)
            {
                reInitialize?.Invoke(view.ViewModel);
            }
            await CurrentViewModel.NavigatedToAsync();
        }

        public async Task PopAsync(bool animate = true)
        {
            await PopAsyncInternalAsync(() => FormsNavigation.PopAsync(animate));
            await CurrentViewModel.NavigatedToAsync();
        }

        /// <summary>
        /// Removes the pages just below the top one at a time, always keeping at least two on the
        /// stack, then does one animated pop. For pagesToPop 3 on a five-page stack, the loop
        /// removes two pages (5 to 3) and the pop leaves 2. Values below 2 give a single pop.
        /// </summary>
        public async Task PopAsync(int pagesToPop, bool animate = true)
        {
            if (pagesToPop >= 2)
            {
                for (var i = 1; i < pagesToPop; i++)
                {
                    if (FormsNavigation.NavigationStack.Count <= 2)
                    {
                        break;
                    }

                    FormsNavigation.RemovePage(FormsNavigation.NavigationStack[FormsNavigation.NavigationStack.Count - 2]);
                }
            }
            await PopAsync(animate);
        }

        /// <summary>
        /// Shared by every pop: it asks the current view model for consent, then runs the pop with
        /// _navigationTriggeredPop set so the Popped handler stays out. Finally it makes the
        /// binding context of the new top page the current view model.
        /// </summary>
        public async Task PopAsyncInternalAsync(Func<Task<Page>> popMethodAsync)
        {
            if (!(CurrentViewModel?.NavigatedFrom() ?? true))
            {
                return;
            }
            _navigationTriggeredPop = true;
            try
            {
                await popMethodAsync();
            }
            finally
            {
                _navigationTriggeredPop = false;
            }

            try
            {
                // Last throws on an empty stack, and the cast throws for a binding context of
                // another type; both are caught, and CurrentViewModel keeps its old value. A null
                // binding context sets CurrentViewModel to null.
                var currentVM = (IPageViewModel)FormsNavigation.NavigationStack.Last().BindingContext;
                CurrentViewModel = currentVM;
            }
            catch (Exception)
            {
                //if the navigation stack is empty do nothing.
            }
        }

        public async Task PopModalAsync(bool animate = true)
        {
            // NavigationStack is the non-modal stack, so after a modal pop the current view model
            // comes from the top page beneath the modal.
            await PopAsyncInternalAsync(() => FormsNavigation.PopModalAsync(animate));
            await CurrentViewModel.NavigatedToAsync();
        }

        public async Task PopModalAsync<T>(Action<T> reInitialize = null) where T : class, IPageViewModel
        {
            await PopAsyncInternalAsync(() => FormsNavigation.PopModalAsync());
            // The cast expects the now-current view model to be a T; reInitialize runs before
            // NavigatedToAsync.
            reInitialize?.Invoke((T)CurrentViewModel);
            await CurrentViewModel.NavigatedToAsync();
        }

        public async Task PopToRootAsync(bool animate = true)
        {
            // PopToRootAsync yields no page, so the lambda returns the main page to fit the
            // Func<Task<Page>> shape.
            await PopAsyncInternalAsync(async () =>
            {
                await FormsNavigation.PopToRootAsync(animate);
                return Xamarin.Forms.Application.Current.MainPage;
            });
            await CurrentViewModel.NavigatedToAsync();
        }

        public async Task PushAsync<T>(T viewModel) where T : class, IPageViewModel
        {
            if (!(CurrentViewModel?.NavigatedFrom() ?? true))
            {
                return;
            }
            // The view type is looked up by the view model's runtime type, and the view is
            // resolved and bound before it is pushed.
            var view = InstantiateView(viewModel);
            CurrentViewModel = viewModel;
            var page = (Page)view;
            await FormsNavigation.PushAsync(page);
            await viewModel.NavigatedToAsync();
        }

        /// <summary>
        /// Handles hardware or toolbar back. The page is already gone, so a false from
        /// NavigatedFrom is ignored.
        /// </summary>
        private async void Popped(object sender, EventArgs e)
        {
            // Pops started through PopAsyncInternalAsync are already handled there, so this
            // handler covers only back pops made outside the service.
            if (_navigationTriggeredPop)
            {
                return;
            }
            CurrentViewModel?.NavigatedFrom();
            // Expects a page below the popped one whose binding context is an IPageViewModel.
            var viewModel = (IPageViewModel)FormsNavigation.NavigationStack.Last().BindingContext;
            CurrentViewModel = viewModel;
            await viewModel.NavigatedToAsync();
        }

        public async Task PushModalAsync<T>(T viewModel) where T : class, IPageViewModel
        {
            if (!(CurrentViewModel?.NavigatedFrom() ?? true))
            {
                return;
            }

            var view = InstantiateView(viewModel);
            CurrentViewModel = viewModel;
            await FormsNavigation.PushModalAsync((Page)view);
            await viewModel.NavigatedToAsync();
        }

        public async Task PushAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel
        {
            // Resolves a fresh view model, lets the caller initialize it, then pushes its view.
            var viewModel = Resolver.Resolve<T>();
            initialize?.Invoke(viewModel);

            await PushAsync(viewModel);
        }

        public async Task PushModalAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel
        {
            // Same as the push overload above, but the view is shown modally.
            var viewModel = Resolver.Resolve<T>();
            initialize?.Invoke(viewModel);

            await PushModalAsync(viewModel);
        }

        /// <summary>
        /// Selects the tab whose view is registered for the view model's runtime type. It pops that
        /// tab to its root without awaiting, binds the view model to the view and makes it current.
        /// When no view for T is found, the tab stays unchanged after NavigatedFrom has run.
        /// </summary>
        public async Task SwitchTabPageAsync<T>(T viewModel) where T : class, IPageViewModel
        {
            if (!(CurrentViewModel?.NavigatedFrom() ?? true))
            {
                return;
            }
            var viewModelType = viewModel.GetType();
            // Throws InvalidCastException if the main page is not a TabbedPage.
            var tabbedPage = (TabbedPage)Xamarin.Forms.Application.Current.MainPage;
            var tab = GetTabFor(viewModelType, tabbedPage);
            var view = GetViewFor<T>(tab);

            if (view != null)
            {
                var page = (Page)view;
                if (page.Navigation.NavigationStack.Count > 1)
                {
                    _ = page.Navigation.PopToRootAsync();
                }
                view.ViewModel = viewModel;
                CurrentViewModel = viewModel;
                // Set around the tab change so TabController_CurrentPageChanged, if raised by
                // these assignments, skips its own calls; finally clears the flag even if an
                // assignment throws.
                _navigationTriggeredTabSwitch = true;
                try
                {
                    tabbedPage.CurrentPage = tab;
                    tabbedPage.SelectedItem = tab;
                }
                finally
                {
                    _navigationTriggeredTabSwitch = false;
                }
                await viewModel.NavigatedToAsync();
            }
        }

        /// <summary>
        /// Reuses the view model already bound to the tab's view instead of resolving a new one,
        /// lets the caller update it, then switches to it. When no tab matches, nothing happens.
        /// </summary>
        public async Task SwitchTabPageAsync<T>(Action<T> initialize = null) where T : class, IPageViewModel
        {
            var viewModelType = typeof(T);
            var tabbedPage = (TabbedPage)Xamarin.Forms.Application.Current.MainPage;

            var view = GetViewFor<T>(GetTabFor(viewModelType, tabbedPage));
            if (view != null)
            {
                var viewModel = view.ViewModel;
                initialize?.Invoke(viewModel);

                await SwitchTabPageAsync(viewModel);
            }
        }

        /// <summary>
        /// The runtime type may be a subclass of T. An unregistered type throws
        /// KeyNotFoundException.
        /// </summary>
        private IViewFor<T> InstantiateView<T>(T viewModel) where T : class, IPageViewModel
        {
            var typeAtRuntime = viewModel.GetType();
            var viewType = ViewModelViewDictionary[typeAtRuntime];
            var view = (IViewFor<T>)Resolver.Resolve(viewType);
            view.ViewModel = viewModel;
            return view;
        }

        /// <summary>
        /// Detail views only need to implement IViewFor, so the view model is set by reflection
        /// through a ViewModel property when the view type has one; otherwise the view is returned
        /// unbound.
        /// </summary>
        private IViewFor InstantiateViewForSwitchDetailPage<T>(T viewModel) where T : class, IPageViewModel
        {
            var typeAtRuntime = viewModel.GetType();
            var viewType = ViewModelViewDictionary[typeAtRuntime];
            var view = (IViewFor)Resolver.Resolve(viewType);
            view.GetType().GetRuntimeProperty("ViewModel")?.SetValue(view, viewModel);
            return view;
        }

        /// <summary>
        /// For a NavigationPage tab the visible page is preferred, then the root page. A null tab
        /// gives null.
        /// </summary>
        private static IViewFor<T> GetViewFor<T>(Page tab) where T : class, IPageViewModel
        {
            if (tab is NavigationPage navPage)
            {
                return (navPage.CurrentPage as IViewFor<T>) ?? navPage.RootPage as IViewFor<T>;
            }

            return tab as IViewFor<T>;
        }

        /// <summary>
        /// Matches a tab by the exact type of its page, or of its root page for a NavigationPage
        /// tab. It gives null when no tab matches, and SingleOrDefault throws when two tabs match.
        /// </summary>
        private Page GetTabFor(Type viewModelType, TabbedPage tabbedPage)
        {
            var viewType = ViewModelViewDictionary[viewModelType];
            var tab = tabbedPage.Children.SingleOrDefault(p =>
                {
                    if (p is NavigationPage navigationPage)
                    {
                        return navigationPage.RootPage.GetType() == viewType;
                    }
                    return p.GetType() == viewType;
                }
            );
            return tab;
        }
    }
}
