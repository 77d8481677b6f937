/*
 * Base view model for pages with a heading, four image slots and battery and signal indicators.
 * Navigating to the page creates a fresh cancellation source and polls the connection's RSSI every
 * RssiPollInterval, mapping it to a SignalLevel from 0 to 4. The loop stops when the page is
 * navigated away from, or when a PeripheralViewModel publishes a "ConnectionState" message
 * reporting Available or PreviouslyConnected. Setting BatteryPercentage as text stores a
 * translated display string and derives a BatteryLevel from 0 to 4.
 */
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.ViewModels.Connect;
using NodeV2.ViewModels.Dialogs;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Infrastructure
{
    public class CustomContentPageViewModelBase : PageViewModelBase
    {
        private readonly IDeviceStateManager _deviceStateManager;
        private readonly ITranslationService _translationService;
        private string _leftImage;
        private string _rightImage;
        private string _leftCenterImage;
        private string _rightCenterImage;

        private string _heading;
        private string _subHeading;
        private int _batteryLevel;
        private string _batteryPercentage;
        private int _signalLevel;
        /// <summary>
        /// Replaced on every NavigatedToAsync and null until the first one. Both the message
        /// handler and NavigatedFrom go through TryCancel, which tolerates null.
        /// </summary>
        protected CancellationTokenSource _cancelRssiSubscription;

        /// <summary>
        /// Static, so a change applies to every instance of this class and of its subclasses.
        /// </summary>
        internal static TimeSpan RssiPollInterval = TimeSpan.FromSeconds(10);

        public CustomContentPageViewModelBase(INavigationService navigationService,
            IDialogService dialogService,
            IDeviceStateManager deviceStateManager,
            ITranslationService translationService)
            : base(navigationService, dialogService, translationService)
        {
            _deviceStateManager = deviceStateManager;
            _translationService = translationService;

            // The handler only cancels the current polling loop; it never restarts polling for
            // other states.
            MessagingCenter.Subscribe<PeripheralViewModel, DisplayedConnectionStateChanged>(this, "ConnectionState", (pvm, stateChanged) =>
            {
                if (stateChanged.NewState == DisplayedConnectionState.Available ||
                    stateChanged.NewState == DisplayedConnectionState.PreviouslyConnected)
                {
                    // If the state switches to not doing anything, end our RSSI polling loop
                    _cancelRssiSubscription.TryCancel();
                }
            });
        }

        public override async Task NavigatedToAsync()
        {
            // Awaiting the loop means the returned task completes only after polling has been
            // cancelled.
            _cancelRssiSubscription = new CancellationTokenSource();
            await RefreshRssiAsync();
        }

        public override bool NavigatedFrom()
        {
            _cancelRssiSubscription.TryCancel();
            return base.NavigatedFrom();
        }

        private async Task RefreshRssiAsync()
        {
            // Cancellation is checked once per pass and the delay is not given the token, so
            // polling can take up to one interval to stop after a cancel.
            while (_cancelRssiSubscription != null && !_cancelRssiSubscription.IsCancellationRequested)
            {
                // With no connection or no communication channel, SignalLevel keeps its previous
                // value for that pass.
                if (_deviceStateManager.Connection?.DeviceCommunication != null)
                {
                    MapSignalLevel(_deviceStateManager.Connection.DeviceCommunication.Rssi);
                }
                await Task.Delay(RssiPollInterval);
            }
        }

        public string Heading
        {
            get { return _heading; }
            set { SetProperty(ref _heading, value); }
        }

        public string SubHeading
        {
            get { return _subHeading; }
            set { SetProperty(ref _subHeading, value); }
        }

        public string LeftImage
        {
            get { return _leftImage; }
            set { SetProperty(ref _leftImage, value); }
        }

        public string RightImage
        {
            get { return _rightImage; }
            set { SetProperty(ref _rightImage, value); }
        }

        public string LeftCenterImage
        {
            get { return _leftCenterImage; }
            set { SetProperty(ref _leftCenterImage, value); }
        }

        public string RightCenterImage
        {
            get { return _rightCenterImage; }
            set { SetProperty(ref _rightCenterImage, value); }
        }

        public string BatteryPercentage
        {
            get { return _batteryPercentage; }
            set
            {
                // For input "75 %" the text becomes "75", the display string is the "Percentage"
                // translation applied to "75", and BatteryLevel becomes 3. Text that does not
                // parse, such as "n/a", is still displayed but yields BatteryLevel 0.
                if (value.Contains("%"))
                    value = value.Replace("%", "").Trim();

                if (!int.TryParse(value, out int batteryPercentage))
                    batteryPercentage = 0;

                SetProperty(ref _batteryPercentage, _translationService.Translate("Percentage", value));
                BatteryLevel = MapBatteryLevel(batteryPercentage);
            }
        }

        public int BatteryLevel
        {
            get { return _batteryLevel; }
            set { SetProperty(ref _batteryLevel, value); }
        }

        public int SignalLevel
        {
            get { return _signalLevel; }
            set { SetProperty(ref _signalLevel, value); }
        }

        protected internal void MapSignalLevel(int rssi)
        {
            // Thresholds are strict: -64 gives 4, both -65 and -70 give 3, -95 gives 1, and
            // anything at or below -105 gives 0.
            if (rssi > -65)
                SignalLevel = 4;
            else if (rssi > -80)
                SignalLevel = 3;
            else if (rssi > -95)
                SignalLevel = 2;
            else if (rssi > -105)
                SignalLevel = 1;
            else
                SignalLevel = 0;
            System.Diagnostics.Trace.WriteLine($"### RSSI {rssi} Signal Level {SignalLevel}");
        }

        protected internal static int MapBatteryLevel(int bp)
        {
            // Rounds to the nearest quarter and truncates: 75 gives 87.5 / 25 = 3.5, which becomes
            // 3. 88 gives 4, 12 gives 0 and 13 gives 1.
            return (int)((bp + 12.5) / 25.0);
        }
    }
}
