/*
 * Hosts a compiled XAML page whose ViewModel setter stores the view model and makes it the page's
 * binding source.
 */
using NodeV2.ViewModels.Infrastructure;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Connect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage, IViewFor<WelcomePageViewModel>
    {
        WelcomePageViewModel vm;

        public WelcomePage()
        {
            InitializeComponent();
        }

        public WelcomePageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // The page's XAML bindings resolve against this object, so assigning null leaves
                // them without a source.
                BindingContext = vm;
            }
        }
    }
}
