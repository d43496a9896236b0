using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// INetworksProvider that provides no networks.  Useful for unit testing when
    /// not concerned with networks.
    /// </summary>
    internal class NullNetworksProvider : INetworksProvider
    {
        /// <summary>
        /// Returns a new empty list on every call, so callers share no state.
        /// </summary>
        public IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore)
        {
            return new List<INetwork>();
        }

        /// <summary>
        /// This provider claims no network, so every network belongs to some other provider.
        /// </summary>
        public bool IsProvidedNetwork(INetwork network)
        {
            return false;
        }
    }
}
