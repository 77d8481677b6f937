/*
 * Hosts a XAML page that binds to whatever view model is assigned through ViewModel and stops the
 * hardware back button from leaving it.
 */
namespace NodeV2.Views.Settings {
    /// <summary>
    /// FactoryResetPage
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FactoryResetPage : NodeV2.Views.UserControls.BusyContentPage, NodeV2.ViewModels.Infrastructure.IViewFor<NodeV2.ViewModels.Settings.FactoryResetPageViewModel> {
        
        private NodeV2.ViewModels.Settings.FactoryResetPageViewModel _vm;
        
        public FactoryResetPage() {
            this.InitializeComponent();
        }
        
        public NodeV2.ViewModels.Settings.FactoryResetPageViewModel ViewModel {
            get {
                return this._vm;
            }
            set {
                this._vm = value;
                // Pointing BindingContext at the same object lets the XAML bindings resolve
                // against the new view model, so the page rebinds each time ViewModel is set.
                this.BindingContext = this._vm;
            }
        }
        
        /// <summary>
        /// In Xamarin.Forms, returning true marks the press as handled, so the page is not popped
        /// from navigation.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            // Disable back button
            return true;
        }
    }
}
