/*
 * Keeps network properties in a dictionary keyed by network name. It reports no last-used network
 * or CAN network, and it never raises NetworkPropertiesChanged.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.Tests
{
    /// <summary>Network properties kept in memory by network name, as the application's store keeps them in its settings.</summary>
    internal class MemoryPropertiesStore : INetworkPropertiesStore
    {
        public readonly Dictionary<string, INetworkProperties> Saved = new Dictionary<string, INetworkProperties>();

        public event Action NetworkPropertiesChanged;

        public string GetLastUsedNetworkName() => null;

        public string GetLastUsedCanNetworkName() => null;

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
            => Saved.TryGetValue(networkName, out var properties) ? properties : defaultProperties;

        /// <summary>
        /// Saving under an existing name replaces the earlier properties.
        /// </summary>
        public void SaveNetworkProperties(string networkName, INetworkProperties properties) => Saved[networkName] = properties;
    }
}
