/*
 * Xamarin.Forms page with build-time compiled XAML that displays a
 * VisualWateringScheduleViewModel, which also becomes its binding context when assigned.
 */
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Dashboard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VisualWateringSchedule : UserControls.BusyContentPage, IViewFor<VisualWateringScheduleViewModel>
	{
		private VisualWateringScheduleViewModel vm;



		public VisualWateringSchedule()
		{
			InitializeComponent();
		}

		public VisualWateringScheduleViewModel ViewModel
		{
			get
			{
				return vm;
			}
			set
			{
				vm = value;
				// Without this, the XAML bindings would keep resolving against the previous view
				// model.
				BindingContext = vm;
			}
		}
	}
}
