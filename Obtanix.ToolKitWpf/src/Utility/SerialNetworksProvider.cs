using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Servlink.Serial;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// INetworksProvider for Serial networks.
    /// </summary>
    internal class SerialNetworksProvider : INetworksProvider
    {
        /// <summary>
        /// The one client given to the constructor goes into every CreateNetworks call, so all
        /// serial networks made here share it.
        /// </summary>
        private SharedSerialClient _sharedSerialClient;

        /// <summary>
        /// Initializes a new instance of <see cref="SerialNetworksProvider"/>.
        /// </summary>
        /// <param name="sharedSerialClient">SharedSerialClient for providing
        /// shared serial networks.</param>
        public SerialNetworksProvider(SharedSerialClient sharedSerialClient)
        {
            _sharedSerialClient = sharedSerialClient;
        }

        /// <summary>
        /// Creates networks.
        /// </summary>
        /// <param name="propertiesStore">Properties store used to store network
        /// properties for each controller.</param>
        /// <returns>INetworks</returns>
        public IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore)
        {
            return ServlinkSerialNetwork.CreateNetworks(propertiesStore, _sharedSerialClient);
        }

        /// <summary>
        /// Determines if a network is a provided network.
        /// </summary>
        /// <param name="network">INetwork to examine.</param>
        /// <returns>True if network was create by this class; otherwise, false.</returns>
        public bool IsProvidedNetwork(INetwork network)
        {
            // This is only a type check. Any ServlinkSerialNetwork counts as provided, even one
            // made by another provider instance.
            return (network is ServlinkSerialNetwork);
        }
    }
}
