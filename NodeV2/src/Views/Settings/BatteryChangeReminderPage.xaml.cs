/*
 * Code-behind for a battery change reminder settings page: it loads the compiled XAML layout and
 * holds a view model that also becomes the page's binding source.
 */
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class BatteryChangeReminderPage : BusyContentPage, IViewFor<BatteryChangeReminderPageViewModel>
	{
		private BatteryChangeReminderPageViewModel _vm;

		public BatteryChangeReminderPage ()
		{
			InitializeComponent();
		}

		public BatteryChangeReminderPageViewModel ViewModel
		{
			get { return _vm; }
			set
			{
				_vm = value;
				// XAML bindings read from the view model assigned here, so replacing it rebinds
				// the page.
				BindingContext = _vm;
			}
		}
	}
}
