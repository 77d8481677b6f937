// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init hands Xamarin.Forms a headless
// device. Its one UI thread is the app's main looper; nothing is rendered.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool _initialized;

        public static void Init(Context activity, Bundle bundle)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo(activity.Resources.DisplayMetrics);
            // Always Phone; Xamarin.Forms on Android picks Tablet when the shortest screen side is
            // at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
        }

        class HeadlessPlatformServices : IPlatformServices
        {
            static readonly HttpClient _httpClient = new HttpClient();
            readonly Handler _handler = new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

            /// <summary>
            /// Always Light; the Android platform reads the system night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => _handler.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker(this);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLowerInvariant();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    default: return 16;
                }
            }

            /// <summary>
            /// Default for every name, while the Android platform maps some names to system colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _httpClient.GetStreamAsync(uri);

            /// <summary>
            /// Throws here; the Android platform returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the headless device.");

            /// <summary>
            /// Only prints; the Android platform starts an activity to view the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[forms] open " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }));
            }

            public void QuitApplication() => Console.WriteLine("[forms] quit");

            /// <summary>
            /// Always zero, while the Android platform measures the view's native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        class HeadlessTicker : Ticker
        {
            readonly IPlatformServices _platformServices;
            Timer _timer;

            public HeadlessTicker(IPlatformServices platformServices)
            {
                _platformServices = platformServices;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _platformServices.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The display of the activity's resources (NODEV2_SCREEN).</summary>
        class HeadlessDeviceInfo : DeviceInfo
        {
            readonly Android.Util.DisplayMetrics _metrics;

            public HeadlessDeviceInfo(Android.Util.DisplayMetrics metrics)
            {
                _metrics = metrics;
            }

            public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

            public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

            public override double ScalingFactor => _metrics.Density;
        }

        class HeadlessSystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
