/*
 * Code-behind for an alerts page that hides its navigation bar and uses whatever view model is
 * assigned as its binding context.
 */
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;
using NodeV2.Views.CustomControls;

namespace NodeV2.Views.Connect
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AlertsPage : BusyContentPage, IViewFor<AlertsPageViewModel>
  {
    private AlertsPageViewModel _vm;

    public AlertsPageViewModel ViewModel
    {
      get => _vm;
      set
      {
        _vm = value;
        // XAML bindings resolve against the view model only once this assignment runs, and
        // assigning null clears them.
        BindingContext = _vm;
      }
    }

    public AlertsPage()
    {
      SetValue(NavigationPage.HasNavigationBarProperty, false);
      InitializeComponent();
    }
  }
}
