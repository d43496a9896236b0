/*
 * Builds a firmware update loader by opening its own VxService connection to the target device.
 * Build asks the service provider for the application network. SetApplicationNetwork then picks
 * the host, either from the open session or from the first last-connected device, and
 * ConnectOverVxService opens a private TcpNetwork to that host. _currentState sets the order of
 * the steps: session created, session connected, item-number request, comparison with the update's
 * PlatformId, an optional user acknowledgement, and finally BuildUpdateLoader. BuildUpdateLoader
 * hands the network, session and credentials to an UpdateLoader. Failures go through SignalFailed,
 * which disconnects, releases references and reports to the provider.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Tcp;
using Obtanix.Update;
using Obtanix.VxService.Commands;

namespace Obtanix.VxService
{
    /// <summary>
    /// A firmware update factory which creates <code>IFirmwareLoader</code>s for an IFirmwareLoaderClient.
    /// The IFirmwareLoaderClient is expected to be using the VxService Framework for communication.
    /// </summary>
    public class UpdateLoaderFactory : IUpdateFactory
    {
        /// <summary>
        /// This field owns the private network until BuildUpdateLoader hands it to the loader and
        /// nulls it, so later disposal of this factory leaves the loader's network alone.
        /// </summary>
        private TcpNetwork _network;
        private Session _session;
        /// <summary>
        /// The field starts at Initial, the enum's default, until ConnectOverVxService moves it on.
        /// </summary>
        private State _currentState;
        private Action<IUpdateLoader> _finished;
        /// <summary>
        /// These credentials answer the session's credential requests without prompting. They come
        /// from the application session's last login, or from _providedCredentials once a
        /// connection succeeds with them.
        /// </summary>
        private AccountBasedSecurityCredentials _securityCredentials;
        /// <summary>
        /// Credentials entered through the provider are held here until SessionConnected. Only
        /// credentials that actually led to a connection are kept for reuse.
        /// </summary>
        private AccountBasedSecurityCredentials _providedCredentials;
        /// <summary>
        /// The session's callback is saved while the provider prompts the user, and
        /// CredentialsSupplied invokes it later.
        /// </summary>
        private Action<AccountBasedSecurityCredentials> _credentialsSupplied;
        private INetwork _applicationNetwork;
        private IUpdateLoaderFactoryServiceProvider _serviceProvider;
        private ImmutableUpdateInfo _updateInfo;

        /// <summary>
        /// VerifyCurrentStateIs throws InvalidOperationException when a callback arrives outside
        /// the state it expects.
        /// </summary>
        private enum State
        {
            Initial,
            WaitForCompatibilityConnection,
            WaitForControlInfoReply,
            WaitForProductIdMismatchAcknowledge,
            CancelledOrFailed,
            Succeeded
        }

        /// <summary>
        /// For any network name, this store returns the same NetworkProperties and discards saves,
        /// so the private network never touches saved settings.
        /// </summary>
        private class VxServiceNetworkPropertiesStore : INetworkPropertiesStore
        {
            private readonly NetworkProperties _networkProperties;

            public VxServiceNetworkPropertiesStore(ITcpApplicationProtocolFactory[] applicationProtocolFactories)
            {
                _networkProperties = new NetworkProperties(applicationProtocolFactories);
            }

            public event Action NetworkPropertiesChanged;

            public string GetLastUsedNetworkName()
            {
                throw new NotImplementedException();
            }

            public string GetLastUsedCanNetworkName()
            {
                throw new NotImplementedException();
            }

            public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
            {
                return _networkProperties;
            }

            public void SaveNetworkProperties(string networkName, INetworkProperties properties)
            {
            }
        }

        public UpdateLoaderFactory(
            ImmutableUpdateInfo update,
            Action<IUpdateLoader> finished,
            IUpdateLoaderFactoryServiceProvider serviceProvider)
        {
            _finished = finished;
            _serviceProvider = serviceProvider;
            _updateInfo = update;
        }

        public void Dispose()
        {
            // Listeners are detached before the network is disposed, so teardown events no longer
            // reach this factory's handlers.
            RemoveCommunicationListeners();
            DisposeReferences();
        }

        public void Build()
        {
            // The build continues in SetApplicationNetwork whenever the provider supplies the
            // network.
            _serviceProvider.GetNetwork(SetApplicationNetwork);
        }

        private void DisposeReferences()
        {
            _updateInfo = null;

            if (_network != null)
            {
                _network.Dispose();
                _network = null;
            }
        }

        private void SetApplicationNetwork(INetwork applicationNetwork, ISession applicationSession)
        {
            // A null network also fails here, because `is` returns false for null.
            if (!(applicationNetwork is TcpNetwork))
            {
                SignalFailed("The file selected is not compatible with the selected network.");
                return;
            }

            _applicationNetwork = applicationNetwork as TcpNetwork;

            string hostName = null;

            if (applicationSession != null)
            {
                // The open session's identifier is used as the host to connect to.
                hostName = applicationSession.Identifier;

                TryReusingCredentials(applicationSession);
            }
            else
            {
                // With no open session, the first last-connected device is used. The build fails if
                // that list is empty.
                var lastConnectedDeviceIds = ((global::Obtanix.Tcp.NetworkProperties)applicationNetwork.Properties).LastConnectedDeviceIdsForSelectedProtocol;
                if (!lastConnectedDeviceIds.Any())
                {
                    SignalFailed("No previously connected device was found.");
                    return;
                }
                // For example, if the list holds hosts A and B, A is used.
                hostName = lastConnectedDeviceIds[0].Host;
            }

            StartCompatibilityCheck(hostName);
        }

        private void TryReusingCredentials(ISession applicationSession)
        {
            // Only account-based credentials are reused. Any other kind leaves
            // _securityCredentials null, so the user is prompted instead.
            if (applicationSession.Security != null && applicationSession.Security.LastLoginCredentials is AccountBasedSecurityCredentials)
            {
                _securityCredentials = (AccountBasedSecurityCredentials)applicationSession.Security.LastLoginCredentials;
            }
        }

        private void StartCompatibilityCheck(string host)
        {
            SignalStateChanged("Checking update compatibility...");

            ConnectOverVxService(host);
        }

        private void ConnectOverVxService(string host)
        {
            _currentState = State.WaitForCompatibilityConnection;
            var applicationProtocolFactories = new ITcpApplicationProtocolFactory[] { new Obtanix.VxService.Tcp.ApplicationProtocolFactory() };
            _network = new TcpNetwork(new VxServiceNetworkPropertiesStore(applicationProtocolFactories), applicationProtocolFactories) { };
            ((NetworkProperties)_network.Properties).LastConnectedDeviceIdsForSelectedProtocol = new[] { new NetworkProperties.DeviceIdentifier(host, Tcp.ApplicationProtocolFactory.DefaultPortNumber) };
            _network.SessionCreated += SessionCreated;
            _network.Connect(false, NetworkConnectFailed);
        }

        private void SessionCreated(ISession session)
        {
            // Throws if a session is created after the check has already left this state.
            VerifyCurrentStateIs(State.WaitForCompatibilityConnection);
            // Handlers on any previous session are detached before the field is replaced.
            RemoveSessionListeners();
            _session = (Session)session;

            if (_session != null)
            {
                _session.Reconnecting += SessionAbortedOrReconnecting;
                _session.Aborted += SessionAbortedOrReconnecting;
                _session.CredentialsRequested += SessionCredentialsRequested;
                _session.Connected += SessionConnected;
            }
        }

        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (_securityCredentials != null)
            {
                credentialsSupplied(_securityCredentials);
            }
            else
            {
                _credentialsSupplied = credentialsSupplied;
                _serviceProvider.GetSessionCredentials(_session, CredentialsSupplied);
            }
        }

        private void CredentialsSupplied(AccountBasedSecurityCredentials credentials)
        {
            _providedCredentials = credentials;
            _credentialsSupplied(_providedCredentials);
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            // Entered credentials are promoted to reusable ones only after the connection succeeds
            // with them.
            if (_providedCredentials != null)
            {
                _securityCredentials = _providedCredentials;
                _providedCredentials = null;
            }

            CheckHardwareCompatibility();
        }

        private void CheckHardwareCompatibility()
        {
            VerifyCurrentStateIs(State.WaitForCompatibilityConnection);

            _currentState = State.WaitForControlInfoReply;
            // GetControlInfoFinished handles the reply to this item-number request.
            _session.Connection.Send(new GetControlInfo(GetControlInfo.InfoType.ItemNumber, GetControlInfoFinished));
        }

        private void GetControlInfoFinished(Command command)
        {
            VerifyCurrentStateIs(State.WaitForControlInfoReply);

            if (!command.DidSucceed)
            {
                Trace.WriteLine("GetControlInfo failed", "VxService");

                // A failed request is not fatal; the build continues without the hardware check.
                BuildUpdateLoader(); // Take our chances if we can't determine the hardware description.
            }
            else
            {
                var getControlInfo = command as GetControlInfo;
                var controlInfo = getControlInfo.Info;

                // Empty values skip the check. For example, a device reporting "ABC" with
                // PlatformId "ABC" proceeds, while "ABC" against "XYZ" asks the provider.
                if (string.IsNullOrEmpty(controlInfo)
                    || string.IsNullOrEmpty(_updateInfo.PlatformId)
                    || controlInfo == _updateInfo.PlatformId)
                {
                    BuildUpdateLoader();
                }
                else
                {
                    _currentState = State.WaitForProductIdMismatchAcknowledge;
                    // BuildUpdateLoader is passed to the provider as the continuation to run after
                    // the mismatch is acknowledged.
                    _serviceProvider.PlatformIdMismatch(BuildUpdateLoader);
                }
            }
        }

        private void BuildUpdateLoader()
        {
            // This guard stops a late continuation, such as a mismatch acknowledgement arriving
            // after SignalFailed, from building a loader.
            if (_currentState == State.CancelledOrFailed)
            {
                return;
            }

            _currentState = State.Succeeded;
            // Listeners are removed before the handoff, so events from the session now owned by
            // the loader no longer reach this factory.
            RemoveCommunicationListeners();
            var updateLoader = new UpdateLoader(_updateInfo, _network, _session, _applicationNetwork, _securityCredentials);
            // Clearing these fields transfers ownership, so DisposeReferences cannot dispose the
            // network the loader is using.
            _network = null;
            _session = null;
            _finished(updateLoader);
        }

        private void NetworkConnectFailed(string deviceId)
        {
            RemoveCommunicationListeners();
            Trace.WriteLine(" Application load falied: Unable to connect to device.");
            SignalFailed("Unable to connect to device " + deviceId + ". Try again later.");
        }

        private void Disconnect()
        {
            RemoveCommunicationListeners();

            // Listeners are removed and the session dropped before the network disconnects, so the
            // disconnect does not trigger NotifyConnectionLost.
            _session = null;

            if (_network != null)
            {
                _network.Disconnect();
            }
        }

        private void RemoveCommunicationListeners()
        {
            if (_network != null)
            {
                _network.SessionCreated -= SessionCreated;
            }

            RemoveSessionListeners();
        }

        private void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Reconnecting -= SessionAbortedOrReconnecting;
                _session.Aborted -= SessionAbortedOrReconnecting;
                _session.CredentialsRequested -= SessionCredentialsRequested;
                _session.Connected -= SessionConnected;
            }
        }

        /// <summary>
        /// A reconnect and an abort are treated alike: either one fails the build.
        /// </summary>
        private void SessionAbortedOrReconnecting(ISession session)
        {
            NotifyConnectionLost();
        }

        private void NotifyConnectionLost()
        {
            RemoveCommunicationListeners();
            Trace.WriteLine(" Update failed: Connection lost.");
            SignalFailed("Connection with the device was lost.  The update was not loaded.");
        }

        private void SignalStateChanged(string message)
        {
            _serviceProvider.StateChanged(message);
        }

        public void SignalFailed(string failure)
        {
            // The state is set first, so a later BuildUpdateLoader call returns early. Disconnect
            // runs before DisposeReferences because it needs _network before that field is
            // cleared.
            _currentState = State.CancelledOrFailed;
            Disconnect();
            DisposeReferences();
            _serviceProvider.BuildFailure(failure);
        }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
