using System;

namespace Obtanix.DataAccess
{
    /// <summary>Keeps network properties by network name (the user's options file, or a fixed set).</summary>
    public partial interface INetworkPropertiesStore
    {
        /// <summary>Raised when the stored properties were replaced, e.g. by options edited elsewhere.</summary>
        event Action NetworkPropertiesChanged;

        string GetLastUsedNetworkName();

        string GetLastUsedCanNetworkName();

        /// <summary>The stored properties, or defaultProperties when none are stored.</summary>
        INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties);

        void SaveNetworkProperties(string networkName, INetworkProperties properties);
    }
}
