/*
 * Xamarin.Forms page whose view model is set through the ViewModel property, which also makes it
 * the binding context so the page's XAML bindings resolve against it.
 */
using NodeV2.ViewModels.More;
using NodeV2.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeaturesPage : ContentPage, IViewFor<FeaturesPageViewModel>
    {
        private FeaturesPageViewModel vm;

        public FeaturesPage()
        {
            InitializeComponent();
        }

        public FeaturesPageViewModel ViewModel
        {
            get => vm;
            set
            {
                vm = value;
                // A null value clears the binding context as well.
                BindingContext = vm;
            }
        }
    }
}
