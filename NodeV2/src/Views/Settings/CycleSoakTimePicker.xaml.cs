/*
 * Hosts a compiled XAML page whose assigned view model also becomes its binding context, so its
 * XAML bindings resolve against that model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.UserControls;
using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CycleSoakTimePicker : BusyContentPage, IViewFor<CycleSoakTimePickerViewModel>
    {
        private CycleSoakTimePickerViewModel vm;

        public CycleSoakTimePicker()
        {
            InitializeComponent();
        }

        public CycleSoakTimePickerViewModel ViewModel
        {
            get
            {
                return vm;
            }
            set
            {
                vm = value;
                // Bindings stay empty until this setter runs; assigning null clears them.
                BindingContext = vm;
            }
        }
    }
}
