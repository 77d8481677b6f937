/*
 * A round controller view whose size, picture and edit mode are driven by bindable properties. The
 * constructor hides the button grid, makes the icon button transparent and shows a bundled
 * controller image. ControllerImage later swaps that picture, and falls back to the bundled one
 * when set to null. Setting Diameter resizes the named child elements and recomputes Radius, which
 * becomes the corner radius of both buttons so they render as circles. IsEditPicture chooses which
 * of the two buttons is shown.
 */
using NodeV2.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace NodeV2.Views.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControllerCircle
    {
        public ControllerCircle()
        {
            InitializeComponent();
            ButtonGrid.IsVisible = false;
            IconButton.BackgroundColor = Color.Transparent;
            CircleImage.IsVisible = true;
            // This is the same resource that ControllerImageChanged restores on null, so the
            // default and cleared states look alike.
            CircleImage.Source = ImageSource.FromResource("NodeV2.Resources.Drawable.node-bt-controller.png");
        }

        #region controllerimage
        public static readonly BindableProperty ControllerImageProperty =
         BindableProperty.Create("ControllerImage", typeof(ImageSource), typeof(ControllerCircle), null,
        BindingMode.OneWay, null, ControllerImageChanged);
        private static void ControllerImageChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ControllerCircle view = (ControllerCircle)bindable;
            // Clearing the binding restores the default picture instead of leaving the previous
            // one on screen.
            if (newvalue == null)
            {
                view.CircleImage.Source = ImageSource.FromResource("NodeV2.Resources.Drawable.node-bt-controller.png");
            }
            else { view.CircleImage.Source = (ImageSource)newvalue; }
        }
        public ImageSource ControllerImage
        {
            get { return (ImageSource)GetValue(ControllerImageProperty); }
            set { SetValue(ControllerImageProperty, value); }
        }
        #endregion

        #region diameter
        public static readonly BindableProperty DiameterProperty =
     BindableProperty.Create("Diameter", typeof(double), typeof(ControllerCircle), null,
            BindingMode.OneWay, null, DiameterChanged);
        private static void DiameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ControllerCircle view = (ControllerCircle)bindable;
            var newValue1 = (double)newValue;
            // The cast applies before the division, so the fraction is dropped and the halving is
            // integer division: a diameter of 75.8 gives 75 / 2 = 37.
            view.Radius = (int)newValue1 / 2;
            view.ControllerCircleControl.WidthRequest = newValue1;
            // Only the grid's width follows the diameter; its height is left to layout.
            view.Grid.WidthRequest = newValue1;
            view.Button.HeightRequest = newValue1;
            view.Button.WidthRequest = newValue1;
            // A corner radius of half the size turns the square button into a circle; IconButton
            // below gets the same value.
            view.Button.CornerRadius = view.Radius;
            view.CircleImage.HeightRequest = newValue1;
            view.CircleImage.WidthRequest = newValue1;
            view.IconButton.HeightRequest = newValue1;
            view.IconButton.WidthRequest = newValue1;
            view.IconButton.CornerRadius = view.Radius;
        }
        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }
        #endregion

        #region radius
        /// <summary>
        /// Radius has no change callback, so setting it directly does not reshape the buttons; only
        /// DiameterChanged applies it as a corner radius.
        /// </summary>
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create("Radius", typeof(int), typeof(ControllerCircle), null,
            defaultBindingMode: BindingMode.OneWay);
        public int Radius
        {
            get { return (int)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        #endregion

        #region iseditpicture
        public static readonly BindableProperty IsEditPictureProperty =
        BindableProperty.Create("IsEditPicture", typeof(bool), typeof(ControllerCircle), false,
       BindingMode.OneWay, null, IsEditPictureChanged);
        private static void IsEditPictureChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ControllerCircle view = (ControllerCircle)bindable;
            bool newvalue1 = (bool)newvalue;
            // The two buttons are kept mutually exclusive: in edit mode the icon button replaces
            // the plain one.
            view.IconButton.IsVisible = newvalue1;
            view.Button.IsVisible = !newvalue1;
        }
        public bool IsEditPicture
        {
            get { return (bool)GetValue(IsEditPictureProperty); }
            set { SetValue(IsEditPictureProperty, value); }
        }
        #endregion
    }
}
