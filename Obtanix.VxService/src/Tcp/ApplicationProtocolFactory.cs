/*
 * Provides the VxService protocol's fixed settings to a TCP network and builds one session for
 * each device identifier whose host has no session yet. The port is fixed at 667 and cannot be
 * configured, and device scanning is allowed. Polling groups and parameter builders are null
 * objects. BuildSessions stores the caller's failure callback, and each Session it creates reports
 * through ConnectRequestFailed. Once Dispose has run, those failure reports are dropped instead of
 * being forwarded.
 */
using Obtanix.DataAccess;
using Obtanix.Tcp;
using System;
using System.Threading;

namespace Obtanix.VxService.Tcp
{
    public class ApplicationProtocolFactory : ITcpApplicationProtocolFactory
    {
        /// <summary>
        /// UpdateLoaderFactory also uses this constant to build the identifier for the host it
        /// updates.
        /// </summary>
        public const int DefaultPortNumber = 667;

        /// <summary>
        /// Each BuildSessions call replaces this callback, so sessions built by earlier calls also
        /// report through the newest one.
        /// </summary>
        private Action<Exception, string> _connectFailed;
        /// <summary>
        /// Only ConnectRequestFailed reads this flag, to silence failure reports that arrive after
        /// disposal.
        /// </summary>
        private bool _isDisposed;

        public void Dispose()
        {
            _isDisposed = true;
        }

        public int? DefaultPort
        {
            get { return DefaultPortNumber; }
        }

        public bool IsPortConfigurable
        {
            get { return false; }
        }

        public bool CanScanForDevices
        {
            get { return true; }
        }

        public Obtanix.DataAccess.IParameterPollingGroup CreatePollingGroup()
        {
            return new NullParameterPollingGroup();
        }

        public void BuildSessions(NetworkProperties.DeviceIdentifier[] deviceIds, bool interfaceDescriptoinRequired, Action<Exception, string> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            _connectFailed = connectFailed;

            foreach (NetworkProperties.DeviceIdentifier id in deviceIds)
            {
                // Duplicates are judged by host alone, so two identifiers with the same host and
                // different ports yield a single session.
                if (containsSession(id.Host) == false)  // Skip duplicates
                {
                    try
                    {
                        var connectionBuilder = new ConnectionBuilder(id);
                        // The session gets ConnectRequestFailed instead of the caller's callback,
                        // so its reports pass through the disposal check first.
                        var session = new Session(connectionBuilder, ConnectRequestFailed);
                        sessionCreated(session);    // Will cause interface descriptions to be requested.
                    }
                    catch (Exception e)
                    {
                        // The data for the device identifier was insufficient to build a device identifier.
                        ConnectRequestFailed(e, id.ToString());
                        // Skips the identifier that cannot be built. The remaining
                        // devices are still attempted.
                        continue;
                    }
                }
            }
        }

        public NetworkProperties.DeviceIdentifier CreateDeviceIdentifier(string host, int port)
        {
            // The alias is set to the host, so the identifier shows the host name wherever the
            // alias is used.
            return new NetworkProperties.DeviceIdentifier(host, port) { Alias = host };
        }

        public IParameterBuilder ParameterBuilder
        {
            get { return new NullParameterBuilder(); }
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, SynchronizationContext synchronizeObject)
        {
            throw new NotImplementedException();
        }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            throw new NotImplementedException();
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            throw new NotImplementedException();
        }

        private void ConnectRequestFailed(Exception e, string sessionId)
        {
            // Checked before _connectFailed is used, so a session failing after Dispose produces
            // no callback.
            if (_isDisposed)
            {
                // We disposed ourselves: We aren't expecting a response.
                return;
            }

            // Currently, only the session creation causes connect failures.  This is
            // equivalent to the device being already connected to a session.
            _connectFailed(e, sessionId);
        }

        public override string ToString()
        {
            return "VxService";
        }
    }
}
