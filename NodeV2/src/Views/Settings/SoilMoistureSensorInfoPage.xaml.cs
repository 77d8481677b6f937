/*
 * Code-behind for a page whose compiled XAML bindings resolve against whatever view model is
 * assigned through ViewModel.
 */
using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoilMoistureSensorInfoPage : UserControls.BusyContentPage, IViewFor<SoilMoistureSensorInfoPageViewModel>
    {
        private SoilMoistureSensorInfoPageViewModel vm;

        public SoilMoistureSensorInfoPage()
        {
            InitializeComponent();
        }

        public SoilMoistureSensorInfoPageViewModel ViewModel
        {
            set
            {
                vm = value;
                // Only this assignment points the XAML bindings at the new view model; setting vm
                // alone would leave the page showing its previous context.
                BindingContext = vm;
            }

            get
            {
                return vm;
            }
        }
    }
}
