/*
 * Shows a status overlay whose visibility and icon follow an integer state code, with a bindable
 * text shown in an inner label. Both bindable properties are two-way, and their change callbacks
 * push each new value straight into the named XAML elements.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationStateOverlay : ContentView
    {
        /// <summary>
        /// The callback runs only when the value changes, so until a code is set, the grid keeps
        /// whatever visibility the XAML gives it.
        /// </summary>
        public static readonly BindableProperty StationStateCodeProperty = BindableProperty.Create(nameof(StationStateCode), typeof(int), typeof(StationStateOverlay), 0, BindingMode.TwoWay, propertyChanged: OnStationCodeChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(StationStateOverlay), default(string), BindingMode.TwoWay, propertyChanged: OnTextChanged);
        public StationStateOverlay()
        {
            InitializeComponent();
        }
        public int StationStateCode
        {
            get { return (int)GetValue(StationStateCodeProperty); }
            set { SetValue(StationStateCodeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnStationCodeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StationStateOverlay)bindable;
            control.SetIconStyle((int)newValue);
        }

        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (StationStateOverlay)bindable;
            // A null text clears the label instead of throwing.
            control.Label.Text = newvalue?.ToString();
        }

        private void SetIconStyle(int value)
        {
            // Only code 2 shows the grid, with the auto status icon; any other code, such as 0 or
            // 3, hides the grid and leaves the icon resource as it was.
            switch (value)
            {
                case 2:
                    OverlayIcon.ResourceId = "NodeV2.Resources.Drawable.ic_status_auto.svg";
                    Grid.IsVisible = true;
                    break;
                default:
                    Grid.IsVisible = false;
                    break;
            }
        }
    }
}
