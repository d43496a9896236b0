using System;

namespace Obtanix.DataAccess
{
    /// <summary>The settings of one application protocol on a network (e.g. CANopen timeout).</summary>
    public partial interface IProtocolProperties
    {
        event Action PropertyChanged;

        bool AreValid { get; }

        bool SupportsMultipleConnections { get; }

        bool SupportsLoadingApplication { get; }

        IProtocolProperties DeepCopy();
    }
}
