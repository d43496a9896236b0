/*
 * Ties a device to its session's events. The first Connected with a SID document, or binding a
 * tool device while connected, asks the ParameterDocumentCache for the session's document and
 * announces it. Later connects leave an existing document in place. Disposing the session disposes
 * the device, which unhooks the session, withdraws and announces the document, and raises
 * Disposed.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A device on a network: its session and, once the session has connected with an interface
    /// description, its parameter document. The document stays through reconnects and goes when
    /// the session is disposed.
    /// </summary>
    public partial class Device : IDisposable
    {
        /// <summary>
        /// May be null; then no parameter document is ever created.
        /// </summary>
        private readonly ParameterDocumentCache _documentCache;
        private ToolDeviceToSidSpecificationsMap _toolDeviceToSidSpecificationsMap;
        private bool _isDisposed;

        public Device(ISession session, ParameterDocumentCache documentCache)
        {
            Session = session;
            _documentCache = documentCache;
            Security = new DeviceSecurity(this);
            Session.Connected += SessionConnected;
            Session.Disposed += SessionDisposed;
        }

        public event Action<Device> Disposed;

        public event Action<IParameterDocument> ParameterDocumentAvailable;

        public event Action<IParameterDocument> ParameterDocumentUnavailable;

        public ISession Session { get; }

        public ISidDocument SidDocument => Session.SidDocument;

        public string Identifier => Session.DeviceId;

        public DeviceSecurity Security { get; }

        public IParameterDocument ParameterDocument { get; private set; }

        /// <summary>The tool device this device stands for; binding it builds or rebinds the document.</summary>
        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
        {
            get { return _toolDeviceToSidSpecificationsMap; }
            set
            {
                _toolDeviceToSidSpecificationsMap = value;
                if (ParameterDocument != null)
                {
                    // An existing document is rebound rather than rebuilt.
                    ParameterDocument.ToolDeviceToSidSpecificationsMap = value;
                }
                else if (Session.IsConnected && Session.SidDocument != null)
                {
                    CreateParameterDocument();
                }
            }
        }

        public DeviceName DeviceName => _toolDeviceToSidSpecificationsMap?.Name ?? new DeviceName(string.Empty);

        /// <summary>
        /// Before a tool device is bound, the session's network id names the device.
        /// </summary>
        public string Name => _toolDeviceToSidSpecificationsMap == null ? Session.DeviceNetworkId : DeviceName.ToString();

        public void Dispose()
        {
            // Runs once; a second call, such as one from user code after the session was disposed,
            // returns here.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            Session.Connected -= SessionConnected;
            Session.Disposed -= SessionDisposed;
            if (ParameterDocument != null)
            {
                var document = ParameterDocument;
                ParameterDocument = null;
                // The property is cleared before ParameterDocumentUnavailable, so handlers see no
                // document on the device; only then is the session's entry removed from the cache.
                ParameterDocumentUnavailable?.Invoke(document);
                _documentCache?.Remove(Session);
            }
            Disposed?.Invoke(this);
        }

        public override string ToString()
        {
            return Name;
        }

        private void SessionConnected(ISession session, bool wasReconnecting)
        {
            // On a reconnect the existing document is kept, so only the first connect with a SID
            // document creates one.
            if (ParameterDocument == null && session.SidDocument != null)
            {
                CreateParameterDocument();
            }
        }

        private void CreateParameterDocument()
        {
            if (_documentCache == null)
            {
                return;
            }
            ParameterDocument = _documentCache.GetParameterDocument(Session, _toolDeviceToSidSpecificationsMap);
            // The cache may return null, in which case ParameterDocumentAvailable is not raised.
            if (ParameterDocument != null)
            {
                ParameterDocumentAvailable?.Invoke(ParameterDocument);
            }
        }

        private void SessionDisposed(ISession session)
        {
            Dispose();
        }
    }
}
