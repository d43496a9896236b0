using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The value of one basic parameter of a Servlink device, read with ReadValue (or by its update
    /// group's ReadMultipleValues) and written with WriteValue, addressed by the SID's Servlink handle.
    /// A request belongs to the connection it was sent on; once the session has another connection
    /// (or none) it no longer counts as pending, since its reply is lost with the old one.
    /// </summary>
    public class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        private ReadValue _readRequest;
        private WriteValue _writeRequest;
        private IConnection _readConnection;
        private IConnection _writeConnection;

        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
        }

        private BasicParameterValueCache(BasicParameterValueCache other)
            : base(other)
        {
        }

        public uint? Handle => Descriptor.CommunicationProperties?.ServlinkHandle;

        public override bool IsWriting => _writeRequest != null && ReferenceEquals(_writeConnection, Connection);

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        /// <summary>A read already under way is not repeated; without a connection or handle the read fails at once.</summary>
        public override void UpdateValue(int priority)
        {
            var connection = Connection;
            if (_readRequest != null && ReferenceEquals(_readConnection, connection))
            {
                return;
            }
            if (connection == null || !Handle.HasValue)
            {
                ReadValueFinished(false, null);
                return;
            }
            _readRequest = new ReadValue(Handle.Value, Descriptor.DataTypeDescriptor, ReadReplyReceived);
            _readConnection = connection;
            connection.Send(_readRequest, priority);
        }

        public override void AbortReadRequest()
        {
            var request = _readRequest;
            _readRequest = null;
            if (request != null)
            {
                Connection?.AbortMessageExchange(request);
            }
        }

        /// <summary>The end of a read made by the update group's ReadMultipleValues.</summary>
        internal void MultiReadFinished(bool succeeded, byte[] value)
        {
            UpdateFinished(succeeded, succeeded ? new MemoryDataStream(value, false) : null);
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            if (!Handle.HasValue)
            {
                WriteOperationFinished(false, (TextValue)null);
                return;
            }
            _writeRequest = new WriteValue(Handle.Value, Descriptor.DataTypeDescriptor, value, WriteReplyReceived);
            _writeConnection = Connection;
            _writeConnection.Send(_writeRequest, priority);
        }

        protected override void AbortWrite()
        {
            var request = _writeRequest;
            _writeRequest = null;
            if (request != null)
            {
                Connection?.AbortMessageExchange(request);
            }
        }

        private IConnection Connection => (Session as ISession)?.Connection;

        private void ReadReplyReceived(Request.Request request)
        {
            if (!ReferenceEquals(request, _readRequest))
            {
                return;
            }
            _readRequest = null;
            ReadValueFinished(request.DidSucceed, ((ReadValue)request).Value);
        }

        private void WriteReplyReceived(Request.Request request)
        {
            if (!ReferenceEquals(request, _writeRequest))
            {
                return;
            }
            _writeRequest = null;
            WriteOperationFinished(request.DidSucceed, ((WriteValue)request).Value);
        }
    }
}
