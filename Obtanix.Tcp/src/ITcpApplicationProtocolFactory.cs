using System;
using Obtanix.DataAccess;

namespace Obtanix.Tcp
{
    /// <summary>A protocol that reaches its devices over TCP/IP by host and port.</summary>
    public partial interface ITcpApplicationProtocolFactory : IApplicationProtocolFactory
    {
        /// <summary>The port the protocol listens on by default; null when it has none.</summary>
        int? DefaultPort { get; }

        bool IsPortConfigurable { get; }

        bool CanScanForDevices { get; }

        IParameterPollingGroup CreatePollingGroup();

        /// <summary>
        /// Builds a session for each device not yet connected (containsSession answers by host);
        /// each goes to sessionCreated, a failure to connectFailed with the device.
        /// </summary>
        void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptionRequired, Action<Exception, string> connectFailed,
            Action<ISession> sessionCreated, ContainsSessionDelegate containsSession);

        NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port);
    }
}
