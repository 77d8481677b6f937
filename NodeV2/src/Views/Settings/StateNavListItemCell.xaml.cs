/*
 * Code-behind for a list cell that inherits navigation behaviour from CustomNavigationViewCell and
 * takes its layout from XAML compiled at build time.
 */
using NodeV2.Views.UserControls;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateNavListItemCell : CustomNavigationViewCell
    {
        public StateNavListItemCell()
        {
            // Builds the controls declared in the cell's XAML; without this call the cell would
            // show none of its markup.
            InitializeComponent();
        }
    }
}
