/*
 * A Xamarin.Forms page whose XAML bindings read from the view model that is assigned through the
 * IViewFor property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using NodeV2.ViewModels.Settings;
using NodeV2.ViewModels.Infrastructure;

namespace NodeV2.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage, IViewFor<MapPageViewModel>
    {
        MapPageViewModel vm;
        public MapPage()
        {
            InitializeComponent();
        }

        //IViewFor extension point
        public MapPageViewModel ViewModel { 
            get => vm;
            set 
            {
                vm = value;
                // The page's bindings that have no source of their own now read from this view
                // model. Assigning null leaves them with nothing to bind to.
                this.BindingContext = vm;
            }
        }


    }
}
