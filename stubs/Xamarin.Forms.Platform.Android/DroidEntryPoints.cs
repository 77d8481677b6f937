// Stands in for the Android-side entry points of the control libraries the app's Android head calls: Xamarin.FormsMaps
// and MapRenderer (Xamarin.Forms.Maps.Android), SegmentedControlRenderer (Plugin.Segmented), ImageCircleRenderer
// (ImageCircle.Forms.Plugin), Forms9Patch.Droid.Settings, Rg.Plugins.Popup.Popup, CrossCurrentActivity
// (Plugin.CurrentActivity), PermissionsImplementation (Plugin.Permissions) and Xamarin.Essentials.Platform.
// The headless platform draws nothing, so the Init calls have nothing to set up.
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using Plugin.Segmented.Control;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, global::Android.Views.View>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label);
        }
    }
}

namespace Plugin.Segmented.Control.Droid
{
    /// <summary>The native control is a row of one text view per option.</summary>
    public class SegmentedControlRenderer : ViewRenderer<SegmentedControl, LinearLayout>
    {
        public SegmentedControlRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SegmentedControl> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var group = new LinearLayout(Context);
                foreach (var option in e.NewElement.Children)
                {
                    group.AddView(new TextView(Context) { Text = option.Text });
                }
                SetNativeControl(group);
            }
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace Forms9Patch.Droid
{
    public static class Settings
    {
        public static void Initialize(Activity activity)
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }

        void Init(Application application);

        void Init(Activity activity, Bundle bundle);
    }

    /// <summary>The current activity is the one last given to Init.</summary>
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        class CurrentActivity : ICurrentActivity
        {
            public Activity Activity { get; private set; }

            public void Init(Application application)
            {
            }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace Plugin.Permissions
{
    /// <summary>The stand-in CrossPermissions answers at once, so no request waits for Android's result.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
