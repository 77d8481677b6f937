/*
 * A settings page whose compiled XAML layout is built in the constructor; assigning its view model
 * also makes it the binding context, so the XAML bindings resolve against that view model.
 */
using System.Diagnostics;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings {
#pragma warning disable CS1591

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BusyContentPage, ViewModels.Infrastructure.IViewFor<SettingsPageViewModel> {

        private SettingsPageViewModel _vm;

        public SettingsPage () {
            // The hash code tells separate page instances apart in the trace output.
            Trace.WriteLine ($"### SettingsPage {GetHashCode ()}");
            InitializeComponent ();
        }

        public SettingsPageViewModel ViewModel {
            get { return _vm; }

            set {
                _vm = value;
                // Replacing the binding context makes the page's bindings resolve against the new
                // view model.
                BindingContext = _vm;
            }
        }

    }
#pragma warning restore CS1591
}
