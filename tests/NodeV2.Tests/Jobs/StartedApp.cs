using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Launcher;
using ControllerStandIn;
using NodeV2.Services;
using NodeV2.ViewModels.Connect;
using NodeV2.Views.Connect;
using Plugin.BluetoothLE;
using S3StandIn;
using XLabs.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace NodeV2.Tests.Jobs
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<StartedApp>
    {
    }

    /// <summary>
    /// The app started once for the job tests, as the launcher starts it (one start per process, as on a phone), with
    /// the stand-in controllers of the default settings. It stands in for the person at the screen: the pages shown
    /// are marked as a renderer marks them, and alerts and action sheets are answered by <see cref="Answer"/> and kept
    /// in <see cref="Dialogs"/>.
    /// </summary>
    public sealed class StartedApp : IDisposable
    {
        private readonly Timer _renderer;
        private readonly S3Server _s3;
        private readonly string _s3Url;

        public StartedApp()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "nodev2-jobs-" + Guid.NewGuid().ToString("N"));
            S3Root = Path.Combine(DataDir, "s3");
            Directory.CreateDirectory(Path.Combine(S3Root, "nodev2firmwareupdates"));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _s3 = S3Server.Start(S3Root, port);
            _s3Url = $"http://127.0.0.1:{port}";
            UseS3();
            Controllers = ControllerDevice.FromSettings();
            CrossBleAdapter.Current = new BleAdapter(Controllers);
            Android = AndroidApp.Start(DataDir);
            Android.OnUiThread(() =>
            {
                MessagingCenter.Subscribe<Xamarin.Forms.Page, AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName, (page, args) =>
                {
                    var choice = Answer(args.Title + ": " + args.Message, new[] { args.Accept, args.Cancel });
                    Dialogs.Enqueue(args.Title + ": " + args.Message);
                    args.SetResult(choice == args.Accept && args.Accept != null);
                });
                MessagingCenter.Subscribe<Xamarin.Forms.Page, ActionSheetArguments>(this, Xamarin.Forms.Page.ActionSheetSignalName, (page, args) =>
                {
                    var buttons = new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }).Where(b => b != null).ToArray();
                    Dialogs.Enqueue(args.Title);
                    args.SetResult(Answer(args.Title, buttons));
                });
            });
            _renderer = new Timer(_ => Android.OnUiThread(() =>
            {
                foreach (var page in Shown())
                {
                    page.IsPlatformEnabled = true;
                }
            }), null, 0, 100);
        }

        public AndroidApp Android { get; }

        public string DataDir { get; }

        /// <summary>The S3 stand-in's folder; the firmware bucket is its subfolder nodev2firmwareupdates.</summary>
        public string S3Root { get; }

        /// <summary>Points the app's S3 client at this app's S3 stand-in (other tests may point it elsewhere).</summary>
        public void UseS3() => Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", _s3Url);

        /// <summary>Chooses a button of a dialog from its text and buttons; the first button unless a test says otherwise.</summary>
        public Func<string, string[], string> Answer { get; set; } = (text, buttons) => buttons[0];

        public ConcurrentQueue<string> Dialogs { get; } = new ConcurrentQueue<string>();

        /// <summary>The stand-in controllers the radio advertises: Front Yard (PIN 1234, 4 stations) and Back Yard (no PIN, 2 stations).</summary>
        public List<ControllerDevice> Controllers { get; }

        public ControllerDevice Controller(string name) => Controllers.Single(c => c.Name == name);

        public T Resolve<T>() where T : class => Android.OnUiThread(() => Resolver.Resolve<T>());

        /// <summary>The view model of the page shown now.</summary>
        public T Current<T>() where T : class => Android.OnUiThread(() => ViewModelNavigationService.Instance.CurrentViewModel as T);

        /// <summary>The view model bound to the innermost page shown now that is a T.</summary>
        public T Page<T>() where T : class => Android.OnUiThread(() => Shown().Select(p => p.BindingContext).OfType<T>().LastOrDefault());

        public T OnUi<T>(Func<T> work) => Android.OnUiThread(work);

        /// <summary>Runs work on the UI thread, as a tap does, and waits for it to finish.</summary>
        public void Tap(Func<Task> work) => Android.OnUiThread(work).GetAwaiter().GetResult();

        public void Tap(System.Windows.Input.ICommand command, object parameter = null) => Android.OnUiThread(() => command.Execute(parameter));

        /// <summary>The welcome page's view model, once the first start's welcome page was continued from.</summary>
        public WelcomePageViewModel Welcome { get; private set; }

        /// <summary>The Connect tab at its root, past the welcome page of a first start: taps that tab, then back.</summary>
        public ConnectPageViewModel Tabs()
        {
            WaitUntil(() => Page<WelcomePageViewModel>() != null || Application.Current?.MainPage is TabbedPage);
            var welcome = Page<WelcomePageViewModel>();
            if (welcome != null)
            {
                Welcome = welcome;
                Tap(welcome.ContinueToConnectPage);
            }
            WaitUntil(() => Application.Current.MainPage is TabbedPage);
            OnUi(() => ((TabbedPage)Application.Current.MainPage).CurrentPage =
                ((TabbedPage)Application.Current.MainPage).Children.First(t => ((NavigationPage)t).RootPage is ConnectPage));
            while (OnUi(() => Page<ConnectPageViewModel>() == null && Application.Current.MainPage.SendBackButtonPressed()))
            {
                Thread.Sleep(300);
            }
            WaitUntil(() => Page<ConnectPageViewModel>() != null);
            return Page<ConnectPageViewModel>();
        }

        /// <summary>
        /// Connects to the named stand-in controller from the Connect tab as a person does, typing the passcode into the
        /// passcode popup when one is asked for, and waits for the Dashboard tab.
        /// </summary>
        public void Connect(string name, string passcode = null)
        {
            var connect = Tabs();
            if (Resolve<NodeV2.Service.Interface.IDeviceStateManager>().Connection?.Device?.AdvertisedName == name)
            {
                return;
            }
            var connected = OnUi(() => connect.FoundDevices.FirstOrDefault(d => d.ConnectionState == NodeV2.ViewModels.DisplayedConnectionState.Connected));
            if (connected != null)
            {
                // Another controller is connected: disconnect it first from its row, saying Yes to the prompt.
                var answer = Answer;
                Answer = (text, buttons) => buttons[0];
                try
                {
                    Tap(connected.ConnectionStateCommand);
                    WaitUntil(() => connected.ConnectionState != NodeV2.ViewModels.DisplayedConnectionState.Connected);
                }
                finally
                {
                    Answer = answer;
                }
            }
            Func<PeripheralViewModel> row = () => connect.FoundDevices.FirstOrDefault(d => d.DeviceName == name && d.ConnectionState == NodeV2.ViewModels.DisplayedConnectionState.Available);
            if (OnUi(row) == null && !OnUi(() => connect.IsScanning))
            {
                Tap(connect.ScanForDevicesCommand);
            }
            WaitUntil(() => row() != null);
            var loaded = DashboardLoaded();
            Tap(OnUi(row).ConnectionStateCommand);
            WaitUntil(() => Page<NodeV2.ViewModels.Dashboard.DashboardPageViewModel>() != null || Page<NodeV2.ViewModels.Settings.EnterPasscodePopupViewModel>() != null, 30);
            var popup = Page<NodeV2.ViewModels.Settings.EnterPasscodePopupViewModel>();
            if (popup != null)
            {
                OnUi(() => popup.DevicePin = passcode);
                Tap(popup.AcceptCommand);
            }
            WaitUntil(loaded, 30);
        }

        /// <summary>
        /// Holds once the dashboard shows and has loaded again since this call, as a person waits to see the stations: the
        /// Dashboard tab keeps one view model for the app's life, and each load sets its Stations anew.
        /// </summary>
        public Func<bool> DashboardLoaded()
        {
            var dashboard = OnUi(() => ((TabbedPage)Application.Current.MainPage).Children.OfType<NavigationPage>()
                .Select(t => t.RootPage.BindingContext).OfType<NodeV2.ViewModels.Dashboard.DashboardPageViewModel>().Single());
            var stations = OnUi(() => dashboard.Stations);
            return () => Page<NodeV2.ViewModels.Dashboard.DashboardPageViewModel>() != null && dashboard.Stations != stations;
        }

        /// <summary>Waits (on the test's thread) until the condition, read on the UI thread, holds.</summary>
        public void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Android.OnUiThread(condition))
            {
                Assert.True(DateTime.UtcNow < end, "The app did not get there in time.");
                Thread.Sleep(100);
            }
        }

        /// <summary>The pages shown, from the main page (or the top modal page) down to the innermost page.</summary>
        public static IEnumerable<Page> Shown()
        {
            var page = Application.Current?.MainPage;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page != null)
            {
                yield return page;
                page = page is TabbedPage tabs ? tabs.CurrentPage : page is NavigationPage navigation ? navigation.CurrentPage : null;
            }
        }

        public void Dispose()
        {
            _renderer.Dispose();
            Android.Stop();
            _s3.Dispose();
        }
    }
}
