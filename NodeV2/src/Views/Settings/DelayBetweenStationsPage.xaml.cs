/*
 * Code-behind for a Xamarin.Forms settings page that loads its compiled XAML when constructed and
 * exposes a typed view model, which also becomes the page's binding context.
 */
namespace NodeV2.Views.Settings
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using NodeV2.ViewModels.Infrastructure;
    using NodeV2.Views.UserControls;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DelayBetweenStationsPage : BusyContentPage, IViewFor<ViewModels.Settings.DelayBetweenStationsPageViewModel>
    {
        private ViewModels.Settings.DelayBetweenStationsPageViewModel vm;

        public DelayBetweenStationsPage()
        {
            InitializeComponent();
        }

        public new ViewModels.Settings.DelayBetweenStationsPageViewModel ViewModel
        {
            get => vm;
            // Storing the field and setting BindingContext together keeps the getter and the XAML
            // bindings on the same view model.
            set { vm = value; BindingContext = vm; }
        }
    }
}
