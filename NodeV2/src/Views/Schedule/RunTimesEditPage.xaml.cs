/*
 * Code-behind for a compiled XAML page that keeps its view model and makes it the binding context
 * for the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Schedule;
using NodeV2.Views.UserControls;

namespace NodeV2.Views.Schedule
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunTimesEditPage : BusyContentPage, IViewFor<RunTimesEditPageViewModel>
    {
        #region Private Members

        private RunTimesEditPageViewModel vm;

        #endregion

        #region Public Properties

        public RunTimesEditPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // Each assignment re-targets the page's bindings to the new view model.
                BindingContext = vm;
            }
        }

        #endregion

        #region Public Methods

        public RunTimesEditPage()
        {
            // Builds the XAML-declared controls; their bindings have no source until ViewModel is
            // set.
            InitializeComponent();
        }

        #endregion
    }
}
