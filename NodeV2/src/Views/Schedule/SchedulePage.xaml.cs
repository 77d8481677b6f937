/*
 * Builds a schedule page with no navigation bar and item templates on two lists, and makes its
 * assigned view model the binding context.
 */
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Schedule;
using NodeV2.Language;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulePage : UserControls.BusyContentPage, IViewFor<SchedulePageViewModel>, IViewFor
    {
        private SchedulePageViewModel vm;

        public SchedulePage()
        {
            Trace.WriteLine($"SchedulePage {this.GetHashCode()}");
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            InitializeComponent();
            // The named lists exist only after InitializeComponent loads the XAML, so templates
            // are set after it.
            StartTimesList.ItemTemplate = CreateScheduleItemTemplate();
            RunTimesList.ItemTemplate = ScheduleItemTemplate;
        }

        public SchedulePageViewModel ViewModel {
            get
            {
                return vm;
            }
            set
            {
                vm = value;
                // Bindings in the XAML resolve against the latest assigned view model.
                BindingContext = vm;
            }
        }
    }
}
