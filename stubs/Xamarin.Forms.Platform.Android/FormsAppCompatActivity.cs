// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that carries the Forms app.
// LoadApplication takes the app; the activity's lifecycle drives the app's: the first OnStart starts it,
// OnPause puts it to sleep and the OnResume after a pause resumes it. Nothing is rendered.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Xamarin.Forms.Application _application;
        bool _started;
        bool _paused;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application;
            Xamarin.Forms.Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started && _application != null)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_started && !_paused)
            {
                _paused = true;
                _application.SendSleep();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application.SendResume();
            }
        }
    }
}
