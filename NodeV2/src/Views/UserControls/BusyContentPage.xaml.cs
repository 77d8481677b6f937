/*
 * Routes the page's XAML child content into MainContent and passes the page's binding context on
 * to that content each time the context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [ContentProperty(nameof(MainContent))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusyContentPage : ContentPage
    {
        public static readonly BindableProperty MainContentProperty =
            BindableProperty.Create(
                propertyName: nameof(MainContent),
                returnType: typeof(View),
                declaringType: typeof(BusyContentPage),
                defaultBindingMode: BindingMode.OneWay);

        public BusyContentPage() => InitializeComponent();

        public View MainContent
        {
            get => (View)GetValue(MainContentProperty);
            set => SetValue(MainContentProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // MainContent has no default value, so it is null until set.
            if (MainContent is null)
                return;

            // This runs only when the context changes, so replacing MainContent later does not
            // pass the context on.
            SetInheritedBindingContext(MainContent, BindingContext);
        }
    }
}
