using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>Creates the networks of one kind (CAN adapters, serial ports, TCP/IP).</summary>
    public partial interface INetworksProvider
    {
        IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore);

        bool IsProvidedNetwork(INetwork network);
    }
}
