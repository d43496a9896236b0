using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;
using Obtanix.Tcp;
using CanOpenProtocol = Obtanix.CanOpen.ApplicationProtocolFactory;
using ServlinkTcpProtocol = Obtanix.Servlink.Tcp.ApplicationProtocolFactory;
using XcpCanProtocol = Obtanix.Xcp.Can.ApplicationProtocolFactory;
using XcpTcpProtocol = Obtanix.Xcp.Tcp.ApplicationProtocolFactory;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The networks the application can connect with: TCP/IP (Servlink and XCP), one network per
    /// CAN adapter channel (CANopen and XCP on CAN), and the networks of the networks provider
    /// (the serial ports). Networks are found by name (their ToString, e.g. "TCP/IP" or a port
    /// name). Their properties are kept in the INetworkPropertiesStore of the service provider.
    /// </summary>
    public class NetworkCollection : ObservableCollection<INetwork>
    {
        private readonly INetworksProvider _networksProvider;
        private readonly INetworkPropertiesStore _propertiesStore;

        private NetworkCollection(INetworksProvider networksProvider, INetworkPropertiesStore propertiesStore)
        {
            _networksProvider = networksProvider;
            _propertiesStore = propertiesStore;
        }

        /// <summary>
        /// Builds the networks; the protocols of a network are offered in the order given here
        /// (TCP/IP: Servlink, then XCP; CAN: CANopen, then XCP).
        /// </summary>
        public static NetworkCollection CreateNetworks(INetworksProvider networksProvider, IServiceProvider serviceProvider)
        {
            var propertiesStore = (INetworkPropertiesStore)serviceProvider.GetService(typeof(INetworkPropertiesStore));
            var networks = new NetworkCollection(networksProvider, propertiesStore);
            networks.Add(new TcpNetwork(propertiesStore, new ITcpApplicationProtocolFactory[] { new ServlinkTcpProtocol(), new XcpTcpProtocol() }));
            networks.AddCanNetworks();
            networks.AddProvidedNetworks();
            return networks;
        }

        /// <summary>The network of that name, or null.</summary>
        public INetwork this[string networkName]
        {
            get { return this.FirstOrDefault(network => string.Equals(network.ToString(), networkName, StringComparison.OrdinalIgnoreCase)); }
        }

        public bool Contains(string networkName)
        {
            return this[networkName] != null;
        }

        /// <summary>Replaces the serial networks with those of the shared serial host's client (none without a client).</summary>
        public void RefreshSerialPorts(SynchronizationContext synchronizer, SharedSerialClient sharedSerialClient)
        {
            foreach (var network in this.OfType<ServlinkSerialNetwork>().Where(n => n.ConnectedDeviceCount == 0).ToList())
            {
                Remove(network);
                network.Dispose();
            }
            foreach (var network in ServlinkSerialNetwork.CreateNetworks(_propertiesStore, sharedSerialClient))
            {
                if (Contains(network.ToString()))
                {
                    network.Dispose();
                }
                else
                {
                    Add(network);
                }
            }
        }

        private void AddCanNetworks()
        {
            foreach (var network in CreateCanNetworks())
            {
                Add(network);
            }
        }

        private void AddProvidedNetworks()
        {
            foreach (var network in CreateProvidedNetworks())
            {
                Add(network);
            }
        }

        private IEnumerable<INetwork> CreateCanNetworks()
        {
            return CanNetwork.CreateNetworks(_propertiesStore, new ICanApplicationProtocolFactory[] { new CanOpenProtocol(), new XcpCanProtocol() }, false);
        }

        private IEnumerable<INetwork> CreateProvidedNetworks()
        {
            return _networksProvider == null ? Enumerable.Empty<INetwork>() : _networksProvider.CreateNetworks(_propertiesStore).ToList();
        }
    }
}
