/*
 * Xamarin.Forms code-behind page that traces each construction and exposes a typed view model,
 * which also becomes the page's binding source.
 */
using System.Diagnostics;
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Trace_ = System.Diagnostics.Trace;

namespace NodeV2.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MorePage : NodeV2.Views.UserControls.BusyContentPage, IViewFor<MorePageViewModel>
    {
        public MorePage()
        {
            // The hash code lets separate page instances be told apart in trace output.
            Trace_.WriteLine(string.Format("MorePage {0}", GetHashCode()));
            InitializeComponent();
        }

        MorePageViewModel _vm;
        public MorePageViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                _vm = value;
                // Keeps XAML bindings resolving against the same object the property returns;
                // assigning null clears both.
                BindingContext = _vm;
            }
        }
    }
}
