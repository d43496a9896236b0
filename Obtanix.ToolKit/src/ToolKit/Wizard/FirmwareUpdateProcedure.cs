using System;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using ServlinkSession = Obtanix.Servlink.ISession;
using XcpSession = Obtanix.Xcp.Session;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Loads an application file (see ApplicationFile) into a device, asking the caller through its
    /// events for each step it cannot take itself. Start reads the file (FirmwareFileInvalid when
    /// it is none), asks whether to preserve settings (RequestForSettingsPreserve), then for the
    /// network and the device's session (RequestForNetwork and RequestForSession, or
    /// RequestForNetworkAndSession). With the session it reads the device's product information
    /// (GettingProductInformation; UpdateCompatibilityMismatch when the file names another
    /// product, FirmwareFileIncompatible when the device cannot be programmed), quiets the
    /// network, asks for the programming login when the device protects programming
    /// (RequestForProgrammingLogin), writes the image (FirmwareLoadingStarted, FirmwareWrite with
    /// the bytes written so far) and restarts the device. A session that identifies its device is
    /// waited for until it is back (its SID request answered through RequestForSidDocument); one
    /// connected without interface description ends with the restart. Then finished; a failure
    /// goes to failed, a user cancel to cancelled, and nothing is reported after either.
    /// Programming is offered by the XCP and Servlink protocols (IApplicationLoader); a device of
    /// another protocol counts as incompatible. A Servlink device restarts by itself once
    /// programmed. Settings preserved across the load: see FirmwareUpdateProcedure.Settings.cs.
    /// </summary>
    public partial class FirmwareUpdateProcedure : IDisposable
    {
        private enum State
        {
            Idle,
            WaitForPreserveReply,
            WaitForNetwork,
            WaitForSession,
            ReadingProductInformation,
            WaitForProductIdAcknowledge,
            Programming,
            WaitForProgrammingLogin,
            Restarting,
            SavingSettings,
            LoadingSettings,
            Ended
        }

        private readonly Func<bool> _isResettingDuringSettingLoad;
        private Action _finished;
        private Action<string> _failed;
        private Action _cancelled;
        private State _state = State.Idle;
        private ApplicationFile _application;
        private INetwork _network;
        private ISession _session;
        private IApplicationLoader _loader;
        private IProgrammingSecurityLoginOperationFactory _programmingLogin;
        private ISession _sidRequestSession;
        private bool _communicationsSuspended;

        /// <param name="settingsDirectory">Where the settings preserved across the load are kept (ContinueLoadWithSettingsPreserve).</param>
        /// <param name="finished">The application is loaded and the device runs it.</param>
        /// <param name="failed">The load failed, with the reason.</param>
        /// <param name="cancelled">The user cancelled the load.</param>
        /// <param name="isResettingDuringSettingLoad">True while the caller itself resets the device (loading settings), so a lost link is expected.</param>
        public FirmwareUpdateProcedure(string settingsDirectory, Action finished, Action<string> failed, Action cancelled, Func<bool> isResettingDuringSettingLoad)
        {
            _settingsDirectory = settingsDirectory;
            _finished = finished;
            _failed = failed;
            _cancelled = cancelled;
            _isResettingDuringSettingLoad = isResettingDuringSettingLoad;
        }

        /// <summary>The device's network id changes with its application: a remembered one is no longer valid.</summary>
        public event Action ClearCachedDeviceNetworkId;

        /// <summary>The file is no application file; Start may be called again with another.</summary>
        public event Action FirmwareFileInvalid;

        /// <summary>The file cannot be loaded into this device; Start may be called again with another.</summary>
        public event Action FirmwareFileIncompatible;

        /// <summary>Answered with ContinueLoadWithSettingsPreserve or ContinueLoadWithoutSettingsPreserve.</summary>
        public event Action RequestForSettingsPreserve;

        /// <summary>Answered with ContinueLoadWithNetwork.</summary>
        public event Action RequestForNetwork;

        /// <summary>Asks for the session on the network given; answered with ContinueLoadWithNetworkAndSession.</summary>
        public event Action RequestForSession;

        /// <summary>Answered with ContinueLoadWithNetworkAndSession.</summary>
        public event Action RequestForNetworkAndSession;

        /// <summary>The device's product information is read; the argument is the size of the application in bytes.</summary>
        public event Action<long> GettingProductInformation;

        /// <summary>The file is for another product; answered with ContinueLoadAfterProductIdAcknowledge to load it anyway.</summary>
        public event Action UpdateCompatibilityMismatch;

        public event Action FirmwareLoadingStarted;

        public event Action<string> FirmwareLoadingStateChange;

        /// <summary>Asks for an account login to the device, as its session reconnects.</summary>
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        /// <summary>The device protects programming: the factory takes what the login needs; answered with ContinueLoadAfterSecurityLogin once logged in.</summary>
        public event Action<IProgrammingSecurityLoginOperationFactory> RequestForProgrammingLogin;

        /// <summary>The bytes of the application written so far.</summary>
        public event Action<long> FirmwareWrite;

        /// <summary>The restarted device asks for its SID; answered with ContinueWithSidDocument.</summary>
        public event Action<ISession> RequestForSidDocument;

        /// <summary>The account credentials last supplied for the device.</summary>
        public AccountBasedSecurityCredentials AccountBasedSecurityCredentials { get; private set; }

        public void Start(string filePath)
        {
            if (_state != State.Idle)
            {
                return;
            }
            try
            {
                _application = ApplicationFile.Read(filePath);
            }
            catch (Exception e) when (e is FormatException || e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                Trace.WriteLine("Not an application file: " + filePath + ": " + e.Message, GetType().FullName);
                if (FirmwareFileInvalid != null)
                {
                    FirmwareFileInvalid();
                }
                else
                {
                    Fail("'" + filePath + "' is not a valid application file: " + e.Message);
                }
                return;
            }

            _state = State.WaitForPreserveReply;
            if (RequestForSettingsPreserve != null)
            {
                RequestForSettingsPreserve();
            }
            else
            {
                ContinueLoadWithoutSettingsPreserve();
            }
        }

        public void ContinueLoadWithoutSettingsPreserve()
        {
            if (_state != State.WaitForPreserveReply)
            {
                return;
            }
            _state = State.WaitForNetwork;
            if (_session != null && !_session.IsDisposed && _network != null)
            {
                // A device chosen for an earlier file is used again.
                ContinueLoadWithNetworkAndSession(_network, _session);
            }
            else if (RequestForNetwork != null)
            {
                RequestForNetwork();
            }
            else
            {
                AskForSession();
            }
        }

        public void ContinueLoadWithNetwork(INetwork network)
        {
            if (_state != State.WaitForNetwork)
            {
                return;
            }
            if (network == null)
            {
                Fail("No network was selected.");
                return;
            }
            _network = network;
            if (RequestForSession != null)
            {
                _state = State.WaitForSession;
                RequestForSession();
            }
            else
            {
                AskForSession();
            }
        }

        public void ContinueLoadWithNetworkAndSession(INetwork network, ISession session)
        {
            if (_state != State.WaitForNetwork && _state != State.WaitForSession)
            {
                return;
            }
            if (network == null || session == null || session.IsDisposed)
            {
                Fail("No device was selected.");
                return;
            }
            if (session != _session)
            {
                StopListening();
                _session = session;
                Listen();
            }
            _network = network;
            if (_preservedSettings != null)
            {
                // The device is back after the load, connected again: its settings go back.
                RestorePreservedSettings();
                return;
            }

            _state = State.ReadingProductInformation;
            GettingProductInformation?.Invoke(_application.TotalByteCount);
            if (_state != State.ReadingProductInformation)
            {
                return;
            }

            _loader?.Dispose();
            _loader = session is XcpSession xcpSession ? new XcpApplicationLoader(xcpSession)
                : session is ServlinkSession servlinkSession ? new ServlinkApplicationLoader(servlinkSession)
                : (IApplicationLoader)null;
            if (_loader == null || !_loader.SupportsProgramming)
            {
                Incompatible(_loader == null
                    ? "the protocol of " + session.DeviceNetworkId + " offers no application loading"
                    : session.DeviceNetworkId + " does not offer programming");
                return;
            }
            _loader.ReadIdentification(CompareProducts, Fail);
        }

        public void ContinueLoadAfterProductIdAcknowledge()
        {
            if (_state != State.WaitForProductIdAcknowledge && _state != State.ReadingProductInformation && _state != State.SavingSettings)
            {
                return;
            }
            if (_preserveSettings && _preservedSettings == null)
            {
                SavePreservedSettings();
                return;
            }
            _state = State.Programming;
            FirmwareLoadingStarted?.Invoke();
            if (_state != State.Programming)
            {
                return;
            }
            _network.SuspendCommunications();
            _communicationsSuspended = true;
            _loader.ReadProgrammingProtection(ProgrammingProtectionRead, Fail);
        }

        public void ContinueLoadAfterSecurityLogin()
        {
            if (_state != State.WaitForProgrammingLogin)
            {
                return;
            }
            _state = State.Programming;
            Program();
        }

        /// <summary>The SID for the restarted device's session.</summary>
        public void ContinueWithSidDocument(ISidDocument sidDocument)
        {
            var session = _sidRequestSession;
            _sidRequestSession = null;
            if (session == null || sidDocument == null || session.IsDisposed || _state != State.Restarting)
            {
                return;
            }
            try
            {
                session.SidDocument = sidDocument;
            }
            catch (InvalidOperationException)
            {
                Fail("The SID " + sidDocument.Identifier + " does not describe the application " + session.ApplicationId + ".");
            }
        }

        /// <summary>Ends the load as failed, with the reason.</summary>
        public void Cancel(string reason)
        {
            Fail(reason);
        }

        /// <summary>Ends the load as cancelled by the user.</summary>
        public void UserCancelled()
        {
            if (_state == State.Ended)
            {
                return;
            }
            var cancelled = End();
            cancelled.Cancelled?.Invoke();
        }

        public void Dispose()
        {
            End();
        }

        private void AskForSession()
        {
            if (RequestForNetworkAndSession != null)
            {
                _state = State.WaitForSession;
                RequestForNetworkAndSession();
            }
            else
            {
                Fail("No device was selected to load the application into.");
            }
        }

        private void Incompatible(string reason)
        {
            Trace.WriteLine("The application cannot be loaded: " + reason, GetType().FullName);
            if (FirmwareFileIncompatible != null)
            {
                // The caller may start again with another file; the device stays chosen.
                _state = State.Idle;
                FirmwareFileIncompatible();
            }
            else
            {
                Fail("The application cannot be loaded: " + reason + ".");
            }
        }

        /// <summary>The product the file is for must be the one the device identifies itself as (its identification starts with it).</summary>
        private void CompareProducts(string deviceIdentification)
        {
            if (_state != State.ReadingProductInformation)
            {
                return;
            }
            string product = _application.ProductIdentifier;
            if (product.Length > 0 && !string.IsNullOrEmpty(deviceIdentification) && !deviceIdentification.StartsWith(product, StringComparison.OrdinalIgnoreCase))
            {
                _state = State.WaitForProductIdAcknowledge;
                if (UpdateCompatibilityMismatch != null)
                {
                    UpdateCompatibilityMismatch();
                }
                else
                {
                    Fail("The application is for " + product + "; the device runs " + deviceIdentification + ".");
                }
                return;
            }
            ContinueLoadAfterProductIdAcknowledge();
        }

        private void ProgrammingProtectionRead(bool isProtected)
        {
            if (_state != State.Programming)
            {
                return;
            }
            if (!isProtected)
            {
                Program();
                return;
            }
            _state = State.WaitForProgrammingLogin;
            (_programmingLogin as IDisposable)?.Dispose();
            _programmingLogin = _loader.CreateProgrammingLogin();
            if (RequestForProgrammingLogin != null)
            {
                RequestForProgrammingLogin(_programmingLogin);
            }
            else
            {
                Fail("The device requires a programming login.");
            }
        }

        private void Program()
        {
            FirmwareLoadingStateChange?.Invoke("Writing the application to the device.");
            if (_state == State.Programming)
            {
                _loader.Program(_application, BytesWritten, Programmed, Fail);
            }
        }

        private void BytesWritten(long byteCount)
        {
            if (_state == State.Programming)
            {
                FirmwareWrite?.Invoke(byteCount);
            }
        }

        private void Programmed()
        {
            if (_state != State.Programming)
            {
                return;
            }
            _state = State.Restarting;
            ClearCachedDeviceNetworkId?.Invoke();
            FirmwareLoadingStateChange?.Invoke("Restarting the device.");
            if (_state != State.Restarting)
            {
                return;
            }
            _loader.Restart(result =>
            {
                if (_state != State.Restarting)
                {
                    return;
                }
                if (result != SessionRequestResult.Succeeded)
                {
                    Fail("The device did not restart (" + result + ").");
                }
                else if (_session.SidDocument is NullSidDocument)
                {
                    // A session without interface description is not identified again: the
                    // restart the device accepted ends the load.
                    Finish();
                }
                // Otherwise the session identifies the restarted device: Connected, or
                // DeviceIdentityChanged when it runs another application, ends the load.
            });
        }

        private void Listen()
        {
            _session.Connected += SessionConnected;
            _session.SidRequested += SessionSidRequested;
            _session.CredentialsRequested += SessionCredentialsRequested;
            _session.DeviceIdentityChanged += SessionDeviceIdentityChanged;
            _session.Reconnecting += SessionReconnecting;
            _session.Aborted += SessionLost;
            _session.Disposed += SessionLost;
        }

        private void StopListening()
        {
            if (_session == null)
            {
                return;
            }
            _session.Connected -= SessionConnected;
            _session.SidRequested -= SessionSidRequested;
            _session.CredentialsRequested -= SessionCredentialsRequested;
            _session.DeviceIdentityChanged -= SessionDeviceIdentityChanged;
            _session.Reconnecting -= SessionReconnecting;
            _session.Aborted -= SessionLost;
            _session.Disposed -= SessionLost;
        }

        private void SessionConnected(ISession session, bool wasReconnecting)
        {
            if (_state == State.Restarting && wasReconnecting)
            {
                Finish();
            }
        }

        private void SessionSidRequested(ISession session)
        {
            if (_state != State.Restarting)
            {
                return;
            }
            if (RequestForSidDocument != null)
            {
                _sidRequestSession = session;
                RequestForSidDocument(session);
            }
            else
            {
                _sidRequestSession = session;
                ContinueWithSidDocument(new NullSidDocument(session.ApplicationId));
            }
        }

        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested == null)
            {
                credentialsSupplied(AccountBasedSecurityCredentials);
                return;
            }
            CredentialsRequested(session, credentials =>
            {
                AccountBasedSecurityCredentials = credentials;
                credentialsSupplied(credentials);
            });
        }

        /// <summary>The restarted device runs another application than before: the load is done.</summary>
        private void SessionDeviceIdentityChanged(ISession session)
        {
            if (_state == State.Restarting)
            {
                Finish();
            }
        }

        /// <summary>A restarting device drops its link; at any other step the operation under way is lost with it.</summary>
        private void SessionReconnecting(ISession session)
        {
            if (_state != State.Restarting)
            {
                SessionLost(session);
            }
        }

        private void SessionLost(ISession session)
        {
            if (_state == State.Ended || _state == State.Idle || (_isResettingDuringSettingLoad != null && _isResettingDuringSettingLoad()))
            {
                return;
            }
            Fail(_state == State.Restarting
                ? "The device did not come back after the application was loaded."
                : "The connection to the device was lost.");
        }

        private void Finish()
        {
            if (_state == State.Ended)
            {
                return;
            }
            if (_state == State.Restarting && _preservedSettings != null)
            {
                RestorePreservedSettings();
                return;
            }
            var ended = End();
            ended.Finished?.Invoke();
        }

        private void Fail(string reason)
        {
            if (_state == State.Ended)
            {
                return;
            }
            Trace.WriteLine("Application load failed: " + reason, GetType().FullName);
            var ended = End();
            ended.Failed?.Invoke(reason);
        }

        /// <summary>Stops everything under way and hands back the callbacks, cleared so that nothing is reported twice.</summary>
        private (Action Finished, Action<string> Failed, Action Cancelled) End()
        {
            var callbacks = (_finished, _failed, _cancelled);
            _finished = null;
            _failed = null;
            _cancelled = null;
            _state = State.Ended;
            EndSettingsPreservation();
            StopListening();
            _loader?.Dispose();
            _loader = null;
            (_programmingLogin as IDisposable)?.Dispose();
            _programmingLogin = null;
            if (_communicationsSuspended)
            {
                _communicationsSuspended = false;
                _network.RestoreCommunications();
            }
            return callbacks;
        }
    }
}
