/*
 * Tabbed root page that exposes its view model through IViewFor and turns on App Center analytics
 * whenever the page appears.
 */
using Microsoft.AppCenter.Analytics;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.Connect;
using NodeV2.Views.Dashboard;
using NodeV2.Views.Schedule;
using NodeV2.Views.More;

namespace NodeV2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage, IViewFor<MainPageViewModel>
	{
        MainPageViewModel vm;

        public MainPage()
		{
            InitializeComponent();
        }

        public MainPageViewModel ViewModel
        {
            get => vm;
            set
            {
                // Setting the view model also replaces BindingContext, so XAML bindings follow the
                // last view model assigned.
                vm = value;
                BindingContext = vm;
            }
        }

        protected async override void OnAppearing()
        {
            // Runs on every appearance; the caller does not wait for this call to finish.
            await Analytics.SetEnabledAsync(true);
        }
    }
}
