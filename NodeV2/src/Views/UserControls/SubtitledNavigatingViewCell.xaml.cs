/*
 * Displays a list cell whose labels are set from bindable properties and which can switch between
 * a single main label and a stack holding a title and a subtitle. Each property's change callback
 * copies the new value straight onto a named element from the compiled XAML, so bindings take
 * effect without any XAML bindings to the cell itself. After any text change the cell's size is
 * recomputed, so rows can grow or shrink with their content. ShowSubtitle picks which of the two
 * layouts is visible, and IsVisible hides or shows the inner layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.CustomControls;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubtitledNavigatingViewCell : ActivatingViewCell
    {
        /// <summary>
        /// Every property here only flows from source to cell (OneWay), and its change callback
        /// does the UI update rather than a XAML binding.
        /// </summary>
        public static readonly BindableProperty MainTextProperty =
            BindableProperty.Create(
                "MainText",
                typeof(string),
                typeof(ActivatingViewCell),
                null,
                BindingMode.OneWay,
                null,
                OnMainTextChanged);

        public static readonly BindableProperty MainTitleTextProperty =
            BindableProperty.Create(
                "MainTitleText",
                typeof(string),
                typeof(ActivatingViewCell),
                null,
                BindingMode.OneWay,
                null,
                OnMainTitleTextChanged);

        public static readonly BindableProperty SubtitleTextProperty =
            BindableProperty.Create(
                "SubtitleText",
                typeof(string),
                typeof(ActivatingViewCell),
                null,
                BindingMode.OneWay,
                null,
                OnSubtitleTextChanged);

        /// <summary>
        /// Defaults to true. Xamarin.Forms does not call the change callback for a default value,
        /// so the starting visibility is whatever the XAML gives Layout.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
        BindableProperty.Create(
            "IsVisible",
            typeof(bool),
            typeof(ActivatingViewCell),
            true,
            BindingMode.OneWay,
            null,
            OnIsVisibleChanged);

        /// <summary>
        /// Defaults to false without running OnShowSubtitleChanged, so the XAML alone decides which
        /// label set shows until a value is assigned.
        /// </summary>
        public static readonly BindableProperty ShowSubtitleProperty =
            BindableProperty.Create(
                "ShowSubtitle",
                typeof(bool),
                typeof(ActivatingViewCell),
                false,
                BindingMode.OneWay,
                null,
                OnShowSubtitleChanged);

        public SubtitledNavigatingViewCell()
        {
            // Builds the named elements MainLabel, MainTitleLabel, SubtitleLabel, SubtitleStack
            // and Layout that the change callbacks write to.
            InitializeComponent();
        }

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        public string MainTitleText
        {
            get { return (string)GetValue(MainTitleTextProperty); }
            set { SetValue(MainTitleTextProperty, value); }
        }

        public string SubtitleText
        {
            get { return (string)GetValue(SubtitleTextProperty); }
            set { SetValue(SubtitleTextProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public bool ShowSubtitle
        {
            get { return (bool)GetValue(ShowSubtitleProperty); }
            set { SetValue(ShowSubtitleProperty, value); }
        }

        private static void OnMainTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SubtitledNavigatingViewCell;
            // A null value clears the label text instead of failing on ToString.
            control.MainLabel.Text = (newValue != null) ? newValue.ToString() : null;
            // Re-measures the cell, because new text may wrap to a different number of lines and
            // change the row height.
            control.ForceUpdateSize();
        }

        private static void OnMainTitleTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SubtitledNavigatingViewCell;
            control.MainTitleLabel.Text = (newValue != null) ? newValue.ToString() : null;
            control.ForceUpdateSize();
        }

        private static void OnSubtitleTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SubtitledNavigatingViewCell;
            if (newValue == null) return;
            var value = newValue.ToString();
            control.SubtitleLabel.Text = value;
            control.ForceUpdateSize();
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SubtitledNavigatingViewCell;
            // Hides the inner layout rather than the cell itself, so the row may still take up
            // space in its list.
            control.Layout.IsVisible = (bool)newValue;
        }

        private static void OnShowSubtitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SubtitledNavigatingViewCell;
            var value = (bool)newValue;
            // The two layouts are mutually exclusive: true hides MainLabel and shows
            // SubtitleStack, and false does the reverse.
            control.MainLabel.IsVisible = !value;
            control.SubtitleStack.IsVisible = value;
        }
    }
}
