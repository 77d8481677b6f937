/*
 * Shows the firmware update screen; its view model arrives through the ViewModel property, which
 * also binds it, and the hardware back button is blocked.
 */
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Connect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdatePage : BusyContentPage, IViewFor<FirmwareUpdatePageViewModel>
    {
        private FirmwareUpdatePageViewModel _vm;

        public FirmwareUpdatePage()
        {
            InitializeComponent();
        }

        public FirmwareUpdatePageViewModel ViewModel
        {
            get => _vm;
            set
            {
                _vm = value;
                // Bindings declared in XAML resolve against this object, so they have no source
                // until a view model is assigned.
                BindingContext = _vm;

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
