/*
 * Code-behind for a settings list cell whose layout is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.UserControls;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubtitledNavListItemCell : SubtitledNavigatingViewCell
    {
        public SubtitledNavListItemCell()
        {
            // Loads the XAML-declared content.
            InitializeComponent();
        }
    }
}
