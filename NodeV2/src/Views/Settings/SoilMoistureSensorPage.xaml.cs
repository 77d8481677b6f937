/*
 * A settings page whose XAML bindings resolve against its view model only once the ViewModel
 * property is set.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoilMoistureSensorPage : IViewFor<SoilMoistureSensorPageViewModel>
    {
        private SoilMoistureSensorPageViewModel vm;

        public SoilMoistureSensorPage()
        {
            InitializeComponent();
        }

        public SoilMoistureSensorPageViewModel ViewModel { 
            get => vm;
            // Assigning null also clears BindingContext. The getter returns the stored field, so
            // setting BindingContext directly leaves the two out of step.
            set {
                vm = value;
                BindingContext = vm;
            }
        }
    }
}
