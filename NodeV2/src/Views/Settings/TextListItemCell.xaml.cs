/*
 * Settings list cell extending the Xamarin.Forms TextCell, set up from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextListItemCell : TextCell
    {
        public TextListItemCell()
        {
            // Applies the XAML markup.
            InitializeComponent();

        }
    }
}
