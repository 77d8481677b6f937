/*
 * Page code-behind that loads its compiled XAML and exposes a typed view model; assigning
 * ViewModel also sets BindingContext, so the page's XAML bindings read from that object.
 */
using ViewModels = NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramNameEditPage : UserControls.BusyContentPage, IViewFor<ViewModels.Settings.ProgramNameEditPageViewModel>
    {
        private ViewModels.Settings.ProgramNameEditPageViewModel vm;
        public ProgramNameEditPage()
        {
            InitializeComponent();
        }
        public ViewModels.Settings.ProgramNameEditPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // Assigning null here also clears BindingContext along with the stored field.
                BindingContext = vm;
            }
        }
    }
}
