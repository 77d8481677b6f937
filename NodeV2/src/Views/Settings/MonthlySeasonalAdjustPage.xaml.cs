/*
 * Ties a compiled XAML page to its view model, where assigning ViewModel stores it and also makes
 * it the page's binding context.
 */
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthlySeasonalAdjustPage : BusyContentPage, IViewFor<MonthlySeasonalAdjustPageViewModel>
    {
        private MonthlySeasonalAdjustPageViewModel vm;
        public MonthlySeasonalAdjustPage()
        {
            InitializeComponent();
        }

        public MonthlySeasonalAdjustPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // XAML bindings resolve against BindingContext, so reassigning ViewModel also
                // retargets the page's bindings.
                BindingContext = vm;
            }
        }
    }
}
