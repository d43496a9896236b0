using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;
using Obtanix.Sid;
using Obtanix.ToolKit.Communications;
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

        private void ConnectFailed(string deviceId)
        {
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
        /// visibility rules of the pages and folders read their parameters from it.
        /// </summary>
        private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            var device = _network?.Devices.FirstOrDefault(candidate => ReferenceEquals(candidate.ParameterDocument, parameterDocument));
            var parameterDescriptors = parameterDocument.SidDocument.ParameterDescriptors.Values.OfType<IParameterDescriptor>().ToList();
            SideTabViewModel.SetParameterDescriptors(device?.DeviceName, parameterDescriptors, parameterDocument as IDescriptorProvider);
            PagesViewModel.ParameterDocumentAvailable(parameterDocument);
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
