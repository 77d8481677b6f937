/*
 * Code-behind for a compiled XAML page whose view model, once assigned through the ViewModel
 * property, also becomes the binding context, so the page's XAML bindings resolve against that
 * view model.
 */
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Connect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : BusyContentPage, IViewFor<MenuPageViewModel>, IViewFor
    {
        private MenuPageViewModel _vm;

        public MenuPage ()
		{
			InitializeComponent ();
        }
               
        public MenuPageViewModel ViewModel {
            get {
                return _vm;
            }
            set {
                _vm = value;
                // Bindings follow BindingContext rather than _vm, so if this line were skipped,
                // assigning a new view model would leave the page showing the old one's data.
                BindingContext = _vm;
            }
        }
    }
}
