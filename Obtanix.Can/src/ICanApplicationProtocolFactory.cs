using System;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    /// <summary>
    /// A protocol over CAN (CANopen, XCP on CAN). CanNetwork picks the first factory compatible
    /// with the selected protocol properties, opens the channel and lets the factory build the
    /// sessions of the devices it finds on the bus.
    /// </summary>
    public interface ICanApplicationProtocolFactory : IApplicationProtocolFactory
    {
        bool IsCompatible(IProtocolProperties protocolProperties);

        /// <summary>Sets the receive filter of a newly opened channel to the frames the protocol uses.</summary>
        void ConfigureMessageFilter(ICanChannel canChannel);

        void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired,
            Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession);

        /// <summary>Stops building sessions and releases the channel; safe to call more than once.</summary>
        void AbortBuildingSessions();
    }
}
