/*
 * Code-behind for a compiled XAML page that hides its navigation bar and binds its markup to the
 * FirmwareDownloadsViewModel assigned through ViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.More;

namespace NodeV2.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareDownloadsPage : IViewFor<FirmwareDownloadsViewModel>
    {
        #region - Fields -
        FirmwareDownloadsViewModel vm;
        #endregion

        #region - Constructor -
        public FirmwareDownloadsPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }
        #endregion

        #region - Properties -
        public FirmwareDownloadsViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Setting ViewModel also replaces the binding context, so XAML bindings resolve
                // against whatever was last assigned, including null.
                BindingContext = vm;
            }
        }
        #endregion
    }
}
