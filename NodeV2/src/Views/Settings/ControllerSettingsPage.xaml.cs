/*
 * Xamarin.Forms page whose typed view model setter also makes that view model the page's binding
 * context, so its XAML bindings follow each new assignment.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControllerSettingsPage : BusyContentPage, IViewFor<ControllerSettingsPageViewModel>
    {
        ControllerSettingsPageViewModel vm;

        public ControllerSettingsPage()
        {
            InitializeComponent();
        }

        public new ControllerSettingsPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Assigning null here clears both the field and the binding context.
                base.BindingContext = vm;
            }
        }
    }
}
