/*
 * Code-behind for a passcode settings page: it loads the XAML-defined layout and makes any
 * assigned view model the page's binding source.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NodeV2.Services;
using NodeV2.ViewModels;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditPasscodePage : UserControls.BusyContentPage, ViewModels.Infrastructure.IViewFor<AddEditPasscodePageViewModel>
    {
        AddEditPasscodePageViewModel vm;

        public AddEditPasscodePage()
        {
            InitializeComponent();
        }

        public AddEditPasscodePageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Bindings follow the last assigned view model; assigning null leaves them without
                // a source.
                BindingContext = vm;
            }
        }
    }
}
