using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NodeV2.Language;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using NodeV2.ViewModels.Dashboard;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Services;
using NodeV2.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NodeV2.ViewModels.Connect
{
	#region Class: PeripheralViewModel

	/// <summary>
	/// Peripheral view model.
	/// </summary>
	public class PeripheralViewModel: BusyViewModelBase, IComparable<PeripheralViewModel>
	{
		#region Internal properties

		/// <summary>
		/// Hold the connect timeout to be used when connecting to devices
		/// </summary>
		internal static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);

		#endregion

		#region Private properties

		/// <summary>
		/// The communication adapter.
		/// </summary>
		readonly ICommunicationAdapter _communicationAdapter;

		/// <summary>
		/// The data service.
		/// </summary>
		readonly IDataService _dataService;

		/// <summary>
		/// The device state manager.
		/// </summary>
		readonly IDeviceStateManager _deviceStateManager;

		/// <summary>
		/// The dialog service.
		/// </summary>
		readonly IDialogService _dialogService;

		/// <summary>
		/// The firmware service.
		/// </summary>
		readonly IFirmwareService _firmwareService;

		/// <summary>
		/// The platform services
		/// </summary>
		readonly IPlatformServices _platformServices;

		/// <summary>
		/// The application navigation service.
		/// </summary>
		readonly INavigationService _navigationService;

		/// <summary>
		/// The parent view model.
		/// </summary>
		readonly ConnectPageViewModel _parent;

		/// <summary>
		/// The translation service.
		/// </summary>
		readonly ITranslationService _translationService;

		/// <summary>
		/// The local firmware service.
		/// </summary>
		readonly ILocalFirmwareService _localFirmwareService;

		/// <summary>
		/// The firmware update service.
		/// </summary>
		readonly IFirmwareUpdateService _firmwareUpdateService;

		/// <summary>
		/// The connection.
		/// </summary>
		Connection _connection;

		/// <summary>
		/// The connection state.
		/// </summary>
		DisplayedConnectionState _connectionState;

		/// <summary>
		/// The controller image.
		/// </summary>
		string _controllerImage;

		/// <summary>
		/// The name of the controller.
		/// </summary>
		string _controllerName;

		/// <summary>
		/// If set to true, currently connecting.
		/// </summary>
		bool _isConnecting;

		/// <summary>
		/// True if any device is connecting currently.
		/// </summary>
		bool _isOtherDeviceConnecting;

		/// <summary>
		/// The location.
		/// </summary>
		string _location;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PeripheralViewModel"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="communicationAdapter">The communication adapter.</param>
		/// <param name="navigationService">The navigation service.</param>
		/// <param name="dialogService">The dialog service.</param>
		/// <param name="translationService">The translation service.</param>
		/// <param name="deviceStateManager">The device state manager.</param>
		/// <param name="dataService">The data service.</param>
		/// <param name="firmwareService">The firmware service.</param>
		/// <param name="localFirmwareService"></param>
		/// <param name="platformServices"></param>
		/// <param name="firmwareUpdateService"></param>
		public PeripheralViewModel(ConnectPageViewModel parent, ICommunicationAdapter communicationAdapter, INavigationService navigationService, IDialogService dialogService, ITranslationService translationService, IDeviceStateManager deviceStateManager, IDataService dataService, IFirmwareService firmwareService, ILocalFirmwareService localFirmwareService, IPlatformServices platformServices, IFirmwareUpdateService firmwareUpdateService): base(dialogService, translationService)
		{
			Trace.WriteLine($"PeripheralViewModel {GetHashCode()}");
			_parent = parent;
			_communicationAdapter = communicationAdapter;
			_navigationService = navigationService;
			_dialogService = dialogService;
			_translationService = translationService;
			_deviceStateManager = deviceStateManager;
			_dataService = dataService;
			_firmwareService = firmwareService;
			_localFirmwareService = localFirmwareService;
			_platformServices = platformServices;
			_firmwareUpdateService = firmwareUpdateService;
			ConnectionStateCommand = new Command(async () => await ConnectOrDisconnectAsync(), ConnectOrDisconnectCanExecute);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the controller state command.
		/// </summary>
		/// <value>The controller state command.</value>
		public Command ConnectionStateCommand { get; }

		/// <summary>
		/// Gets the name of the device.
		/// </summary>
		/// <value>The name of the device.</value>
		public string DeviceName => _platformServices.RuntimePlatform == Device.iOS ? Peripheral.AdvertisedName : Peripheral.DeviceName;

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id => Peripheral.DeviceId.ToString();

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>The state.</value>
		public DisplayedConnectionState ConnectionState
		{
			get => _connectionState;
			set
			{
				var old = _connectionState;

				// The early return keeps repeated updates with the same state from re-sending the
				// MessagingCenter message and re-evaluating the command.
				if (old == value)
					return;
				
				SetProperty(ref _connectionState, value);

				RaisePropertyChanged(nameof(ConnectionStateText));
				RaisePropertyChanged(nameof(ConnectionStateActionText));

				var stateChange = new DisplayedConnectionStateChanged
				{
					OldState = old,
					NewState = _connectionState
				};

				// The command's CanExecute depends on this state, and subscribers get both the old
				// and new state so they can react to transitions.
				ConnectionStateCommand.ChangeCanExecute();
				MessagingCenter.Send(this, "ConnectionState", stateChange);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="PeripheralViewModel"/> is connecting.
		/// </summary>
		/// <value><c>true</c> if connecting; otherwise, <c>false</c>.</value>
		public bool IsConnecting
		{
			get => _isConnecting;
			set
			{
				SetProperty(ref _isConnecting, value);
				MessagingCenter.Send(this, "IsBusy");
			}
		}

		/// <summary>
		/// true if any other device is connecting.
		/// </summary>
		public bool IsOtherDeviceConnecting
		{
			get => _isOtherDeviceConnecting;
			set
			{
				// There is no equality check, so every assignment re-evaluates CanExecute.
				_isOtherDeviceConnecting = value;
				ConnectionStateCommand.ChangeCanExecute();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the bluetooth adapter is enabled
		/// </summary>
		public bool IsBluetoothEnabled => _communicationAdapter.CurrentState.Value == EnabledDisabledState.Enabled;

		/// <summary>
		/// Gets a value indicating whether an image is available.
		/// </summary>
		/// <value><c>true</c> if image available; otherwise, <c>false</c>.</value>
		public bool ImageAvailable => !string.IsNullOrWhiteSpace(ControllerImage);

		/// <summary>
		/// Gets or sets the controller image.
		/// </summary>
		/// <value>The controller image.</value>
		public string ControllerImage
		{
			get => _controllerImage;
			set
			{
				SetProperty(ref _controllerImage, value);
				RaisePropertyChanged(nameof(ImageAvailable));
			}
		}

		/// <summary>
		/// Gets or sets the name of the controller.
		/// </summary>
		/// <value>The name of the controller.</value>
		public string ControllerName
		{
			get => _controllerName;
			set => SetProperty(ref _controllerName, value);
		}

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location
		{
			get => _location;
			set => SetProperty(ref _location, value);
		}

		/// <summary>
		/// Gets the state of the connection.
		/// </summary>
		/// <value>The state of the connection.</value>
		public string ConnectionStateText => _translationService.Translate("DisplayedConnectionState" + ConnectionState);

		/// <summary>
		/// Gets the state of the connection action.
		/// </summary>
		/// <value>The state of the connection action.</value>
		public string ConnectionStateActionText => ActionFromConnectionState();

		/// <summary>
		/// Gets or sets the peripheral.
		/// </summary>
		/// <value>The peripheral.</value>
		public PeripheralDevice Peripheral { get; internal set; }

		/// <summary>
		/// Gets a value indicating whether the passcode login attempt succeeded.
		/// </summary>
		/// <value><c>true</c> if passcode succeeded; otherwise, <c>false</c>.</value>
		public bool PasscodeSucceeded { get; private set; }

		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		/// <value>The connection.</value>
		internal Connection Connection
		{
			get => _connection;
			set => _connection = value;
		}

		public Position Position { get; internal set; }

		#endregion

		#region ICompareable<PeripheralViewModel>  implementation

		/// <summary>
		/// Compare against the other.
		/// </summary>
		/// <param name="other">The peripheral view model to compare with.</param>
		public int CompareTo(PeripheralViewModel other)
		{
			// This orders by descending state value, so a lower enum value compares as greater.
			// Two view models in the same state compare equal, whatever the device.
			if (ConnectionState == other.ConnectionState)
				return 0;

			return ConnectionState < other.ConnectionState ? 1 : -1;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Determines whether this instance can connect or disconnect.
		/// </summary>
		/// <returns><c>true</c> if this instance can connect connect disconnect; otherwise, <c>false</c>.</returns>
		bool ConnectOrDisconnectCanExecute()
		{
			// An available device may connect only when no other device is connecting and no found
			// device is already Connected, so at most one connection is started from this list.
			if (ConnectionState == DisplayedConnectionState.Available)
			{
				//Can only connect if not connecting to another device, and if this device doesn't already have a connection initiated
				if (IsOtherDeviceConnecting)
					return false;

				//don't allow connecting if we're already connected to a monitor
				return _parent.FoundDevices.All(x => x.ConnectionState != DisplayedConnectionState.Connected);
			}

			//don't allow disconnect if we are in the middle of disconnecting already
			return !IsDisconnecting;
		}

		/// <summary>
		/// Update the viewmodel with new values
		/// </summary>
		/// <param name="peripheral">The ble peripheral.</param>
		/// <param name="connectionState">The connection state.</param>
		public void Update(PeripheralDevice peripheral, DisplayedConnectionState connectionState)
		{
			Peripheral = peripheral;
			ConnectionState = connectionState;

			RaisePropertyChanged(nameof(DeviceName));
			RaisePropertyChanged(nameof(Id));
			RaisePropertyChanged(nameof(Peripheral));
		}

		/// <summary>
		/// Disconnect from the controller. Can be called on the UI thread.
		/// </summary>
		/// <returns>The disconnect.</returns>
		public async Task DisconnectAsync()
		{
			Trace.WriteLine($"DisconnectAsync");

			if (_connection == null)
			{
				Trace.WriteLine($"DisconnectAsync connection was NULL, returning");
				return;
			}

			// A connection that is already disconnecting or disconnected is left alone, which
			// keeps a second tap from running the disconnect twice.
			var state = _connection?.DeviceCommunication?.State;

			if (state == BleConnectionState.Disconnected || state == BleConnectionState.Disconnecting)
			{
				Trace.WriteLine($"DisconnectAsync BleConectionState was {state}, returning");
				return;
			}

			try
			{
				IsConnecting = false;
				IsDisconnecting = true;
				_parent.ConnectEnded(this, EventArgs.Empty);
				if (_connection?.DeviceCommunication != null)
				{
					var result = await CallDeviceAsync(async () => await _connection.DeviceCommunication.DisconnectAsync(), Peripheral);

					// On Android, a failed disconnect offers to power-cycle the Bluetooth adapter;
					// declining instead removes this entry from the parent's found devices.
					if (result == false && Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
					{
						//// Fast-commissioning issue - retry connection

						var retry = await _dialogService.ShowPromptAsync("WarningTitle", "ResetBluetoothAdapterMessage", "Ok", "Cancel", translatedBody => string.Format(translatedBody, DeviceName));
						if (retry)
						{
							await _communicationAdapter.DisableAdapterAsync();
							await Task.Delay(1000);
							await _communicationAdapter.EnableAdapterAsync();
						}
						else
						{
							_parent.FoundDevices.Remove(this);
						}
					}
				}
				// This runs whether or not the device call succeeded, so local state is always
				// torn down.
				DisconnectInternal();
			}
			finally
			{
				DecrementBusyCount();
				// This always ends as Available, even after a failed disconnect, and the busy
				// count is released in the same finally block.
				ConnectionState = DisplayedConnectionState.Available;
			}
		}

		string ActionFromConnectionState()
		{
			switch (ConnectionState)
			{
				case DisplayedConnectionState.Connected:
					return _translationService.Translate("ConnectPageDisconnect");

				case DisplayedConnectionState.Available:
					// No connect label is shown while the state manager already holds a connected
					// device.
					return _deviceStateManager?.Connection?.Device != null ? string.Empty : _translationService.Translate("ConnectPageConnect");

				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Connects or disconnects the associated device
		/// </summary>
		internal async Task ConnectOrDisconnectAsync()
		{
			if (IsBluetoothEnabled == false)
			{
				await _dialogService.ShowAlertAsync("WarningTitle", "CanNotConnectBluetoothOff", "Ok");
				return;
			}

			switch (ConnectionState)
			{
				case DisplayedConnectionState.Connected:
					await DisconnectIfAcceptedAsync();
					break;

				case DisplayedConnectionState.Available:
					await ConnectAndLoginUsingPinAsync();
					break;
			}
		}

		/// <summary>
		/// Connects and login to device.
		/// </summary>
		/// <returns>The and login using pin.</returns>
		internal async Task ConnectAndLoginUsingPinAsync()
		{
			// Cached logs from a previous device are cleared before connecting.
			WateringScheduleService.HistoricalLogs = null;
			IncrementBusyCount();
			IsConnecting = true;
			IsDisconnecting = false;
			_parent.ConnectStarted(this, EventArgs.Empty);

			// Connect failure and an unsuccessful connection both end in StopConnecting, which
			// drops the busy count raised above without the busy UI, so every early return after
			// IncrementBusyCount has to go through it or through DisconnectAsync.
			if (await CallExternalAsync(async () => _connection = await _communicationAdapter.ConnectToDeviceAsync(Peripheral, ConnectTimeout), "ErrorConnectingToDevice", DeviceName) == false ||
				_connection?.IsSuccessful != true)
			{
				StopConnecting();
				return;
			}
			// The handler is attached only after a successful connect and is detached in
			// DisconnectInternal or StopConnecting, so every path that ends the connection must
			// pass through one of them or it keeps a stale subscription.
			_connection.DeviceCommunication.UnintendedDisconnect += OnUnintendedDisconnect;
			// The state manager holds the same connection from here on, and its later reads and
			// updates go through it.
			_deviceStateManager.Connection = _connection;
			// The value has three states: true means logged in, false means the pin was rejected,
			// and null means the device call itself failed, which aborts the connect.
			bool? device = false;

			if (string.IsNullOrEmpty(Peripheral.Passcode) == false)
			{
				device = await LoginWithSavedPinAsync(Peripheral);
				if (device == null)
				{
					StopConnecting();
					return;
				}
			}
			// This branch runs both when no saved pin exists and when the saved pin was rejected,
			// so the default pin "0" is always the second attempt.
			if (device == false)
			{
				Trace.WriteLine("LoginUsingPin 0");
				device = await GetDeviceAsync(async () => await _deviceStateManager.LoginUsingPinAsync("0"), _connection.Device);
				if (device == null)
				{
					StopConnecting();
					return;
				}
				// With both pins rejected the connection is left open and the busy count is not
				// decremented here, because the passcode popup reports back to the parent, which
				// carries on from there.
				if (device == false)
				{
					//don't go directly to settings to avoid animation pain
					await _navigationService.PushModalAsync<EnterPasscodePopupViewModel>(vm => vm.ResultSetter = _parent);
					return;
				}
			}
			Trace.WriteLine("PostConnectWorkflow");
			await PostConnectWorkflowAsync();
		}

		void StopConnecting()
		{
			// The disconnect is started but not awaited, and the state is left unchanged so the
			// entry stays as it was.
			var connection = _connection;
			if (connection?.DeviceCommunication != null)
				connection.DeviceCommunication.UnintendedDisconnect -= OnUnintendedDisconnect;
			connection?.DeviceCommunication.DisconnectAsync();
			_connection = null;
			if (connection != null && _deviceStateManager.Connection == connection)
				_deviceStateManager.Connection = null;
			_parent.ConnectEnded(this, EventArgs.Empty);
			IsConnecting = false;
			DecrementBusyCount(false);
		}

		/// <summary>
		/// Login with saved pin.
		/// </summary>
		/// <returns>
		/// True if successful.
		/// </returns>
		/// <param name="peripheral">The peripheral.</param>
		async Task<bool?> LoginWithSavedPinAsync(PeripheralDevice peripheral)
		{
			Trace.WriteLine("LoginWithSavedPin");

			var attempt = await GetDeviceAsync(async () => await _deviceStateManager.LoginUsingPinAsync(peripheral.Passcode), peripheral);

			Trace.WriteLine($"Passcode attempt succeeded {attempt}");

			// If the saved pin was rejected, throw it away
			if (attempt == false)
			{
				peripheral.Passcode = null;
			}
			return attempt;
		}

		internal void OnUnintendedDisconnect()
		{
			Trace.WriteLine("### DISCONNECTED!");
			// The event may arrive off the UI thread, so the state changes are marshalled to the
			// main thread. The state ends as PreviouslyConnected rather than Available.
			_platformServices.BeginInvokeOnMainThread(() =>
			{
				IsDisconnecting = true;
				DecrementBusyCount();
				DisconnectInternal();
				ConnectionState = DisplayedConnectionState.PreviouslyConnected;
				MessagingCenter.Send(this, "UnintendedDisconnect");
			});
		}

		void DisconnectInternal()
		{
			if (_connection?.DeviceCommunication != null)
			{
				// Cleanup happens before the handler is detached and the reference is cleared,
				// because the property getter reads the same field.
				Connection.DeviceCommunication.Cleanup();
				_connection.DeviceCommunication.UnintendedDisconnect -= OnUnintendedDisconnect;
				_connection.DeviceCommunication = null;
			}

			_connection = null;
			_deviceStateManager.DeviceDisconnected();
		}

		/// <summary>
		/// To be called from the page when the name is changed
		/// </summary>
		internal void NameChanged()
		{
			RaisePropertyChanged(nameof(DeviceName));
		}

		/// <summary>
		/// deal with the details of what to do after connecting to device and initializing it
		/// </summary>
		/// <returns>The connect workflow.</returns>
		public async Task PostConnectWorkflowAsync()
		{
			// Connected is set first, so the state is shown and the command is re-evaluated before
			// the slow steps run; each failure below resets it through DisconnectAsync.
			ConnectionState = DisplayedConnectionState.Connected;
			IsConnecting = false;

			if (_platformServices.RuntimePlatform == Device.iOS)
			{
				// Just in case the user changed their name on iphone. 
				// This prevents C7:2. If you log in to two iphones with no wifi and connect it can give you 7:2
				Peripheral.DeviceName = Peripheral.AdvertisedName;
			}

			// If saving the connected device fails, the connection is dropped rather than kept
			// unrecorded.
			if (!await CallDatabaseAsync(async () => { await _dataService.SaveConnectedDeviceAsync(Peripheral); }))
			{
				Trace.WriteLine("PostConnectWorkflowAsync SaveConnectedDevice failed, disconnecting");
				await DisconnectAsync();
				return;
			}

			// The task is kept so that its Exception can be checked as well as the wrapper's
			// result; either one failing leads to a disconnect.
			Task readTask = _deviceStateManager.ReadAllAsync();
			var readSucceeded = await CallDeviceAsync(async () => { await readTask; }, _deviceStateManager.Connection?.Device);
			if (readSucceeded == false || readTask.Exception != null)
			{
				Trace.WriteLine($"PostConnectWorkflowAsync ReadAll failed, disconnecting {readSucceeded} {readTask.Exception}");
				await DisconnectAsync();
				return;
			}

			Trace.WriteLine($"Current time:{_deviceStateManager?.Current?.Controller?.CurrentTime.UnixTimestampToDateTime()}");

			//// After we have the Current Time (CurrentTime)
			await _firmwareService.GetLatestFirmwareVersionsAsync();
			// When an update is started or applied, the workflow ends here without setting the
			// clock or opening the dashboard, and only the busy count is released.
			if (await _firmwareUpdateService.CheckAndUpdateFirmwareIfNecessaryAsync(_firmwareService.NetworkAvailable ? _firmwareService.LatestFirmwareVersions : _localFirmwareService.GetFirmwareFileInfo()))
			{
				DecrementBusyCount(false);
				return;
			}

			// The device clock is written only after the read and the firmware check, using the
			// phone's local time as a Unix timestamp.
			if (await CallDeviceAsync(async () => await _deviceStateManager.UpdateAsync(Commands.SetCurrentDateTime(DateTime.Now.ToUnixTimestamp())), _deviceStateManager.Connection?.Device) == false)
			{
				Trace.WriteLine("PostConnectWorkflowAsync SetCurrentDateTime failed, disconnecting");
				await DisconnectAsync();
				return;
			}

			DecrementBusyCount(false);
			await _navigationService.SwitchTabPageAsync<DashboardPageViewModel>();
		}

		async Task DisconnectIfAcceptedAsync()
		{
			if (await PromptForDisconnectAsync(Peripheral))
			{
				await DisconnectAsync();
			}
		}

		async Task<bool> PromptForDisconnectAsync(PeripheralDevice peripheral)
		{
			return await _dialogService.ShowUntitledPromptAsync("ConnectPageDisconnectPrompt", "Yes", "Cancel", translated => string.Format(translated, peripheral.DeviceName));
		}

		async Task<bool> CheckForUpdate(string deviceData, string savedData)
		{
			// An update is offered only when the two strings differ ignoring case, and the prompt
			// is shown only in that case.
			return deviceData.Equals(savedData, StringComparison.OrdinalIgnoreCase) == false &&
				   await _dialogService.ShowPromptAsync("UpdatesAvailableTitle", "ApplyUpdatesText", "Yes", "Cancel");
		}

		public override string ToString()
		{
			return Peripheral.ToString();
		}

		#endregion
	}

	#endregion

	public class DisplayedConnectionStateComparer : IComparer<DisplayedConnectionState>
	{
		#region IComparer implementation

		public int Compare(DisplayedConnectionState x, DisplayedConnectionState y)
		{
			// This is the ascending order, the opposite of CompareTo above. It relies on enum
			// subtraction, which here yields the difference of the underlying values.
			return x - y;
		}

		#endregion
	}
}
