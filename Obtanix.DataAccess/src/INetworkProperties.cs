using System;

namespace Obtanix.DataAccess
{
    /// <summary>The settings of one network (adapter, protocol, devices), kept by an INetworkPropertiesStore.</summary>
    public partial interface INetworkProperties
    {
        event Action NetworkPropertyChanged;

        bool AreValid { get; }

        bool CanScanForDevices { get; }
    }
}
