using System;

namespace Obtanix.DataAccess
{
    /// <summary>The network the application currently uses.</summary>
    public partial interface INetworkProvider
    {
        INetwork Network { get; }

        event Action<INetwork> NetworkChanged;
    }
}
