/*
 * A Xamarin.Forms page whose view model is passed in through the ViewModel property, and setting
 * that property also makes the view model the binding source for the compiled XAML.
 */
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Settings 
{	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LastBatteryChangeDatePage : BusyContentPage, IViewFor<LastBatteryChangeDatePageViewModel>
	{
        private LastBatteryChangeDatePageViewModel vm;

        public LastBatteryChangeDatePage ()
		{
			InitializeComponent ();
		}

        public LastBatteryChangeDatePageViewModel ViewModel 
        {
            get { return vm; }
            set
            {
                vm = value;
                // The constructor does not set BindingContext, so the XAML bindings have no view
                // model to read until this setter runs.
                BindingContext = vm;
            }
        }
	}
}
