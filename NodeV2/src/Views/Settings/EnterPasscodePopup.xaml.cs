/*
 * Popup page for passcode entry: whoever assigns ViewModel also sets the page's binding context,
 * so the XAML bindings follow that view model, and each time the popup appears it puts keyboard
 * focus on the entry inside PasscodeEntry.
 */
using NodeV2.Helpers;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.CustomControls;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    // 'https://github.com/rotorgames/Rg.Plugins.Popup' requirement

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterPasscodePopup : Rg.Plugins.Popup.Pages.PopupPage, IViewFor<EnterPasscodePopupViewModel>
    {
        public EnterPasscodePopup()
        {
            InitializeComponent();
        }
        EnterPasscodePopupViewModel vm;
        public EnterPasscodePopupViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // Binding follows every assignment, so a replaced view model takes over the
                // bindings at once.
                BindingContext = vm;
            }
        }

        /// <summary>
        /// If no CbEntry child comes back, or it isn't an Entry, the null-conditional call skips
        /// focusing without throwing.
        /// </summary>
        protected override void OnAppearing()
        {
            (PasscodeEntry.GetChildElement(typeof(CbEntry)) as Entry)?.Focus();                               // Grab focus ready to type in passcode when popup is called
        }
    }
}
