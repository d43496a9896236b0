/*
 * Connecting is posted from the constructor and runs through ConnectionBuilder, which calls back
 * with ConnectionCreated or ConnectionFailed. A new link then asks for credentials, or on a
 * reconnect reuses the stored ones, and LoginFinished completes the step. The _wasConnected flag,
 * set by the first successful login, decides every later failure: before it, failures go to
 * connectFailed and nothing is retried. After it, failures lead to a new connect, the reconnect
 * timer or an abort. Each status change goes through SetStatus, which raises PropertyChanged, and
 * most ISession requests answer NotSupported, false or null at once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.VxService.Commands;
using Obtanix.VxService.Tcp;

namespace Obtanix.VxService
{
    /// <summary>
    /// The VxService link to one device: connects, asks for an account (CredentialsRequested),
    /// logs in and raises Connected. It carries no interface description and no security levels;
    /// its users send commands on Connection. When the first connect or login fails, the failure
    /// goes to connectFailed. A link lost later raises Reconnecting, and the session connects
    /// and logs in again with the accepted credentials, retrying every 3 s, until it is disposed.
    /// </summary>
    public class Session : ISession
    {
        /// <summary>
        /// Milliseconds; the timer waits this long only after a reconnect attempt has failed to
        /// open the TCP link.
        /// </summary>
        private const int ReconnectInterval = 3000;

        private readonly ConnectionBuilder _connectionBuilder;
        private readonly Action<Exception, string> _connectFailed;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly Utility.Timer _reconnectTimer;
        /// <summary>
        /// Null until the first login succeeds; kept afterwards so a reconnect can log in again
        /// without asking.
        /// </summary>
        private AccountBasedSecurityCredentials _credentials;
        private Status _status = new Status(Status.SessionStatus.Initial);
        private SessionConnectedDelegate _connected;
        /// <summary>
        /// Never reset once set, so after the first login no failure reaches connectFailed again.
        /// </summary>
        private bool _wasConnected;
        /// <summary>
        /// Detail of the Reconnecting status, reset at each login. For example, a lost link gives
        /// 1, and two failed connects after it give 2 and then 3.
        /// </summary>
        private int _reconnectAttempts;

        public Session(ConnectionBuilder connectionBuilder, Action<Exception, string> connectFailed)
        {
            _connectionBuilder = connectionBuilder;
            _connectFailed = connectFailed;
            _synchronizationContext = SynchronizationContextProvider.Singleton.Context;
            // The timer is built with Connect and the session's context, and ConnectionFailed is
            // the only place that starts it.
            _reconnectTimer = new Utility.Timer(Connect, null, _synchronizationContext) { Interval = ReconnectInterval };
            // Posted, so the creator attaches its handlers before the link is opened.
            _synchronizationContext.Post(state => Connect(), null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event SessionConnectedDelegate Connected
        {
            // A handler added while connected is called at once, with isReconnecting false, before
            // add returns.
            add
            {
                _connected += value;
                if (IsConnected)
                {
                    value(this, false);
                }
            }
            remove { _connected -= value; }
        }

        public event Action<ISession> Reconnecting;

        public event Action<ISession> SidRequested;

        public event Action<ISession> IdentifyingDevice;

        public event Action<ISession> Disposed;

        public event Action<ISession> Aborted;

        public event Action<ISession> DeviceIdentityChanged;

        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

        /// <summary>The link, or null while the session is not connected.</summary>
        public Connection Connection { get; private set; }

        /// <summary>
        /// Only the builder's host, without the port; DeviceId and DeviceNetworkId return the same
        /// text.
        /// </summary>
        public string Identifier
        {
            get { return _connectionBuilder.Host; }
        }

        public bool IsConnected
        {
            get { return _status.IsConnectedStatus; }
        }

        public bool IsDisposed { get; private set; }

        public bool IsLoggedInWithCredentials
        {
            // Stays false during a reconnect even though the stored credentials remain.
            get { return IsConnected && _credentials != null; }
        }

        public string DeviceId
        {
            get { return Identifier; }
        }

        public string DeviceNetworkId
        {
            get { return Identifier; }
        }

        public ApplicationIdentifier ApplicationId
        {
            get { return null; }
        }

        public ISidDocument SidDocument { get; set; }

        public ISecurity Security
        {
            get { return null; }
        }

        public Status Status
        {
            get { return _status; }
        }

        public string CommunicationStatistics
        {
            get { return Connection == null ? string.Empty : Connection.CommunicationStatistics; }
        }

        public bool SupportsSecurityLogIn
        {
            get { return false; }
        }

        public bool SupportsSaveValues
        {
            get { return false; }
        }

        public bool SupportsLockIO
        {
            get { return false; }
        }

        public void CreateSecurity()
        {
        }

        public bool AuthorizedAt(int level)
        {
            // The level is ignored; any login counts for every level.
            return IsLoggedInWithCredentials;
        }

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            // This request and the ones below call their callback synchronously, before returning.
            resetFinished(SessionRequestResult.NotSupported);
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.NotSupported, false);
        }

        public IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed)
        {
            // Returns no handle, so there is nothing for the caller to dispose.
            lockIOFinished(SessionRequestResult.NotSupported);
            return null;
        }

        public IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed)
        {
            saveFinished(SessionRequestResult.NotSupported);
            return null;
        }

        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            return false;
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            // The timer and builder are stopped first, so no retry or pending connect result can
            // revive the link after this point.
            _reconnectTimer.Dispose();
            _connectionBuilder.Dispose();
            CloseConnection();
            SetStatus(Status.SessionStatus.Disposed, 0);
            // Raised last, once Status already reads Disposed and Connection is null.
            Disposed?.Invoke(this);
        }

        public override string ToString()
        {
            return _connectionBuilder.ToString();
        }

        private void Connect()
        {
            if (IsDisposed)
            {
                return;
            }
            // During a reconnect the status keeps its Reconnecting count instead of falling back
            // to Connecting.
            if (!_wasConnected)
            {
                SetStatus(Status.SessionStatus.Connecting, 0);
            }
            _connectionBuilder.CreateConnection(ConnectionCreated, ConnectionFailed);
        }

        private void ConnectionFailed(Exception e)
        {
            if (IsDisposed)
            {
                return;
            }
            // A failed TCP connect after the first login counts as one more attempt, and the timer
            // tries again.
            if (_wasConnected)
            {
                SetStatus(Status.SessionStatus.Reconnecting, ++_reconnectAttempts);
                _reconnectTimer.Start();
                return;
            }
            _connectFailed(e, Identifier);
        }

        private void ConnectionCreated(Connection connection)
        {
            if (IsDisposed)
            {
                // Nobody else holds this link, so a disposed session closes it here.
                connection.Dispose();
                return;
            }
            Connection = connection;
            Connection.CommunicationFailed += CommunicationFailed;
            if (_wasConnected)
            {
                LogIn(_credentials);
            }
            else
            {
                // The handler gets LogIn as its callback and may answer later; LogIn then checks
                // that the session and link still exist.
                CredentialsRequested?.Invoke(this, LogIn);
            }
        }

        /// <summary>No credentials (the user cancelled) abort the session.</summary>
        private void LogIn(AccountBasedSecurityCredentials credentials)
        {
            // Connection is null when the link failed while the credentials were being requested.
            if (IsDisposed || Connection == null)
            {
                return;
            }
            if (credentials == null)
            {
                Aborted?.Invoke(this);
                Dispose();
                return;
            }
            // The credentials travel with the callback, so _credentials only ever holds ones the
            // device accepted.
            Connection.Send(new Login(credentials.Name, credentials.Password, command => LoginFinished(command, credentials)));
        }

        private void LoginFinished(Command command, AccountBasedSecurityCredentials credentials)
        {
            if (IsDisposed)
            {
                return;
            }
            // On a reconnect a refusal aborts the session, since retrying the stored credentials
            // cannot help. On the first login the device's error goes to connectFailed as an
            // UnauthorizedAccessException.
            if (!command.DidSucceed)
            {
                Trace.WriteLine("Login to " + Identifier + " refused: " + command.Error, "VxService");
                CloseConnection();
                if (_wasConnected)
                {
                    Aborted?.Invoke(this);
                    Dispose();
                }
                else
                {
                    _connectFailed(new UnauthorizedAccessException(command.Error), Identifier);
                }
                return;
            }
            _credentials = credentials;
            // Read before _wasConnected is set, so the first login reports false and every later
            // one reports true.
            bool wasReconnecting = _wasConnected;
            _wasConnected = true;
            _reconnectAttempts = 0;
            SetStatus(Status.SessionStatus.Connected, 0);
            _connected?.Invoke(this, wasReconnecting);
        }

        /// <summary>Raised by the connection, which disposes itself afterwards.</summary>
        private void CommunicationFailed()
        {
            // Handling is posted so that it runs on the session's context, as every other state
            // change here does.
            _synchronizationContext.Post(state =>
            {
                if (IsDisposed)
                {
                    return;
                }
                CloseConnection();
                if (!_wasConnected)
                {
                    _connectFailed(new System.IO.IOException("The link to the device failed."), Identifier);
                    return;
                }
                SetStatus(Status.SessionStatus.Reconnecting, ++_reconnectAttempts);
                Reconnecting?.Invoke(this);
                // The first retry is immediate; the timer is used only when that connect fails.
                Connect();
            }, null);
        }

        private void CloseConnection()
        {
            if (Connection != null)
            {
                // Unsubscribed before disposing, so a failure raised by the closing link cannot
                // schedule a reconnect.
                Connection.CommunicationFailed -= CommunicationFailed;
                Connection.Dispose();
                Connection = null;
            }
        }

        private void SetStatus(Status.SessionStatus status, int detail)
        {
            var newStatus = new Status(status, detail);
            // When Equals reports the same status, no PropertyChanged is raised; a new reconnect
            // count differs and is reported.
            if (!_status.Equals(newStatus))
            {
                _status = newStatus;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }
}
