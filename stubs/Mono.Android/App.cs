// Stands in for Android.App of Mono.Android: Application (Application.Context is the app's context), Activity with
// its lifecycle methods (called by the launcher on the main looper), the manifest attributes and TimePickerDialog.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context _context;

        public Application(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            _context = this;
        }

        /// <summary>
        /// When no Application object has been constructed, this stub creates a plain
        /// ContextWrapper, keeps it and hands it out; on Android the property gives the running
        /// app's own context.
        /// </summary>
        public static Context Context => _context ?? (_context = new ContextWrapper());

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        public Window Window { get; } = new Window();

        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resId)
        {
            ThemeResId = resId;
        }

        /// <summary>
        /// The lifecycle bodies here do nothing, so a subclass that skips base.OnCreate still runs,
        /// whereas Android throws SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }

    /// <summary>
    /// This enum has no members, unlike Android's Result with Ok, Canceled and FirstUser.
    /// </summary>
    public enum Result
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }
}

namespace Android.App
{
    /// <summary>A time dialog: Show prints it; nothing is drawn.</summary>
    public class TimePickerDialog : Java.Lang.Object
    {
        int _hourOfDay;
        int _minute;
        readonly bool _is24HourView;

        /// <summary>
        /// The listener is never stored, so OnTimeSet is never called, whereas Android's dialog
        /// reports the chosen time to it.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
        {
            _hourOfDay = hourOfDay;
            _minute = minute;
            _is24HourView = is24HourView;
        }

        public void UpdateTime(int hourOfDay, int minute)
        {
            _hourOfDay = hourOfDay;
            _minute = minute;
        }

        public void Show()
        {
            Console.WriteLine($"[android] time picker {_hourOfDay:00}:{_minute:00}" + (_is24HourView ? "" : " (12-hour)"));
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }
    }
}
