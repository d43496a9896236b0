using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;
using Obtanix.Sid;
using Obtanix.Tcp;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKitWpf.Utility;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Connecting: the connection panel is shown while communications are configured; the network
    /// chosen there becomes the application's network (INetworkProvider), its devices are
    /// connected, and the parameters of the device that connects fill the side panel's parameter
    /// tree and feed the pages' visibility rules. One network is used at a time.
    /// </summary>
    public partial class MainViewModel
    {
        private NetworkCollection _networks;
        private INetworksProvider _networksProvider;
        private ConnectionPanelViewModel _connectionPanelViewModel;
        private BindingCache _bindingCache;
        private SaveValuesViewModel _saveValuesViewModel;

        /// <summary>
        /// The panel for choosing a network; null while communications are not configured.
        /// </summary>
        public ConnectionPanelViewModel ConnectionPanelViewModel
        {
            get { return _connectionPanelViewModel; }
            private set
            {
                _connectionPanelViewModel = value;
                SignalPropertyChanged(nameof(ConnectionPanelViewModel));
            }
        }

        /// <summary>
        /// True while a network is in use.
        /// </summary>
        public bool IsConnected => _network != null;

        #region IConnectionViewModel

        public bool ShowingConfigurationPanel => ConfiguringCommunications;

        public void CancelConnectionConfiguration()
        {
            ConfiguringCommunications = false;
        }

        /// <summary>
        /// Connects the devices of the network chosen in the connection panel. A request for the
        /// network in use connects its further devices; another network is refused while one is
        /// in use.
        /// </summary>
        public void DeviceConnectionRequested(INetwork network)
        {
            ConfiguringCommunications = false;
            if (network == null)
            {
                return;
            }

            if (_network != null && !ReferenceEquals(network, _network))
            {
                _userInteraction.InformUser(_productName, "Connection can be made with only one network at a time.");
                return;
            }

            NetworkPropertiesStore.Singleton.LastUsedNetworkName = network.ToString();
            if (_network == null)
            {
                _network = network;
                _network.DeviceCreated += DeviceCreated;
                _network.SessionCreated += SessionCreated;
                _network.Disconnected += NetworkDisconnected;
                _network.Disposed += NetworkDisconnected;
                // The devices are bound to the tool's devices they stand for as they connect; the
                // values of bound devices are saved.
                _bindingCache = new BindingCache();
                _bindingCache.BindingCreated += _bindingCache.Add;
                _saveValuesViewModel = new SaveValuesViewModel(_network, _bindingCache, _userInteraction);
                NetworkChangedNotify();
            }

            Trace.WriteLine("Connecting on " + network + ".");
            _network.Connect(true, ConnectFailed);
        }

        #endregion

        public bool CanDisconnect()
        {
            return IsConnected;
        }

        /// <summary>
        /// Disconnects the devices of the network in use; the network is released once it reports
        /// the disconnection.
        /// </summary>
        public void Disconnect()
        {
            _network?.Disconnect();
        }

        public bool CanSaveValues()
        {
            return _saveValuesViewModel != null && _saveValuesViewModel.CanSaveValues();
        }

        /// <summary>
        /// Saves the values of a connected device in its non-volatile memory (the device chosen
        /// where several are connected).
        /// </summary>
        public void SaveValues()
        {
            _saveValuesViewModel?.SaveValues();
        }

        public bool CanChangePassword()
        {
            return AccountSession != null;
        }

        /// <summary>
        /// Changes the password of the account a device is logged in with.
        /// </summary>
        public void ChangePassword()
        {
            var session = AccountSession;
            if (session == null)
            {
                return;
            }

            var changePasswordViewModel = new ChangePasswordViewModel(_network, session, (Servlink.AccountBasedSecurity)session.Security, _userInteraction);
            try
            {
                _userInteraction.ShowDialog(changePasswordViewModel);
            }
            finally
            {
                changePasswordViewModel.Dispose();
            }
        }

        /// <summary>
        /// The connected session whose device has accounts; null where there is none.
        /// </summary>
        private ISession AccountSession => _network?.Sessions.FirstOrDefault(session => session.Security is Servlink.AccountBasedSecurity);

        /// <summary>
        /// The networks offered: TCP/IP, the CAN channels and the serial ports of the shared
        /// serial host (none while it has not answered).
        /// </summary>
        private NetworkCollection Networks
        {
            get
            {
                if (_networks == null)
                {
                    var sharedSerialClient = (SharedSerialClient)GetService(typeof(SharedSerialClient));
                    _networksProvider = sharedSerialClient != null
                        ? (INetworksProvider)new SerialNetworksProvider(sharedSerialClient)
                        : new NullNetworksProvider();
                    _networks = NetworkCollection.CreateNetworks(_networksProvider, this);
                }

                return _networks;
            }
        }

        /// <summary>
        /// Shows or drops the connection panel as ConfiguringCommunications changes.
        /// </summary>
        private void ConfiguringCommunicationsChanged()
        {
            if (ConfiguringCommunications && ConnectionPanelViewModel == null)
            {
                // The networks are built first; they choose the networks provider.
                var networks = Networks;
                ConnectionPanelViewModel = new ConnectionPanelViewModel(_networksProvider, networks, this, NetworkPropertiesStore.Singleton, this, _userInteraction);
            }
            else if (!ConfiguringCommunications && ConnectionPanelViewModel != null)
            {
                ConnectionPanelViewModel.Dispose();
                ConnectionPanelViewModel = null;
            }
        }

        /// <summary>
        /// The ToolKit API asked for a quick tool of the Servlink device at an address: the TCP/IP
        /// network connects to it with what the request brings, and the quick tool is made from
        /// the device's SID once the device has connected.
        /// </summary>
        private void QuickToolDeviceConnectionRequested()
        {
            var network = Networks[TcpNetwork.NetworkName];
            var properties = (NetworkProperties)network.Properties;
            properties.SelectedProtocol = properties.Protocols.OfType<Servlink.Tcp.ApplicationProtocolFactory>().First();
            ExternalApi.SetupConnectionHandling(network, _toolController);
            DeviceConnectionRequested(network);
            if (!ReferenceEquals(network, _network))
            {
                ExternalApi.QuickToolOpeningFailed();
            }
        }

        /// <summary>
        /// While the ToolKit API waits for its quick tool, a device that cannot be connected fails it.
        /// </summary>
        private void FailRequestedQuickTool()
        {
            if (ExternalApi != null && ExternalApi.IsQuickToolRequestOriginatedFrom)
            {
                ExternalApi.QuickToolOpeningFailed();
                Disconnect();
            }
        }

        private void OpenRequestedQuickTool(Device device)
        {
            if (ToolOpen || ExternalApi == null || !ExternalApi.IsQuickToolRequestOriginatedFrom)
            {
                return;
            }

            if (device.Session.SupportsSecurityLogIn)
            {
                _toolController.SecurityCredentialsProvider?.Invoke(device);
            }

            _fileManagementService.NewQuickTool(device.SidDocument);
            if (!IsQuickToolOpen)
            {
                Disconnect();
            }
        }

        private void ConnectFailed(string deviceId)
        {
            FailRequestedQuickTool();
            SynchronizationContextProvider.Singleton.Context.Post(state =>
                _userInteraction.DisplayError(_productName, string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", deviceId)), null);
        }

        private void DeviceCreated(Device device)
        {
            device.ParameterDocumentAvailable += ParameterDocumentAvailable;
            device.ParameterDocumentUnavailable += ParameterDocumentUnavailable;
            device.Disposed += DeviceDisposed;
        }

        private void DeviceDisposed(Device device)
        {
            device.ParameterDocumentAvailable -= ParameterDocumentAvailable;
            device.ParameterDocumentUnavailable -= ParameterDocumentUnavailable;
            device.Disposed -= DeviceDisposed;
        }

        /// <summary>
        /// The parameters of the device that connected are offered in the side panel, and the
        /// visibility rules of the pages and folders read their parameters from it; the device is
        /// bound to the tool's device of the view shown; a quick tool the ToolKit API asked for is
        /// made from it, else a device with security the user is not logged in to asks for a login.
        /// </summary>
        private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            var device = _network?.Devices.FirstOrDefault(candidate => ReferenceEquals(candidate.ParameterDocument, parameterDocument));
            var parameterDescriptors = parameterDocument.SidDocument.ParameterDescriptors.Values.OfType<IParameterDescriptor>().ToList();
            SideTabViewModel.SetParameterDescriptors(device?.DeviceName, parameterDescriptors, parameterDocument as IDescriptorProvider);
            PagesViewModel.ParameterDocumentAvailable(parameterDocument);
            if (device == null)
            {
                return;
            }

            _bindingCache.OnlineView = _fileManagementService.ToolDocument?.CurrentOnlineView;
            _bindingCache.RestoreBindings(new[] { device.Session });
            if (ExternalApi != null && ExternalApi.IsQuickToolRequestOriginatedFrom)
            {
                // A quick tool the ToolKit API asked for logs in with the request's credentials.
                SynchronizationContextProvider.Singleton.Context.Post(state => OpenRequestedQuickTool(device), null);
            }
            else if (device.Session.SupportsSecurityLogIn && !device.Session.Security.IsLoggedInWithCredentials)
            {
                ((WpfUserInteraction)_userInteraction).PromptForSecurityCredentials(device, SynchronizationContextProvider.Singleton.Context);
            }
        }

        private void ParameterDocumentUnavailable(IParameterDocument parameterDocument)
        {
            PagesViewModel.ParameterDocumentUnavailable(parameterDocument);
        }

        private void NetworkDisconnected(INetwork network)
        {
            if (!ReferenceEquals(network, _network))
            {
                return;
            }

            Trace.WriteLine("Disconnected from " + network + ".");
            _network.DeviceCreated -= DeviceCreated;
            _network.SessionCreated -= SessionCreated;
            _network.Disconnected -= NetworkDisconnected;
            _network.Disposed -= NetworkDisconnected;
            foreach (var device in _network.Devices)
            {
                DeviceDisposed(device);
            }

            _network = null;
            _saveValuesViewModel.Dispose();
            _saveValuesViewModel = null;
            _bindingCache = null;
            SideTabViewModel.NetworkDisconnected();
            NetworkChangedNotify();
        }

        private void NetworkChangedNotify()
        {
            _networkChanged?.Invoke(_network);
            SignalPropertyChanged(nameof(Network));
            SignalPropertyChanged(nameof(IsConnected));
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
