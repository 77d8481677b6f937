/*
 * Hosts a Xamarin.Forms page without a navigation bar; assigning a view model also sets the
 * binding context and gives the model a callback that scrolls the devices list to a given item.
 */
using NodeV2.Utilities;
using NodeV2.ViewModels.Connect;
using NodeV2.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Connect
{
    public partial class ConnectPage : ContentPage, NodeV2.ViewModels.Infrastructure.IViewFor<ConnectPageViewModel>
    {
        NodeV2.ViewModels.Connect.ConnectPageViewModel vm;

        public ConnectPage()
        {
            // Logs the instance hash so separate page instances can be told apart in the trace
            // output.
            System.Diagnostics.Trace.WriteLine($"ConnectPage {this.GetHashCode()}");
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        public ConnectPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                BindingContext = vm;

                if (vm != null)
                {
                    // Lets the view model request scrolling without holding a reference to the
                    // list view.
                    vm.ScrollTo = (peripheralViewModel) =>
                    {
                        // MakeVisible scrolls only as far as needed, and the false argument turns
                        // off the animation.
                        devicesListView.ScrollTo(peripheralViewModel, Xamarin.Forms.ScrollToPosition.MakeVisible, false);
                    };
                }
            }
        }
    }
}
