/*
 * Dashboard page that hides the navigation bar, keeps its view model and BindingContext in step,
 * sizes the station grid by orientation, and closes any open popups whenever it appears.
 */
using System.Linq;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace NodeV2.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BusyContentPage, IViewFor<DashboardPageViewModel>, IViewFor
    {
        public DashboardPage()
        {
            System.Diagnostics.Trace.WriteLine($"DashboardPage {GetHashCode()}");

            SetValue(NavigationPage.HasNavigationBarProperty, false);

            InitializeComponent();
        }

        private DashboardPageViewModel vm;

        public DashboardPageViewModel ViewModel
        {
            get => vm;
            set
            {
                // BindingContext follows the view model here, so XAML bindings see whatever view
                // model is assigned.
                vm = value;
                BindingContext = vm;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Landscape (e.g. 800×400) gives the grid 300 units; portrait or square collapses it
            // to 0.
            StationGrid.HeightRequest = width > height ? 300 : 0;
        }

        protected async override void OnAppearing()
        {
            // Popups are popped only when some are open.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await Navigation.PopAllPopupAsync();
            }
        }
    }
}
