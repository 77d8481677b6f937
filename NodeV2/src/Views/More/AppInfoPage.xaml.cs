/*
 * Xamarin.Forms page that keeps its view model in a field and makes it the binding context when
 * set.
 */
namespace NodeV2.Views.More
{
    using NodeV2.ViewModels.Infrastructure;
    using NodeV2.ViewModels.More;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppInfoPage : ContentPage, IViewFor<AppInfoPageViewModel>, IViewFor
    {
        AppInfoPageViewModel vm;

        public AppInfoPage()
        {
            InitializeComponent();
        }

        public AppInfoPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // Without this, the XAML bindings would not see the assigned view model.
                BindingContext = vm;
            }
        }
    }
}
