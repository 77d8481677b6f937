/*
 * A Xamarin.Forms header bar that shows a title, a row of icons and a back arrow. Its three
 * bindable properties push values into named XAML elements through their change callbacks: the
 * icon collection fills the layout, the title sets the label, and the page decides whether the
 * arrow is visible. Tapping the arrow walks up the parent chain to the nearest Page and pops it
 * without animation. On iOS the constructor moves the bar below the status bar.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodeV2.Views.CustomControls;
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvgIconToolbar : ContentView
    {
        #region Dependency Property Declaration
        /// <summary>
        /// The callback runs only when a different collection is assigned, so items added to or
        /// removed from the same collection later are not reflected in the layout.
        /// </summary>
        public static readonly BindableProperty SvgIconsListProperty = BindableProperty.Create(
        propertyName: "SvgIconList",
        returnType: typeof(ObservableCollection<SvgIcon>),
        declaringType: typeof(SvgIconToolbar),
        defaultValue: null,
        propertyChanged: OnSvgIconsListChanged,
        defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ToolbarTitleProperty = BindableProperty.Create(
        propertyName: "ToolbarTitle",
        returnType: typeof(string),
        declaringType: typeof(SvgIconToolbar),
        defaultValue: null,
        propertyChanged: OnToolbarTitleChanged,
        defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty NavigatorProperty = BindableProperty.Create(
        propertyName: "Navigator",
        returnType: typeof(Page),
        declaringType: typeof(SvgIconToolbar),
        defaultValue: null,
        propertyChanged: OnNavigatorChanged,
        defaultBindingMode: BindingMode.OneWay);
        #endregion

        #region Control Binding
        public ObservableCollection<SvgIcon> SvgIconList
        {
            set => SetValue(SvgIconsListProperty, value);
            get => (ObservableCollection<SvgIcon>)GetValue(SvgIconsListProperty);
        }
        static void OnSvgIconsListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Assigning null leaves the icons already in the layout in place.
            if (newValue != null)
            {
                SvgIconToolbar svgIconToolbar = (SvgIconToolbar)bindable;
                ObservableCollection<SvgIcon> list = (ObservableCollection<SvgIcon>)newValue;
                // Clearing first stops icons from an earlier collection from piling up when the
                // collection is replaced.
                svgIconToolbar.SvgIconsLayout.Children.Clear();
                foreach (SvgIcon svgIcon in list)
                {
                    svgIconToolbar.SvgIconsLayout.Children.Add(svgIcon);
                }
            }
        }
        public string ToolbarTitle
        {
            set => SetValue(ToolbarTitleProperty, value);
            get => (string)GetValue(ToolbarTitleProperty);
        }
        static void OnToolbarTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != newValue)
            {
                ((SvgIconToolbar)bindable).ToolbarTitleLabel.Text = (string)newValue;
            }
        }
        public Xamarin.Forms.Page Navigator
        {
            set => SetValue(NavigatorProperty, value);
            get => (Xamarin.Forms.Page)(GetValue(NavigatorProperty));
        }
        static void OnNavigatorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != newValue)
            {
                SvgIconToolbar svgIconToolbar = (SvgIconToolbar)bindable;
                svgIconToolbar.Navigator = (Xamarin.Forms.Page)newValue;

                // The arrow shows only when a page is set and its stack holds at least one page.
                // The check runs once, on assignment, so later pushes or pops do not change it.
                svgIconToolbar.BackArrowIcon.IsVisible = svgIconToolbar.Navigator != null && svgIconToolbar.Navigator.Navigation.NavigationStack.Count > 0;
            }
        }
        #endregion

        public SvgIconToolbar()
        {
            InitializeComponent();
            // Requires the current application to be App and its resolver to supply
            // IDeviceInfoService; otherwise construction throws.
            var deviceInfoService = (Xamarin.Forms.Application.Current as App).Resolver.Resolve<IDeviceInfoService>();
            // Applied only on iOS, where the top margin equals the status bar height so content
            // starts below it.
            var margin = new Thickness(0, deviceInfoService.StatusBarHeight, 0, 0);
            if (Device.RuntimePlatform == Device.iOS)
                Margin = margin;
        }

        void TapGestureRecognizer_BackArrowTapped(object sender, EventArgs e)
        {
            // Navigation comes from the enclosing page in the visual tree, not from the Navigator
            // property.
            INavigation navigation = FindNavigation() as Xamarin.Forms.INavigation;
            if (navigation != null && navigation.NavigationStack.Count > 0)
            {
                // Pops on the main thread with animation turned off.
                Device.BeginInvokeOnMainThread(async () => await navigation?.PopAsync(false));
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // With no width limit, the bar takes the full screen width in device-independent
            // units: for example, 1080 pixels at density 3 gives 360. Height is always
            // HeightRequest.
            if (widthConstraint == Double.PositiveInfinity)
            {
                return new SizeRequest(
                    new Size(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density, HeightRequest));
            }

            return new SizeRequest(new Size(widthConstraint, HeightRequest));
        }

        private Xamarin.Forms.INavigation FindNavigation()
        {
            Page page = FindParent<Page>(this.Parent) as Page;
            return page?.Navigation;
        }

        /// <summary>
        /// Walks up recursively and returns the first ancestor that is a T, or null after passing
        /// the root.
        /// </summary>
        private T FindParent<T>(Element parent) where T : class
        {
            if (parent == null)
            {
                return null;
            }

            T typedParent = parent as T;
            if (typedParent != null)
            {
                return typedParent;
            }

            return FindParent<T>(parent.Parent);
        }
    }
}
