// Stands in for Android.Content of Mono.Android: the Context of a plain phone (package name and version from the
// app's AndroidManifest.xml), intents that say what they would start, and the package manager.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        static readonly Lazy<XElement> _manifest = new Lazy<XElement>(() =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(path) ? XElement.Load(path) : new XElement("manifest");
        });

        public virtual string PackageName => (string)_manifest.Value.Attribute("package") ?? "app";

        internal static string VersionName => (string)_manifest.Value.Attributes().FirstOrDefault(a => a.Name.LocalName == "versionName") ?? "1.0";

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Resources Resources { get; } = new Resources();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[android] start activity: " + intent);
        }

        /// <summary>
        /// Only the location name is known here and every other name gives null, whereas Android
        /// returns the matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == LocationService ? new LocationManager() : null;
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Runtime.JniHandleOwnership transfer)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }
}
