/*
 * Hosts a compiled-XAML page whose ViewModel setter also assigns the page's BindingContext, so
 * XAML bindings resolve against whichever StartStationTimePickerPageViewModel is assigned.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.UserControls;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartStationTimePickerPage : ContentPage, IViewFor<StartStationTimePickerPageViewModel>
    {
        private StartStationTimePickerPageViewModel vm;

        public StartStationTimePickerPage()
        {
            InitializeComponent();
        }

        public StartStationTimePickerPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Assigning null here clears both the field and the BindingContext, detaching
                // every XAML binding from the previous view model.
                BindingContext = vm;
            }
        }
    }
}
