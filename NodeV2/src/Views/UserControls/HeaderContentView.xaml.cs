/*
 * A Xamarin.Forms header control whose bindable properties push their values into named child
 * elements from its XAML. Command properties become tap recognizers on two grids, and heading
 * strings become label text. Image properties send their resource id to either an icon button or
 * an SVG button, chosen by a ".svg" suffix, and set IsLeftIcon or IsRightIcon to match.
 * SignalLevel, BatteryLevel and BatteryPercentage have no change callbacks and only store values.
 * The callbacks write to children that InitializeComponent creates, so the constructor must run it
 * before any property is set.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.UserControls
{
    #pragma warning disable CS1591
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderContentView : ContentView
    {
        /// <summary>
        /// Defaults to null, so the change callback runs only once a different command is assigned,
        /// never for the initial default.
        /// </summary>
        public static readonly BindableProperty LeftButtonCommandProperty =
            BindableProperty.Create(nameof(LeftButtonCommand), typeof(ICommand), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnLeftButtonPropertyChanged);

        public static readonly BindableProperty RightButtonCommandProperty =
            BindableProperty.Create(nameof(RightButtonCommand), typeof(ICommand), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnRightButtonPropertyChanged);

        public static readonly BindableProperty HeadingProperty =
            BindableProperty.Create(nameof(Heading), typeof(string), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnHeadingPropertyChanged);

        public static readonly BindableProperty SubHeadingProperty =
            BindableProperty.Create(nameof(SubHeading), typeof(string), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnSubHeadingPropertyChanged);

        /// <summary>
        /// Stored as an int with default 0 even though the public SignalLevel wrapper exposes a
        /// string.
        /// </summary>
        public static readonly BindableProperty SignalLevelProperty =
            BindableProperty.Create(nameof(SignalLevel), typeof(int), typeof(HeaderContentView), (int)0, BindingMode.OneWay);

        public static readonly BindableProperty RightImageProperty =
            BindableProperty.Create(nameof(RightImage), typeof(string), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnRightImagePropertyChanged);

        /// <summary>
        /// Normally written by OnRightImagePropertyChanged rather than by callers; defaults to
        /// false until a right image is assigned.
        /// </summary>
        public static readonly BindableProperty IsRightIconProperty=
            BindableProperty.Create(nameof(IsRightIcon), typeof(bool), typeof(HeaderContentView), false, BindingMode.OneWay);

        public static readonly BindableProperty LeftImageProperty =
            BindableProperty.Create(nameof(LeftImage), typeof(string), typeof(HeaderContentView), null, BindingMode.OneWay, null, OnLeftImagePropertyChanged);

        public static readonly BindableProperty IsLeftIconProperty =
            BindableProperty.Create(nameof(IsLeftIcon), typeof(bool), typeof(HeaderContentView), false, BindingMode.OneWay);

        public static readonly BindableProperty BatteryLevelProperty =
            BindableProperty.Create(nameof(BatteryLevel), typeof(int), typeof(HeaderContentView), (int)0, BindingMode.OneWay);

        public static readonly BindableProperty BatteryPercentageProperty =
            BindableProperty.Create(nameof(BatteryPercentage), typeof(string), typeof(HeaderContentView), null, BindingMode.OneWay);

        public HeaderContentView()
        {
            // Creates the named children (grids, labels, image buttons) that every change callback
            // below dereferences.
            InitializeComponent();
        }

        public ICommand LeftButtonCommand
        {
            get { return (ICommand)GetValue(LeftButtonCommandProperty); }
            set { SetValue(LeftButtonCommandProperty, value); }
        }

        private static void OnLeftButtonPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            // Clearing first keeps exactly one tap recognizer on the grid, so reassigning the
            // command replaces the old one instead of letting both fire. A null command still adds
            // a recognizer, just with no command.
            headerContentView.rightLeftGrid.GestureRecognizers.Clear();
            headerContentView.rightLeftGrid.GestureRecognizers.Add(new TapGestureRecognizer { Command = (ICommand)newvalue });
        }

        public ICommand RightButtonCommand
        {
            get { return (ICommand)GetValue(RightButtonCommandProperty); }
            set { SetValue(RightButtonCommandProperty, value); }
        }

        private static void OnRightButtonPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            // Same single-recognizer replacement as the left command, applied to rightRightGrid.
            headerContentView.rightRightGrid.GestureRecognizers.Clear();
            headerContentView.rightRightGrid.GestureRecognizers.Add(new TapGestureRecognizer { Command = (ICommand)newvalue });
        }

        public string Heading
        {
            get { return (string)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        private static void OnHeadingPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            // A null heading clears the label text instead of throwing.
            headerContentView.headingLabel.Text = newvalue?.ToString();
        }

        public string SubHeading
        {
            get { return (string)GetValue(SubHeadingProperty); }
            set { SetValue(SubHeadingProperty, value); }
        }

        private static void OnSubHeadingPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            headerContentView.subheadingLabel.Text = newvalue?.ToString();
        }

        /// <summary>
        /// Converts between the stored int and a string: setting "3" stores 3 and the getter
        /// returns "3". int.Parse throws on null or non-numeric text, so the value must be a valid
        /// integer string.
        /// </summary>
        public string SignalLevel
        {
            get { return ((int)GetValue(SignalLevelProperty)).ToString(); }
            set { SetValue(SignalLevelProperty, int.Parse(value)); }
        }

        public string RightImage
        {
            get { return (string)GetValue(RightImageProperty); }
            set { SetValue(RightImageProperty, value); }
        }

        private static void OnRightImagePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            var rightImage = (string)newvalue;
            // Anything other than a non-null name ending in ".svg" counts as an icon. For example,
            // "logo.svg" gives false and goes to the SVG button, "back.png" gives true, and null
            // also gives true, so the icon button's ResourceId is set to null. The suffix check is
            // case-sensitive.
            headerContentView.IsRightIcon = rightImage?.EndsWith(".svg") != true;
            // Only one of the two buttons receives the new id; the other keeps whatever it was
            // last given.
            if (headerContentView.IsRightIcon)
                headerContentView.rightRightIconImageButton.ResourceId = rightImage;
            else
                headerContentView.rightRightSvgImageButton.ResourceId = rightImage;
        }

        public bool IsRightIcon
        {
            get { return (bool)GetValue(IsRightIconProperty); }
            set { SetValue(IsRightIconProperty, value); }
        }

        public string LeftImage
        {
            get { return (string)GetValue(LeftImageProperty); }
            set { SetValue(LeftImageProperty, value); }
        }

        private static void OnLeftImagePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var headerContentView = (HeaderContentView)bindable;
            var leftImage = (string)newvalue;
            // Same suffix rule as the right image: a null or non-".svg" name marks the left side
            // as an icon.
            headerContentView.IsLeftIcon = leftImage?.EndsWith(".svg") != true;
            // The left image is written to the rightLeft icon and SVG buttons, the same pair sized
            // in WriteOutSizes.
            if (headerContentView.IsLeftIcon)
                headerContentView.rightLeftIconImageButton.ResourceId = leftImage;
            else
                headerContentView.rightLeftSvgImageButton.ResourceId = leftImage;
        }

        public bool IsLeftIcon
        {
            get { return (bool)GetValue(IsLeftIconProperty); }
            set { SetValue(IsLeftIconProperty, value); }
        }

        public int BatteryLevel
        {
            get { return (int)GetValue(BatteryLevelProperty); }
            set { SetValue(BatteryLevelProperty, value); }
        }

        public string BatteryPercentage
        {
            get { return (string)GetValue(BatteryPercentageProperty); }
            set { SetValue(BatteryPercentageProperty, value); }
        }

        /// <summary>
        /// Adds nothing beyond the base layout pass; it is an override point only.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling member, so each trace line is tagged
        /// with where it was called. Before the first layout pass, Xamarin.Forms reports Width and
        /// Height as -1.
        /// </summary>
        public void WriteOutSizes([CallerMemberName] string methodName = null)
        {
            Trace.WriteLine($"### {methodName} leftLeftSvgImageButton({leftLeftSvgImageButton.Width}x{leftLeftSvgImageButton.Height})");
            Trace.WriteLine($"### {methodName} leftRightSvgImageButton ({leftRightSvgImageButton.Width}x{leftRightSvgImageButton.Height})");
            Trace.WriteLine($"### {methodName} rightLeftIconImageButton ({rightLeftIconImageButton.Width}x{rightLeftIconImageButton.Height})");
            Trace.WriteLine($"### {methodName} rightLeftSvgImageButton ({rightLeftSvgImageButton.Width}x{rightLeftSvgImageButton.Height})");
            Trace.WriteLine($"### {methodName} rightRightIconImageButton ({rightRightIconImageButton.Width}x{rightRightIconImageButton.Height})");
            Trace.WriteLine($"### {methodName} rightRightSvgImageButton ({rightRightSvgImageButton.Width}x{rightRightSvgImageButton.Height})");
        }
    }
}
