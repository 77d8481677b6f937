/*
 * Code-behind for a settings list cell built on the custom button cell base; it loads its compiled
 * XAML layout and adds no logic of its own.
 */
using Forms9Patch;
using NodeV2.Language;
using NodeV2.Services;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ButtonListItemCell : CustomButtonViewCell
	{
		public ButtonListItemCell ()
		{
			InitializeComponent ();
		}
	}
}
