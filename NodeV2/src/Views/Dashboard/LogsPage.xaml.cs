/*
 * Page code-behind that hides its navigation bar and, whenever ViewModel is assigned, makes that
 * view model the page's binding context, so bindings in the compiled XAML resolve against it.
 */
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.Views.UserControls;
using CC = NodeV2.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : BusyContentPage, IViewFor<LogsPageViewModel>
    {
        #region << Constructors >>
        LogsPageViewModel vm;

        public LogsPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
        #endregion

        #region << Public Properties >>
        public LogsPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // Storing vm alone would leave the bindings unchanged; setting BindingContext is
                // what makes them re-evaluate against the new view model.
                BindingContext = vm;
            }
        }
        #endregion
    }
}
