using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Parameter;
using Obtanix.Servlink.Request;
using Obtanix.Sid;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The link to one Servlink device. It connects through its connection builder, identifies the
    /// device's application (GetApplicationId), checks whether the device holds its SID, asks for
    /// the SID (SidRequested, answered by setting SidDocument), sets up security and raises
    /// Connected. A failed connection raises Reconnecting and reconnects through the same builder;
    /// a device that comes back with another application ends the session (DeviceIdentityChanged).
    /// Everything runs on the synchronization context given.
    /// </summary>
    public class Session : ISession
    {
        private readonly IConnectionBuilder _connectionBuilder;
        private readonly bool _isInterfaceDescriptionRequired;
        private readonly SynchronizationContext _synchronizationContext;

        private IConnection _connection;
        private Status _status = new Status(Status.SessionStatus.Initial);
        private string _applicationIdentifier;
        private ISidDocument _sidDocument;
        private bool _isSidAvailable;
        private AccountBasedSecurity _security;
        private SessionConnectedDelegate _connected;
        private bool _isInitialConnect = true;
        private int _communicationErrorCount;
        private SidReader _sidReader;

        /// <summary>The first connection attempt is posted, so handlers added right after construction take part in it.</summary>
        public Session(IConnectionBuilder connectionBuilder, bool isInterfaceDescriptionRequired, SynchronizationContext synchronizationContext)
        {
            _connectionBuilder = connectionBuilder;
            _isInterfaceDescriptionRequired = isInterfaceDescriptionRequired;
            _synchronizationContext = synchronizationContext;
            _synchronizationContext.Post(state => Connect(), null);
        }

        #region ISession

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A handler added while connected is called at once with false.</summary>
        public event SessionConnectedDelegate Connected
        {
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

        public event Action<DataAccess.ISession> Reconnecting;

        public event Action<DataAccess.ISession> SidRequested;

        public event Action<DataAccess.ISession> IdentifyingDevice;

        public event Action<DataAccess.ISession> Disposed;

        public event Action<DataAccess.ISession> Aborted;

        public event Action<DataAccess.ISession> DeviceIdentityChanged;

        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        public event SessionFingerPrintConfirmationRequiredDelegete FingerPrintConfirmationRequested;

        public string Identifier => _connectionBuilder.ConnectionIdentifier;

        public IConnection Connection => _connection;

        public bool IsConnected => _status.IsConnectedStatus;

        public bool IsDisposed => _status.IsDisposedStatus;

        /// <summary>True once a login with account credentials (on the device, or the SSH login of the tunnel) succeeded.</summary>
        public bool IsLoggedInWithCredentials => (_security != null && _security.IsLoggedInWithCredentials) || _connectionBuilder.Credentials != null;

        public string DeviceId => _applicationIdentifier + "-" + Identifier;

        public string DeviceNetworkId => DeviceId;

        public ApplicationIdentifier ApplicationId => new ApplicationIdentifier(_applicationIdentifier ?? string.Empty, ".sid");

        /// <summary>
        /// Assigned once per identification, by a SidRequested handler (or GetSidFromDevice). When a
        /// description is required its identifier must be the device's application identifier.
        /// </summary>
        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
            set
            {
                if (_sidDocument != null || value == null || (_isInterfaceDescriptionRequired && !value.Identifier.Equals(ApplicationId)))
                {
                    throw new InvalidOperationException("Invalid SID Document assignment");
                }
                _sidDocument = value;
                EstablishSecurity();
            }
        }

        public ISecurity Security => _security;

        public Status Status => _status;

        public string CommunicationStatistics
        {
            get
            {
                var connection = _connection;
                return DeviceNetworkId + ":\n  Communication Errors Total: " +
                       (_communicationErrorCount + (connection?.TotalErrorCount ?? 0)) +
                       (connection == null ? string.Empty : "\n" + connection.CommunicationStatistics);
            }
        }

        public bool SupportsSecurityLogIn => _security != null;

        /// <summary>The SID holds a SaveValues function of its non-volatile protocol (see SaveValuesOperation).</summary>
        public bool SupportsSaveValues => SaveValuesOperation.IsSupported(_sidDocument);

        /// <summary>I/O is locked with the Shutdown request (see ShutdownOperation).</summary>
        public bool SupportsLockIO => true;

        /// <summary>The device looks values up by name (GetValueHandle), as reading its SID does.</summary>
        public bool IsSymbolTableSupported => _isSidAvailable;

        /// <summary>The device holds its SID for SidReader to read.</summary>
        public bool IsSidAvailable => _isSidAvailable;

        public void CreateSecurity()
        {
            if (_security == null && SidDocument != null && SidDocument.SupportsServlinkSecurity &&
                SidDocument.SecurityDescriptor.ServlinkAuthenticationType == SecurityDescriptor.AuthenticationTypes.Account)
            {
                _security = new AccountBasedSecurity(this);
            }
        }

        public bool AuthorizedAt(int level)
        {
            return _security == null || _security.AuthorizedAt(level);
        }

        public void Reset(Action<SessionRequestResult> resetFinished)
        {
            resetFinished(SessionRequestResult.NotSupported);
        }

        public void GetRunStatus(GetRunStatusResult getRunStatusFinished)
        {
            getRunStatusFinished(SessionRequestResult.NotSupported, true);
        }

        public IDisposable LockIO(Action<SessionRequestResult> lockIOFinished, Action<string> lockIOFailed)
        {
            return new ShutdownOperation(lockIOFinished, lockIOFailed, this);
        }

        public IDisposable SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed)
        {
            return new SaveValuesOperation(this, () => saveFinished?.Invoke(SessionRequestResult.Succeeded), saveFailed);
        }

        /// <summary>
        /// Reads the SID the device holds into the SID folder (see SidFolder) and assigns it once read;
        /// false when the device holds none. A failed read is reported to failed.
        /// </summary>
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed)
        {
            if (!_isSidAvailable || _connection == null)
            {
                return false;
            }
            Directory.CreateDirectory(SidFolder);
            var path = Path.Combine(SidFolder, ApplicationId.AsFilename);
            var reader = new SidReader(this);
            reader.Finished += document =>
            {
                reader.Dispose();
                if (_sidDocument == null && !IsDisposed)
                {
                    SidDocument = sidProvider?.OpenSidDocument(path) ?? document;
                }
            };
            reader.Error += message =>
            {
                reader.Dispose();
                failed?.Invoke(message);
            };
            reader.Read(path);
            return true;
        }

        /// <summary>Where SIDs read from devices are kept.</summary>
        public static string SidFolder => Path.Combine(Path.GetTempPath(), "ServlinkSids");

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Disconnect();
            _connectionBuilder.Dispose();
            SetStatus(Status.SessionStatus.Disposed);
            Disposed?.Invoke(this);
            _connected = null;
            Reconnecting = null;
            SidRequested = null;
            IdentifyingDevice = null;
            Disposed = null;
            Aborted = null;
            DeviceIdentityChanged = null;
        }

        #endregion

        public override string ToString()
        {
            return DeviceNetworkId;
        }

        #region Connecting

        private void Connect()
        {
            if (IsDisposed)
            {
                return;
            }
            SetStatus(Status.SessionStatus.Connecting);
            // Without a credentials handler the builder cannot log in over SSH and uses the direct port.
            _connectionBuilder.CreateConnection(ConnectionCreated,
                CredentialsRequested != null ? CredentialsRequired : (CredentialsRequiredDelegate)null,
                FingerPrintConfirmationRequired, BuilderStatusChanged);
        }

        /// <summary>Called on the builder's reader thread; the rest runs on the session's context.</summary>
        private void ConnectionCreated(IConnection connection)
        {
            _synchronizationContext.Post(state =>
            {
                if (IsDisposed)
                {
                    connection.Dispose();
                    return;
                }
                _connection = connection;
                _connection.CommunicationFailed += CommunicationFailed;
                if (!_status.IsReconnectingStatus)
                {
                    SetStatus(Status.SessionStatus.IdentifyingDevice);
                    IdentifyingDevice?.Invoke(this);
                }
                _connection.Send(new GetApplicationId(ApplicationIdReceived));
            }, null);
        }

        private void ApplicationIdReceived(Request.Request request)
        {
            if (!request.DidSucceed)
            {
                Trace.WriteLine("GetApplicationId failed: " + request.ResultCode, "Servlink");
                Abort();
                return;
            }
            var identifier = ((GetApplicationId)request).Identifier;
            if (_applicationIdentifier == null)
            {
                _applicationIdentifier = identifier;
                NotifyPropertyChanged(nameof(ApplicationId));
                CheckSidAvailability();
                return;
            }
            if (_applicationIdentifier == identifier)
            {
                // The same application came back: security is set up again, or the search for its
                // SID, which the lost connection cut short, starts again.
                if (_sidDocument != null)
                {
                    EstablishSecurity();
                }
                else
                {
                    CheckSidAvailability();
                }
                return;
            }
            Trace.WriteLine("Application changed from " + _applicationIdentifier + " to " + identifier, "Servlink");
            DeviceIdentityChanged?.Invoke(this);
            Abort();
        }

        private void CheckSidAvailability()
        {
            _sidReader = new SidReader(this);
            _sidReader.IsSidAvailable(isAvailable =>
            {
                _sidReader.Dispose();
                _sidReader = null;
                _isSidAvailable = isAvailable;
                SearchForSid();
            });
        }

        private void SearchForSid()
        {
            if (!_isInterfaceDescriptionRequired)
            {
                SidDocument = new NullSidDocument(ApplicationId);
                return;
            }
            SetStatus(Status.SessionStatus.SearchingForInterfaceDescription);
            _synchronizationContext.Post(state => SidRequested?.Invoke(this), null);
        }

        private void EstablishSecurity()
        {
            CreateSecurity();
            if (_security == null)
            {
                SignalConnected();
                return;
            }
            _security.Initialize(SignalConnected);
        }

        private void SignalConnected()
        {
            if (IsDisposed || _connection == null)
            {
                return;
            }
            SetStatus(Status.SessionStatus.Connected);
            _connected?.Invoke(this, !_isInitialConnect);
            _isInitialConnect = false;
        }

        private void CredentialsRequired(string deviceId, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            var handler = CredentialsRequested;
            if (handler == null)
            {
                credentialsSupplied(null);
                return;
            }
            handler(this, credentialsSupplied);
        }

        /// <summary>With nobody to ask, an unknown host key is refused.</summary>
        private void FingerPrintConfirmationRequired(FingerPrint fingerPrint, Action<FingerPrint> fingerPrintConfirmed)
        {
            var handler = FingerPrintConfirmationRequested;
            if (handler == null)
            {
                fingerPrint.CanTrust = false;
                fingerPrintConfirmed(fingerPrint);
                return;
            }
            handler(this, fingerPrint, fingerPrintConfirmed);
        }

        private void BuilderStatusChanged(Status.SessionStatus status)
        {
            _synchronizationContext.Post(state => SetStatus(status), null);
        }

        #endregion

        #region Losing the connection

        private void CommunicationFailed()
        {
            if (IsDisposed)
            {
                return;
            }
            _communicationErrorCount++;
            Disconnect();
            if (!_status.IsReconnectingStatus)
            {
                SetStatus(Status.SessionStatus.Reconnecting);
                Reconnecting?.Invoke(this);
            }
            // A Reconnecting handler may have disposed the session.
            if (IsDisposed)
            {
                return;
            }
            _connectionBuilder.Reconnect(ConnectionCreated, BuilderStatusChanged);
        }

        private void Disconnect()
        {
            if (_sidReader != null)
            {
                _sidReader.Dispose();
                _sidReader = null;
            }
            if (_connection != null)
            {
                _connection.CommunicationFailed -= CommunicationFailed;
                _communicationErrorCount += _connection.TotalErrorCount;
                _connection.Dispose();
                _connection = null;
            }
        }

        private void Abort()
        {
            Aborted?.Invoke(this);
            Dispose();
        }

        #endregion

        private void SetStatus(Status.SessionStatus status)
        {
            var newStatus = new Status(status);
            if (!_status.Equals(newStatus))
            {
                _status = newStatus;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
