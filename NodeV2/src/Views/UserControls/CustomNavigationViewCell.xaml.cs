/*
 * A list cell for navigation menus that exposes three bindable properties and copies each new
 * value onto an element built from its XAML: Text goes to label, IsVisible to Layout, and
 * SettingStateText to SettingLabel. Each change callback casts the bindable to this cell and
 * writes straight to those elements.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavigationViewCell : Views.CustomControls.ActivatingViewCell
    {
        public CustomNavigationViewCell()
        {
            // This builds label, Layout and SettingLabel, which every change callback
            // dereferences.
            InitializeComponent();
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Views.CustomControls.ActivatingViewCell), default(string), BindingMode.OneWay, null, OnTextChanged, null, null, null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A null value clears the label, because the conditional ToString yields null.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((CustomNavigationViewCell)bindable).label.Text = newvalue?.ToString();
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(Views.CustomControls.ActivatingViewCell), true, BindingMode.OneWay, null, OnIsVisibleChanged, null, null, null);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Only a boxed true shows the layout. False, null or a non-bool value hides it.
        /// </summary>
        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((CustomNavigationViewCell)bindable).Layout.IsVisible = newvalue is bool visible && visible;
        }


        public static readonly BindableProperty SettingStateTextProperty = BindableProperty.Create("SettingStateText", typeof(string), typeof(Views.CustomControls.ActivatingViewCell), default(string), BindingMode.OneWay, null, OnSettingStateTextChanged, null, null, null);

        public string SettingStateText
        {
            get { return (string)GetValue(SettingStateTextProperty); }
            set { SetValue(SettingStateTextProperty, value); }
        }

        private static void OnSettingStateTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value is ignored, so SettingLabel keeps its last non-null text, unlike Text,
            // where null clears the label.
            if (newValue == null) return;
            ((CustomNavigationViewCell)bindable).SettingLabel.Text = newValue?.ToString();
        }
    }
}
