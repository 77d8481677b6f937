using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Settings
{
    /// <summary>
    /// Clik Delay Page -- page for users to choose the rain sensor
    /// clik delay time from a list and save it.
    /// </summary> 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClikDelayPage : UserControls.BusyContentPage, IViewFor<ClikDelayPageViewModel>
    {
        ClikDelayPageViewModel vm = null;
        public ClikDelayPage()
        {
            InitializeComponent();
            
        }
        public ClikDelayPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // The XAML bindings resolve against this, so set ViewModel before the page
                // appears.
                BindingContext = vm;
            }
        }

        // Keep track of the highlighted cell
        ViewCell lastCell = null;
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            // If the last cell is highlighted, remove the highlight
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }

            // Only the tapped ViewCell's View changes colour, so the highlight follows taps and
            // not SelectedItem; a selection set from the view model stays unhighlighted.
            ViewCell cell = (sender as ViewCell);

            if (cell.View != null)
            {
                // Unboxing cast: the SecondaryColor resource must hold a Color, or this throws.
                cell.View.BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"];
                // Remembered only when a view was coloured, so the next tap clears exactly this
                // one.
                lastCell = cell;
            }
        }

    }
}
