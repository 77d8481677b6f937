/*
 * Sets up the application: RegisterTypes fills the dependency container, then OnStart starts App
 * Center and calls InitializeAsync. InitializeAsync builds the tabbed main page, gives each tab a
 * view model found by naming convention, and initializes the firmware, communication and data
 * services. On first run a welcome page is shown, and the tabs appear once it finishes. Sleep and
 * resume are passed on to the current view model, and Dispose disconnects any connected device.
 * RegisterTypes must run before OnStart, because InitializeAsync and Dispose rely on the container
 * and the connect page view model that it stores.
 */
namespace NodeV2
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Amazon.S3;
    using ImageCircle.Forms.Plugin;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using NodeV2.Language;
    using NodeV2.Service.Interface;
    using NodeV2.Services;
    using NodeV2.Services.Data;
    using NodeV2.Services.Firmware;
    using NodeV2.Services.Http;
    using NodeV2.Utilities;
    using NodeV2.ViewModels;
    using NodeV2.ViewModels.Connect;
    using NodeV2.ViewModels.Dialogs;
    using NodeV2.ViewModels.Infrastructure;
    using NodeV2.ViewModels.Interfaces;
    using NodeV2.ViewModels.Services;
    using NodeV2.Views;
    using NodeV2.Views.Connect;
    using NodeV2.Helpers;
    using NodeV2.Views.CustomControls;
    using Plugin.FilePicker;
    using Plugin.Media;
    using Plugin.Permissions;
    using Rg.Plugins.Popup;
    using Xamarin.Essentials;
    using Xamarin.Essentials.Implementation;
    using Xamarin.Essentials.Interfaces;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using XLabs.Ioc;

    public partial class App : Xamarin.Forms.Application, IDisposable
    {
        /// <summary>
        /// Used both as the suffix that turns a view type name into its view model type name and as
        /// the name of the property set on each tab's root page.
        /// </summary>
        private const string ViewModel = "ViewModel";
        /// <summary>
        /// Created and registered during RegisterTypes so that the connect tab and Dispose share
        /// one instance.
        /// </summary>
        private ConnectPageViewModel _connectPageViewModel;

        public App()
        {
            this.InitializeComponent();
            Trace.WriteLine($"### App {Thread.CurrentThread.ManagedThreadId}");
        }

        private MainPage TabbedMainPage { get; set; }

        public IDependencyContainer Container { get; set; }

        public IResolver Resolver { get; set; }

        public async void Dispose()
        {
            // Only the first device in the Connected state is disconnected; if none is connected,
            // nothing happens.
            var device = this._connectPageViewModel.FoundDevices.FirstOrDefault(x => x.ConnectionState == DisplayedConnectionState.Connected);
            if (device != null)
            {
                await device.DisconnectAsync();
            }
        }

        protected override async void OnStart()
        {
            DesignTimeDetector.TurnOffDesignMode();

            // Analytics and crash reporting start before InitializeAsync, so failures during
            // initialization can be reported.
            AppCenter.Start(
                "ios={your-ios-app-secret};android={your-android-app-secret}",
                typeof(Analytics), typeof(Crashes));

            await this.InitializeAsync();
        }

        public async Task InitializeAsync()
        {
            // Container is assigned in RegisterTypes, so this throws if RegisterTypes was not
            // called first.
            this.Resolver = this.Container.GetResolver();

            this.TabbedMainPage = this.Resolver.Resolve<MainPage>();
            this.TabbedMainPage.ViewModel = this.Resolver.Resolve<MainPageViewModel>();

            // The cast in the loop requires every tab child to be a NavigationPage; any other page
            // type throws InvalidCastException.
            foreach (NavigationPage child in this.TabbedMainPage.Children)
            {
                var viewType = child.RootPage.GetType();
                // Every "View" in the full name becomes "ViewModel", then the suffix and assembly
                // name are added. For example, NodeV2.Views.Connect.ConnectPage gives
                // "NodeV2.ViewModels.Connect.ConnectPageViewModel, NodeV2.ViewModels".
                var viewModelType = Type.GetType(
                    viewType.FullName.Replace("View", ViewModel) + ViewModel + ", " + "NodeV2.ViewModels");

                var viewModel = this.Resolver.Resolve(viewModelType);
                // Each root page must expose a public property named ViewModel for this reflection
                // call to find it.
                viewType.GetProperty(ViewModel)
                    .SetValue(child.RootPage, viewModel);
            }

            var useWelcome = false;
            // A missing preference returns the default, which differs from the marker, so a fresh
            // install counts as a first run.
            if (Preferences.Get("first_run", "NeverRunPreviously") != "HaveRunPreviously")
            {
                useWelcome = true;
                // The marker is saved before the welcome page finishes, so the welcome page
                // appears only once, even if the app is closed during it.
                Preferences.Set("first_run", "HaveRunPreviously");

                var welcomePage = this.Resolver.Resolve<WelcomePage>();
                welcomePage.ViewModel = this.Resolver.Resolve<WelcomePageViewModel>();
                // The welcome view model calls this delegate when it is done, moving the user on
                // to the tabbed page.
                welcomePage.ViewModel.WhatToDoNext = this.LaunchMainPage;
                this.MainPage = welcomePage;
            }
            else
            {
                this.MainPage = this.TabbedMainPage;
            }

            // The services are initialized in order: firmware, then the communication adapter,
            // then data, all before navigation starts on the non-welcome path.
            var dataService = this.Resolver.Resolve<IDataService>();
            await this.Resolver.Resolve<IFirmwareService>().Initialize();
            await this.Resolver.Resolve<ICommunicationAdapter>().InitializeAsync();
            await dataService.InitializeAsync();
            // On first run LaunchMainPage is not called here; the welcome page's callback calls it
            // later.
            if (!useWelcome)
            {
                this.LaunchMainPage();
            }
        }

        private void LaunchMainPage()
        {
            this.MainPage = this.TabbedMainPage;

            // The navigation service is initialized before switching tabs; the tab switch is
            // started without being awaited.
            ViewModelNavigationService.Instance.Initialize();
            ViewModelNavigationService.Instance.SwitchTabPageAsync<ConnectPageViewModel>();
        }

        protected override void OnSleep()
        {
            // Tells the current view model it is being left when the app goes to sleep; OnResume
            // makes the matching NavigatedToAsync call.
            if (ViewModelNavigationService.Instance.CurrentViewModel != null)
            {
                ViewModelNavigationService.Instance.CurrentViewModel.NavigatedFrom();
            }

            base.OnSleep();
        }

        protected override async void OnResume()
        {
            if (ViewModelNavigationService.Instance.CurrentViewModel != null)
            {
                await ViewModelNavigationService.Instance.CurrentViewModel.NavigatedToAsync();
            }

            base.OnResume();
        }

        public virtual void RegisterTypes(IDependencyContainer container)
        {
            this.Container = container;
            var resolver = container.GetResolver();
            // Registers the resolver itself so that services can ask for it.
            container.Register(resolver);

            // These registrations give way to any mapping already present, so a registration made
            // before this call takes precedence.
            RegisterIfNotAlready<ITranslationService, TranslationService>(container, resolver);
            RegisterIfNotAlready<IPermissionsManager, PermissionsManager>(container, resolver);

            RegisterIfNotAlready<ITraceLog, NodeV2.Services.TraceLog>(container, resolver);

            // The S3 firmware service is registered only outside unit tests.
            if (!UnitTestDetector.IsInUnitTest)
            {
                container.RegisterSingle<IFirmwareService, AwsS3FirmwareService>();
            }

            container.RegisterSingle<ICopyProgramService, CopyProgramService>();
            container.RegisterSingle<IDataService, DataService>();
            container.RegisterSingle<IDeviceStateManager, DeviceStateManager>();
            container.RegisterSingle<IDialogService, DialogService>();
            container.RegisterSingle<ITimerService, TimerService>();
            container.RegisterSingle<IHttpClientFactory, HttpClientFactory>();
            container.RegisterSingle<IFactory<IAmazonS3>, AwsS3Factory>();
            container.RegisterSingle<IFilePicker, FilePickerHelper>();
            container.RegisterSingle<IAlertsService, AlertsService>();
            container.RegisterSingle<ISleeper, RealSleeper>();
            container.RegisterSingle<IMessageGenerationService, MessageGenerationService>();

            container.RegisterSingle<IDeviceDisplay, DeviceDisplayImplementation>();
            container.RegisterSingle<IShare, ShareImplementation>();
            container.RegisterSingle<IBrowser, BrowserImplementation>();
            container.RegisterSingle<IGeolocation, GeolocationImplementation>();
            container.RegisterSingle<Xamarin.Essentials.Interfaces.IMap, Xamarin.Essentials.Implementation.MapImplementation>();
            container.RegisterSingle<IMediaPlugin, MediaPlugin>();
            container.RegisterSingle<ILocalFirmwareService, LocalFirmwareService>();
            container.RegisterSingle<IFirmwareUpdateService, FirmwareUpdateService>();

            // Instance registrations such as this one and the navigation service share the
            // existing object instead of constructing a new one.
            container.Register<IPlatformServices>(Device.PlatformServices);
            container.Register<IDisplayModalService, PageDisplayModalService>();
            container.Register<ViewModels.Infrastructure.INavigationService>(ViewModelNavigationService.Instance);
            container.Register<IMigrationsService, MigrationsService>();
            container.Register<IImageSourceUtility, ImageSourceUtility>();
            // Registered through a factory delegate that builds an SKCanvasViewWrapper.
            container.Register<ISKCanvasView>(x => new SKCanvasViewWrapper());

            // Called after the services above are registered, because resolving the connect page
            // view model may depend on them.
            this.InitializeConnectPageViewModel(container, resolver);

            // Scans the assembly containing MainPage to link views with their view models.
            ViewModelNavigationService.Instance.RegisterViewsAndTheirViewModels(typeof(MainPage).Assembly);
        }

        private void InitializeConnectPageViewModel(IDependencyContainer container, IResolver resolver)
        {
            // The navigation service is given the container before the view model is resolved.
            ViewModelNavigationService.Instance.Container = this.Container;

            // Create this one with initialization and use it later.
            this._connectPageViewModel = resolver.Resolve<ConnectPageViewModel>();
            container.Register(this._connectPageViewModel);
        }

        /// <summary>
        /// Registers the implementation only if the resolver has no mapping for the interface yet.
        /// </summary>
        private static void RegisterIfNotAlready<TInterface, TImplementation>(
            IDependencyContainer container,
            IResolver resolver)
            where TImplementation : class, TInterface
            where TInterface : class
        {
            if (!resolver.IsRegistered<TInterface>())
            {
                container.Register<TInterface, TImplementation>();
            }
        }
    }
}
