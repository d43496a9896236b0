/*
 * Builds Servlink sessions over TCP for the devices asked for, plus the update groups and save
 * operations that go with them. BuildSessions creates a ConnectionBuilder and a Session for each
 * device identifier whose host has no session yet, and hands each session to the caller. Builders,
 * sessions and failure reports all share one synchronization context. Connection failures, whether
 * from a builder or from building the session itself, go through ConnectRequestFailed to the most
 * recent connectFailed callback, until Dispose silences them.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Tcp;

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// Servlink over TCP/IP: builds a session per device (directly, or through an SSH tunnel when the
    /// device's SSH port answers), and the parameters and update groups that speak Servlink.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
    {
        public const int DefaultPortNumber = 666;

        /// <summary>
        /// Taken once per factory; every session and builder made here posts its work onto this
        /// same context.
        /// </summary>
        private readonly SynchronizationContext _synchronizingObject = SynchronizationContextProvider.Singleton.Context;
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();
        /// <summary>
        /// Each BuildSessions call overwrites this, so failures from builders made by earlier calls
        /// reach the latest callback.
        /// </summary>
        private Action<Exception, string> _connectFailed;
        private bool _isDisposed;

        public void Dispose()
        {
            // Only failure reports are stopped; sessions already handed out keep running.
            _isDisposed = true;
        }

        public IParameterBuilder ParameterBuilder => _parameterBuilder;

        public int? DefaultPort => DefaultPortNumber;

        public bool IsPortConfigurable => true;

        public bool CanScanForDevices => false;

        public IParameterPollingGroup CreatePollingGroup()
        {
            // Each polling group builds its update groups through CreateUpdateGroup, passing the
            // polling rate as the priority.
            return new ParameterPollingGroup(null, (session, rate, updated) => CreateUpdateGroup(session, rate, updated));
        }

        public IUpdateGroup CreateUpdateGroup(DataAccess.ISession session, int priority, Action<IUpdateGroup> updated)
        {
            // The cast throws InvalidCastException for a session that is not a Servlink session.
            return new Parameter.UpdateGroup((ISession)session, priority, updated);
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, DataAccess.ISession session, SynchronizationContext synchronizeObject)
        {
            return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session);
        }

        /// <summary>
        /// Each new session starts connecting once the caller's sessionCreated has returned, so the
        /// handlers it adds (credentials, fingerprint) take part from the first attempt.
        /// </summary>
        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptionRequired,
            Action<Exception, string> connectFailed, Action<DataAccess.ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            _connectFailed = connectFailed;

            foreach (var deviceId in deviceIds)
            {
                // The check goes by host alone, so the port of the identifier plays no part in it.
                if (containsSession(deviceId.Host))
                {
                    continue;
                }
                try
                {
                    var connectionBuilder = new ConnectionBuilder(deviceId, ConnectRequestFailed, _synchronizingObject);
                    sessionCreated(new Session(connectionBuilder, interfaceDescriptionRequired, _synchronizingObject));
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Unable to connect to: " + deviceId + "\n" + e, "Servlink");
                    // Posted, so connectFailed runs on the shared context after this loop returns,
                    // and the remaining devices are still built.
                    _synchronizingObject.Post(state => ConnectRequestFailed(e, deviceId.ToString()), null);
                }
            }
        }

        public NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port)
        {
            return new NetworkProperties.DeviceIdentifier(host, port);
        }

        private void ConnectRequestFailed(Exception e, string sessionId)
        {
            if (_isDisposed)
            {
                return;
            }
            _connectFailed?.Invoke(e, sessionId);
        }

        public override string ToString()
        {
            return "Servlink";
        }
    }
}
