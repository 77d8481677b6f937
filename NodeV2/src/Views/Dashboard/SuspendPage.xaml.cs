/*
 * Xamarin.Forms page for a SuspendPageViewModel, whose XAML bindings resolve against whatever view
 * model is assigned through the ViewModel property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuspendPage : NodeV2.Views.UserControls.BusyContentPage, IViewFor<SuspendPageViewModel>
    {
        SuspendPageViewModel _vm;

        public SuspendPage()
        {
            InitializeComponent();
        }

        public SuspendPageViewModel ViewModel
        {
            get => _vm;
            set
            {
                _vm = value;
                // Mirroring the field into BindingContext is what rebinds the XAML, so assigning
                // the field directly would leave bindings on the previous model.
                BindingContext = _vm;
            }
        }
    }
}
