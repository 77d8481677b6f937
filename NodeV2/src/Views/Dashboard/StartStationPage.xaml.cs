/*
 * Loads a compiled XAML page that shows a dashboard view model; setting ViewModel also makes it
 * the page's binding context, so the XAML bindings read from it.
 */
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartStationPage : UserControls.BusyContentPage, IViewFor<StartStationPageViewModel>
    {
        private StartStationPageViewModel vm;

        public StartStationPage()
        {
            InitializeComponent();
        }

        public StartStationPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // XAML bindings resolve against BindingContext, so this ties them to the assigned
                // view model; assigning null clears both.
                BindingContext = vm;
            }
        }
    }

}
