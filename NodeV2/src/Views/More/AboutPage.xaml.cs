/*
 * A Xamarin.Forms page built from compiled XAML whose bindings resolve against whichever
 * AboutPageViewModel is assigned to its ViewModel property.
 */
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.More;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage, IViewFor<AboutPageViewModel>
    {
        AboutPageViewModel vm;
        public AboutPage()
        {
            InitializeComponent();
        }

        public AboutPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Bindings only see the view model once BindingContext is set, so assigning just
                // the field would leave the page unbound.
                BindingContext = vm;
            }
        }
    }
}
