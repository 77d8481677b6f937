/*
 * Boots the Xamarin.Forms app on Android. At process start, MainApplication sets up
 * current-activity tracking. The launcher activity then sets up platform plugins and Forms, wraps
 * the global TinyIoC container, and installs it as the XLabs Resolver. It fills that container
 * with translation, Android platform services and a communication adapter, then the App's own
 * types, and only then calls LoadApplication. The App it creates lives until OnDestroy disposes
 * it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using System.Globalization;

using ImageCircle.Forms.Plugin.Droid;

using NodeV2.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Interfaces;
using System;
using System.Linq;
using NodeV2.Services.AcrReactiveBle;
using NodeV2.Services.Http;
using NodeV2.Services;
using NodeV2.Language;
using XLabs.Ioc;
using XLabs.Ioc.TinyIOC;
using Forms9Patch.Droid;
using Android;



namespace NodeV2.Droid
{
    [Activity(
       MainLauncher = true,
        Theme = "@style/SplashScreen",
        Label = "Fieldwise NODE-BT",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]

    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned in OnCreate and disposed in OnDestroy, so OnDestroy relies on OnCreate having
        /// run.
        /// </summary>
        App application;


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            bool isEmulator = IsEmulator();
        }


        static bool _bleInitialized;

        /// <summary>
        /// True when Build.Fingerprint contains any of the three substrings. AndroidInitializer
        /// uses this result to pick the HTTP adapter over the BLE one.
        /// </summary>
        public static bool IsEmulator()
        {
            string buildDetails = Android.OS.Build.Fingerprint;
            return buildDetails.Contains("vbox") || buildDetails.Contains("generic") || buildDetails.Contains("vsemu");
        }


        protected override void OnCreate(Bundle bundle)
        {
            //bug in java 7 version.  must preEnable this before init
            var loc = Java.Util.Locale.Default.ToString();
            var cult = CultureInfo.CurrentCulture;
            // The test uses the Java locale string, so "ar_SA" matches "ar_". The calendar object
            // is thrown away; only its construction matters.
            if (loc.StartsWith("ar_"))
                new UmAlQuraCalendar(); //somehow needed to register 
            if (loc.StartsWith("th_"))
                new ThaiBuddhistCalendar();

            DefendAssembliesFromLinker();
            Xamarin.Essentials.Platform.Init(this, bundle);
            // These layout resources are set ahead of base.OnCreate so they are in place when the
            // base activity builds its layout.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            Window.RequestFeature(WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(bundle);

            ImageCircleRenderer.Init();

            Rg.Plugins.Popup.Popup.Init(this, bundle);

            // for camera
            CrossCurrentActivity.Current.Init(this, bundle);
            // Forms.Init must run before new App() below, since App is built on Forms.
            Xamarin.Forms.Forms.Init(this, bundle);

            Xamarin.FormsMaps.Init(this, bundle);

            Forms9Patch.Droid.Settings.Initialize(this);

            // Create your application here
            application = new App();


            // The global TinyIoC container is installed as the XLabs Resolver, so code that
            // resolves through Resolver sees the registrations made below. ResetResolver clears
            // any earlier resolver first.
            TinyContainer iocContainer = new TinyContainer(TinyIoC.TinyIoCContainer.Current);
            Resolver.ResetResolver(null);
            Resolver.SetResolver(iocContainer.GetResolver());            

            iocContainer.Register<ITranslationService, TranslationService>();
            // The translator is resolved right after it is registered. Only a locale starting with
            // "iw_IL" sets he-IL on both the translator and the current thread; other locales keep
            // the translator's defaults.
            ITranslationService translator = iocContainer.GetResolver().Resolve<ITranslationService>();
            if (loc.StartsWith("iw_IL"))
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture("he-IL");
                translator.Ci = culture;
                System.Threading.Thread.CurrentThread.CurrentCulture = translator.Ci;
            }

            // Platform registrations come first, then the App's, and both finish before
            // LoadApplication so the app can resolve them when it starts.
            var initializer = new AndroidInitializer(ApplicationContext);
            initializer.RegisterTypes(iocContainer);


            application.RegisterTypes(iocContainer);


            LoadApplication(application);
        }

        /// <summary>
        /// Hands the result to Plugin.Permissions so its pending request can complete, then to the
        /// base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void DefendAssembliesFromLinker()
        {
        }

        protected override void OnDestroy()
        {
            application.Dispose();
            base.OnDestroy();
        }
        
    }

    /// <summary>
    /// Registers the Android implementations of shared service interfaces. It keeps the application
    /// context for services that need one.
    /// </summary>
    public class AndroidInitializer
    {
        readonly Context _context;

        public AndroidInitializer(Context context)
        {
            _context = context;
        }

        public void RegisterTypes(IDependencyContainer container)
        {

            container.Register<IFileService, AndroidFileService>();

            container.Register<IAppVersion, AndroidAppVersion>();
            // Registered as a factory so each instance gets the captured context, unlike the plain
            // type registrations.
            container.Register<IRateInStore>((r) => new AndroidRateInStore(_context));


            container.Register<IDeviceInfoService, AndroidDeviceInfoService>();

            container.Register<IMessageService, AndroidMessageService>();
            // This one goes to the Forms DependencyService, not the container, so it must be
            // fetched through DependencyService.
            Xamarin.Forms.DependencyService.Register<ILocationServices, AndroidLocationServices>();

            
            ICommunicationAdapter ICA;
            // On a device, the BLE adapter over CrossBleAdapter.Current with a trace log is used;
            // when IsEmulator is true, the HTTP adapter is used. One instance is registered, so
            // every resolution gets that same object.
            if (MainActivity.IsEmulator() == false)
            {
                ICA = new AcrReactiveBleCommunicationAdapter(Plugin.BluetoothLE.CrossBleAdapter.Current, new NodeV2.Services.TraceLog());
            }
            else
            {
                ICA = new HttpCommunicationAdapter(new HttpClientFactory());
            }

            container.Register(ICA);
            
        }

    }
    [Application(Debuggable = false)]
    public class MainApplication : global::Android.App.Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        /// <summary>
        /// Starts activity tracking at process start, before any activity exists; MainActivity
        /// inits it again with itself.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            CrossCurrentActivity.Current.Init(this);
        }
    }
}
