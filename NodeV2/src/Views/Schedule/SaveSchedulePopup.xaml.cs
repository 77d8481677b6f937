/*
 * Popup page that takes a SaveSchedulePopupViewModel through IViewFor and makes it the binding
 * context for its XAML.
 */
using NodeV2.Utilities;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveSchedulePopup : PopupPage, IViewFor<SaveSchedulePopupViewModel>        
    {
        private SaveSchedulePopupViewModel vm;
        public SaveSchedulePopup()
        {
            InitializeComponent();
        }

        public SaveSchedulePopupViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // XAML bindings resolve against whatever view model is assigned here.
                BindingContext = vm;
            }
        }

        /// <summary>
        /// The body is empty, so base.OnAppearing is not called when the popup appears.
        /// </summary>
        protected override void OnAppearing() { }
    }
}
