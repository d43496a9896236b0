using System;

namespace Obtanix.Can
{
    /// <summary>
    /// One channel of a CAN adapter, as CanNetwork lists it. CreateChannel opens the channel at
    /// the network's baud rates and lets the protocol factory set the receive filter.
    /// </summary>
    public interface ICanChannelBuilder
    {
        /// <summary>The adapter and channel name, unique among the builders; the network's name.</summary>
        string CanChannelIdentifier { get; }

        bool SupportsCanFd { get; }

        /// <exception cref="Exception">The channel could not be opened.</exception>
        ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, CanNetwork.NetworkProperties properties,
            Action<string> connectFailed);
    }
}
