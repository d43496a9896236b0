using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The choice of the network to connect with: the networks of the application, the one
    /// selected (at first the one used last) and its properties. A network whose properties can
    /// scan for devices shows the scan while it is selected, until StopScanningDevices (as the
    /// connection starts or is cancelled). RefreshNetworks reads the serial ports again (the
    /// networks of the networks provider are made once, with the collection).
    /// </summary>
    public class NetworkSelectionViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly INetworkPropertiesStore _networkPropertiesStore;
        private readonly IServiceProvider _serviceProvider;
        private INetwork _selectedNetwork;
        private bool _scanningStopped;
        private bool _disposed;

        public NetworkSelectionViewModel(NetworkCollection networks, bool loadingApplication, INetworkPropertiesStore networkPropertiesStore,
            IServiceProvider serviceProvider, INetworksProvider networksProvider, IUserInteraction userInteraction)
        {
            Networks = networks;
            LoadingApplication = loadingApplication;
            _networkPropertiesStore = networkPropertiesStore;
            _serviceProvider = serviceProvider;
            SelectedNetwork = DefaultNetwork();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public NetworkCollection Networks { get; }

        /// <summary>The networks are chosen to load an application into a device.</summary>
        public bool LoadingApplication { get; }

        public INetwork SelectedNetwork
        {
            get { return _selectedNetwork; }
            set
            {
                if (_selectedNetwork == value)
                {
                    return;
                }
                if (_selectedNetwork != null)
                {
                    _selectedNetwork.PropertyChanged -= SelectedNetworkPropertyChanged;
                }
                _selectedNetwork = value;
                if (_selectedNetwork != null)
                {
                    _selectedNetwork.PropertyChanged += SelectedNetworkPropertyChanged;
                }
                _scanningStopped = false;
                SignalPropertyChanged(nameof(SelectedNetwork));
                SignalPropertyChanged(nameof(SelectedNetworkProperties));
                SignalPropertyChanged(nameof(IsScanningDevices));
                SignalPropertyChanged(nameof(CanConnect));
            }
        }

        public INetworkProperties SelectedNetworkProperties => _selectedNetwork?.Properties;

        public bool CanConnect => _selectedNetwork != null && _selectedNetwork.CanConnect;

        /// <summary>The selected network scans for the devices on it.</summary>
        public bool IsScanningDevices => !_scanningStopped && _selectedNetwork != null && _selectedNetwork.Properties.CanScanForDevices;

        /// <summary>Networks are read again only while none of the serial ones is in use.</summary>
        public bool CanRefreshNetworks => !_disposed && Networks.OfType<ServlinkSerialNetwork>().All(network => network.ConnectedDeviceCount == 0);

        public void StopScanningDevices()
        {
            if (_scanningStopped)
            {
                return;
            }
            _scanningStopped = true;
            SignalPropertyChanged(nameof(IsScanningDevices));
        }

        /// <summary>Reads the serial ports again (one may have come or gone); the selection stays where its network does.</summary>
        public void RefreshNetworks()
        {
            if (!CanRefreshNetworks)
            {
                return;
            }
            var selectedName = _selectedNetwork?.ToString();
            var sharedSerialClient = (SharedSerialClient)_serviceProvider.GetService(typeof(SharedSerialClient));
            Networks.RefreshSerialPorts(SynchronizationContext.Current, sharedSerialClient);
            SelectedNetwork = (selectedName == null ? null : Networks[selectedName]) ?? DefaultNetwork();
            SignalPropertyChanged(nameof(Networks));
        }

        public void Dispose()
        {
            _disposed = true;
            if (_selectedNetwork != null)
            {
                _selectedNetwork.PropertyChanged -= SelectedNetworkPropertyChanged;
            }
        }

        private INetwork DefaultNetwork()
        {
            var lastUsed = _networkPropertiesStore?.GetLastUsedNetworkName();
            return (string.IsNullOrEmpty(lastUsed) ? null : Networks[lastUsed]) ?? Networks.FirstOrDefault();
        }

        private void SelectedNetworkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(nameof(CanConnect));
            SignalPropertyChanged(nameof(IsScanningDevices));
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
