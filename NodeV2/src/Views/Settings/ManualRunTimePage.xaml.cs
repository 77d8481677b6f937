/*
 * Hosts a compiled XAML page whose bindings read from a view model supplied from outside; setting
 * ViewModel stores it and makes it the page's binding context in one step.
 */
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualRunTimePage : UserControls.BusyContentPage, ViewModels.Infrastructure.IViewFor<ManualRunTimePageViewModel>
    {
        private ManualRunTimePageViewModel vm;

        public ManualRunTimePage()
        {
            InitializeComponent();
        }

        public ManualRunTimePageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // Keeps the bindings in step with the stored view model; assigning null clears
                // both.
                BindingContext = vm;
            }
        }
    }
}
