/*
 * Code-behind for a settings list cell defined in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.UserControls;

namespace NodeV2.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToggleListItemCell : CbSwitchCell
    {
        public ToggleListItemCell()
        {
            // Loads that XAML.
            InitializeComponent();
        }
    }
}
