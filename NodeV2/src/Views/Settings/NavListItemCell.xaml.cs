/*
 * Code-behind for a settings navigation list cell; its constructor only loads the compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavListItemCell : UserControls.CustomNavigationViewCell
    {
        public NavListItemCell()
        {
            InitializeComponent();
        }
    }
}
