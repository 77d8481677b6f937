/*
 * Shows only as many XAML station cells as the view model's StationCount. The constructor moves
 * the declared cells into a private list and empties the section, and each appearance refills it
 * from that list.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using XamarinUniversity.Infrastructure;

namespace NodeV2.Views.Dashboard {
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RunPage : global::NodeV2.Views.UserControls.BusyContentPage, NodeV2.ViewModels.Infrastructure.IViewFor<NodeV2.ViewModels.Dashboard.RunPageViewModel> {
        
        private NodeV2.ViewModels.Dashboard.RunPageViewModel vm;

        private List<Cell> StationCells { get; set; }

        public RunPage()
		{
            StationCells = new List<Cell>();

            InitializeComponent ();
            
            // Must follow InitializeComponent, because StationsSection holds its cells only once
            // the XAML is loaded.
            StationCells.AddRange(StationsSection.AsEnumerable());

            StationsSection.Clear();
		}

        public NodeV2.ViewModels.Dashboard.RunPageViewModel ViewModel {
            get {
                return vm;
            }
            set {
                vm = value;
                this.BindingContext = vm;
            }
        }

        protected override void OnAppearing()
        {
            Device.BeginInvokeOnMainThread(Initialize);
        }

        public void Initialize()
        {
            StationsSection.Clear();
            // ViewModel must be set first. Clearing first keeps repeated appearances from
            // duplicating cells. With 5 cells, a count of 3 shows the first three, 8 shows all
            // five, and 0 shows none.
            StationsSection.AddRange(StationCells.Take(ViewModel.StationCount));
        }
    }
}
