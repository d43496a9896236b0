using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Connects a network and builds the device the caller works with, asking the caller through
    /// its events for what it cannot decide itself. Build connects the network (after
    /// RequestForNetworkSelection when none was given) and answers the sessions' requests:
    /// credentials and host keys go to CredentialsRequested and FingerPrintConfirmationRequested;
    /// the SID of a session is taken from the ISidDocumentProvider service, else read from the
    /// device where the protocol offers it, else asked for with RequestForSidDocument. A connected
    /// session is offered with RequestToSelectDevice (or taken at once when it is the device used
    /// before); the chosen device logs in through RequestForSecurityLogin, and finished gets the
    /// network, the session and the device's parameter document. Without parameters to provide
    /// the device connects without interface description (for loading an application).
    /// Everything runs on the synchronization context of the network's sessions; failed reports
    /// the first failure, and nothing is reported after it. Disposing disconnects the sessions
    /// this build connected.
    /// </summary>
    public class DeviceBuilder : IDisposable
    {
        public delegate void DeviceBuilderFinishedDelegate(INetwork network, ISession session, IParameterDocument parameterDocument);

        private readonly bool _provideParameters;
        private readonly IServiceProvider _serviceProvider;
        private readonly List<ISession> _sessions = new List<ISession>();
        private readonly List<ISession> _sessionsCreated = new List<ISession>();
        private readonly List<ISession> _sidRequests = new List<ISession>();
        private DeviceBuilderFinishedDelegate _finished;
        private Action<string> _failed;
        private INetwork _network;
        private Device _device;
        private bool _isConnecting;
        private bool _isFinished;
        private bool _isDisposed;

        /// <param name="network">The network to connect; null to ask for one (RequestForNetworkSelection).</param>
        /// <param name="provideParameters">True to build the device's parameter document from its SID.</param>
        /// <param name="finished">Called with the network, the chosen session and its parameter document.</param>
        /// <param name="failed">Called with the reason the device could not be built.</param>
        /// <param name="serviceProvider">Serves the ISidDocumentProvider of the application, if it has one.</param>
        public DeviceBuilder(INetwork network, bool provideParameters, DeviceBuilderFinishedDelegate finished, Action<string> failed, IServiceProvider serviceProvider)
        {
            _network = network;
            _provideParameters = provideParameters;
            _finished = finished;
            _failed = failed;
            _serviceProvider = serviceProvider;
        }

        /// <summary>Asks for a network; answered with ContinueWithNetwork.</summary>
        public event Action RequestForNetworkSelection;

        /// <summary>Asks for the SID of the session's application; answered with ContinueWithSidDocument (or not, to skip the session).</summary>
        public event Action<ISession> RequestForSidDocument;

        /// <summary>Offers the network's connected sessions; answered with ContinueWithDevice.</summary>
        public event Action<INetwork> RequestToSelectDevice;

        /// <summary>The link to the device being built was lost; the session reconnects by itself.</summary>
        public event Action<INetwork> DeviceReconnecting;

        /// <summary>Asks for the login of the chosen device; answered with ContinueWithSecurity.</summary>
        public event Action<Device> RequestForSecurityLogin;

        /// <summary>Asks for an account login to the device before the connection is made.</summary>
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        /// <summary>Asks whether the device's host key can be trusted.</summary>
        public event Action<FingerPrint, Action<FingerPrint>> FingerPrintConfirmationRequested;

        /// <summary>The device network id of the device chosen last; a session of that id is taken without asking.</summary>
        public string PreviouslyUsedDeviceNetworkId { get; set; }

        public void Build()
        {
            if (_network != null)
            {
                Connect();
            }
            else if (RequestForNetworkSelection != null)
            {
                RequestForNetworkSelection();
            }
            else
            {
                Fail("No network was selected.");
            }
        }

        public void ContinueWithNetwork(INetwork network)
        {
            if (_isFinished || _isConnecting)
            {
                return;
            }
            if (network == null)
            {
                Fail("No network was selected.");
                return;
            }
            _network = network;
            Connect();
        }

        /// <summary>The SID for the session that asked for it (the one of that application, else the last one that asked).</summary>
        public void ContinueWithSidDocument(ISidDocument sidDocument)
        {
            if (_isFinished || sidDocument == null)
            {
                return;
            }
            var session = _sidRequests.LastOrDefault(s => sidDocument.Identifier.Equals(s.ApplicationId)) ?? _sidRequests.LastOrDefault();
            if (session == null)
            {
                return;
            }
            _sidRequests.Remove(session);
            AssignSidDocument(session, sidDocument);
        }

        /// <summary>The device chosen; its tool device map, when given, binds its parameter document.</summary>
        public void ContinueWithDevice(DeviceBinding binding)
        {
            if (_isFinished || _device != null || binding == null)
            {
                return;
            }
            var session = binding.Session;
            var device = session == null ? null : _network.GetDevice(session);
            if (device == null || !session.IsConnected)
            {
                Fail("The device " + session?.DeviceNetworkId + " is not connected on " + _network + ".");
                return;
            }

            _device = device;
            PreviouslyUsedDeviceNetworkId = session.DeviceNetworkId;
            if (binding.ToolDeviceToSpecificationsMap != null)
            {
                _device.ToolDeviceToSidSpecificationsMap = binding.ToolDeviceToSpecificationsMap;
            }

            if (_provideParameters && session.SupportsSecurityLogIn && RequestForSecurityLogin != null)
            {
                RequestForSecurityLogin(_device);
                return;
            }
            ContinueWithSecurity();
        }

        /// <summary>The login of the chosen device is done (or skipped): the build finishes.</summary>
        public void ContinueWithSecurity()
        {
            if (_isFinished || _device == null)
            {
                return;
            }
            _isFinished = true;
            StopListening();
            var finished = _finished;
            _finished = null;
            _failed = null;
            finished?.Invoke(_network, _device.Session, _device.ParameterDocument);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _isFinished = true;
            _finished = null;
            _failed = null;
            StopListening();

            var sessions = _sessionsCreated.Where(session => !session.IsDisposed && _network.OwnsSession(session)).ToArray();
            if (sessions.Length > 0)
            {
                _network.Disconnect(sessions);
            }
        }

        private void Connect()
        {
            if (!_network.CanConnect)
            {
                Fail(_network + " cannot connect.");
                return;
            }

            _isConnecting = true;
            _network.SessionCreated += SessionCreated;
            _network.Disconnected += NetworkDisconnected;

            // A network already connected keeps its sessions: they are offered as they are.
            foreach (var session in _network.Sessions)
            {
                Listen(session);
            }
            foreach (var session in _network.Sessions.Where(s => s.IsConnected).ToList())
            {
                SessionConnected(session, false);
            }

            if (!_isFinished)
            {
                _network.Connect(_provideParameters, ConnectFailed);
            }
        }

        private void SessionCreated(ISession session)
        {
            _sessionsCreated.Add(session);
            Listen(session);
        }

        private void Listen(ISession session)
        {
            if (_sessions.Contains(session))
            {
                return;
            }
            _sessions.Add(session);
            session.CredentialsRequested += SessionCredentialsRequested;
            session.FingerPrintConfirmationRequested += SessionFingerPrintConfirmationRequested;
            session.SidRequested += SessionSidRequested;
            session.Reconnecting += SessionReconnecting;
            session.Aborted += SessionEnded;
            session.Disposed += SessionEnded;
            session.Connected += SessionConnected;
        }

        private void StopListening(ISession session)
        {
            _sessions.Remove(session);
            _sidRequests.Remove(session);
            session.CredentialsRequested -= SessionCredentialsRequested;
            session.FingerPrintConfirmationRequested -= SessionFingerPrintConfirmationRequested;
            session.SidRequested -= SessionSidRequested;
            session.Reconnecting -= SessionReconnecting;
            session.Aborted -= SessionEnded;
            session.Disposed -= SessionEnded;
            session.Connected -= SessionConnected;
        }

        private void StopListening()
        {
            foreach (var session in _sessions.ToList())
            {
                StopListening(session);
            }
            if (_network != null && _isConnecting)
            {
                _network.SessionCreated -= SessionCreated;
                _network.Disconnected -= NetworkDisconnected;
            }
        }

        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested != null)
            {
                CredentialsRequested(session, credentialsSupplied);
            }
            else
            {
                credentialsSupplied(null);
            }
        }

        private void SessionFingerPrintConfirmationRequested(ISession session, FingerPrint fingerPrint, Action<FingerPrint> fingerPrintConfirmed)
        {
            if (FingerPrintConfirmationRequested != null)
            {
                FingerPrintConfirmationRequested(fingerPrint, fingerPrintConfirmed);
            }
            else
            {
                // Nobody to ask: an unknown host key is not trusted.
                fingerPrint.CanTrust = false;
                fingerPrintConfirmed(fingerPrint);
            }
        }

        private void SessionSidRequested(ISession session)
        {
            if (_isFinished)
            {
                return;
            }
            if (!_provideParameters)
            {
                AssignSidDocument(session, new NullSidDocument(session.ApplicationId));
                return;
            }

            var sidProvider = _serviceProvider?.GetService(typeof(ISidDocumentProvider)) as ISidDocumentProvider;
            ISidDocument sidDocument = null;
            try
            {
                sidDocument = sidProvider?.GetSidDocument(session.ApplicationId);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("The SID of " + session.ApplicationId + " could not be opened: " + e.Message, GetType().FullName);
            }
            if (sidDocument != null)
            {
                AssignSidDocument(session, sidDocument);
                return;
            }

            if (session.GetSidFromDevice(sidProvider, failure => Fail("The SID could not be read from " + session.DeviceNetworkId + ": " + failure)))
            {
                return;
            }

            if (RequestForSidDocument != null)
            {
                _sidRequests.Add(session);
                RequestForSidDocument(session);
                return;
            }
            Fail("No SID was found for " + session.ApplicationId + ".");
        }

        private void AssignSidDocument(ISession session, ISidDocument sidDocument)
        {
            if (session.IsDisposed)
            {
                return;
            }
            try
            {
                session.SidDocument = sidDocument;
            }
            catch (InvalidOperationException)
            {
                Fail("The SID " + sidDocument.Identifier + " does not describe the application " + session.ApplicationId + " of " + session.DeviceNetworkId + ".");
            }
        }

        private void SessionConnected(ISession session, bool wasReconnecting)
        {
            if (_isFinished || _device != null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(PreviouslyUsedDeviceNetworkId) && PreviouslyUsedDeviceNetworkId == session.DeviceNetworkId)
            {
                ContinueWithDevice(new DeviceBinding(session, null));
                return;
            }
            if (RequestToSelectDevice != null)
            {
                RequestToSelectDevice(_network);
            }
            else
            {
                ContinueWithDevice(new DeviceBinding(session, null));
            }
        }

        private void SessionReconnecting(ISession session)
        {
            if (!_isFinished && (_device == null || _device.Session == session))
            {
                DeviceReconnecting?.Invoke(_network);
            }
        }

        /// <summary>A session that ends before the build fails it when it was the device chosen or the last one.</summary>
        private void SessionEnded(ISession session)
        {
            StopListening(session);
            if (_isFinished)
            {
                return;
            }
            if ((_device != null && _device.Session == session) || _sessions.Count == 0)
            {
                Fail("The connection to " + Describe(session) + " was lost.");
            }
        }

        private void NetworkDisconnected(INetwork network)
        {
            Fail(network + " was disconnected.");
        }

        private void ConnectFailed(string deviceId)
        {
            Fail("Unable to connect to " + deviceId + ".");
        }

        private static string Describe(ISession session)
        {
            return string.IsNullOrEmpty(session.Identifier) ? session.DeviceNetworkId : session.Identifier;
        }

        private void Fail(string reason)
        {
            if (_isFinished)
            {
                return;
            }
            Trace.WriteLine(reason, GetType().FullName);
            _isFinished = true;
            StopListening();
            var failed = _failed;
            _finished = null;
            _failed = null;
            failed?.Invoke(reason);
        }
    }
}
