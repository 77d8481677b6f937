/*
 * Xamarin.Forms page for the water-days schedule screen, where assigning ViewModel also makes that
 * view model the page's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Schedule;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterDaysPage : NodeV2.Views.UserControls.BusyContentPage, IViewFor<WaterDaysPageViewModel>
    {
        private WaterDaysPageViewModel _vm = null;
        public WaterDaysPage()
        {
            // Until ViewModel is set, the XAML bindings have no context to read.
            InitializeComponent();
        }

        public WaterDaysPageViewModel ViewModel
        {
            get => _vm;
            set
            {
                _vm = value;
                // Setting the view model repoints every XAML binding; setting null clears them.
                BindingContext = _vm;
            }
        }
    }
}
