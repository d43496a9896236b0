using System;
using System.Threading;
using Obtanix.Can;
using Obtanix.DataAccess;
using static Obtanix.Can.XcpProtocolProperties;

namespace Obtanix.Xcp.Can
{
    /// <summary>
    /// XCP on CAN: the CAN network chooses it for XcpProtocolProperties and hands it the open
    /// channel; it builds one session for the device whose command and response identifiers the
    /// properties name.
    /// </summary>
    public class ApplicationProtocolFactory : ICanApplicationProtocolFactory
    {
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();

        public IParameterBuilder ParameterBuilder
        {
            get { return _parameterBuilder; }
        }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return protocolProperties is XcpProtocolProperties;
        }

        /// <summary>
        /// The response identifier is known only when the sessions are built, so every frame is
        /// admitted; each session's transport channel keeps the frames of its response identifier.
        /// </summary>
        public void ConfigureMessageFilter(ICanChannel canChannel)
        {
            canChannel.ReceiveFilterAllow(0, 0, false);
            canChannel.ReceiveFilterAllow(0, 0, true);
        }

        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptionRequired,
            Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            DeviceIdentifier deviceId = ((XcpProtocolProperties)protocolProperties).DeviceId;
            // A session is known by its command identifier (Session.Identifier).
            if (containsSession(deviceId.CommandId.ToString()))
            {
                return;
            }
            try
            {
                sessionCreated(new Session(new TransportChannelBuilder(channel, deviceId), interfaceDescriptionRequired));
            }
            catch (Exception e)
            {
                connectFailed(e);
            }
        }

        /// <summary>The session is built at once in BuildSessions, so nothing is left to stop.</summary>
        public void AbortBuildingSessions()
        {
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, SynchronizationContext synchronizeObject)
        {
            return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session);
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }

        public void Dispose()
        {
            AbortBuildingSessions();
        }

        public override string ToString()
        {
            return "XCP";
        }
    }
}
