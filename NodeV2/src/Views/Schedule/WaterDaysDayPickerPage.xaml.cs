/*
 * A XAML-compiled page that builds its UI from markup and binds it to whichever view model is
 * assigned through ViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Schedule;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterDaysDayPickerPage : ContentPage, IViewFor<WaterDaysDayPickerPageViewModel>, IViewFor
    {
        public WaterDaysDayPickerPage()
        {
            InitializeComponent();
        }

        WaterDaysDayPickerPageViewModel vm;
        public WaterDaysDayPickerPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Assigning ViewModel is what connects the XAML bindings, since it also replaces
                // the page's BindingContext.
                BindingContext = vm;
            }
        }
    }
}
