/*
 * Reads and writes one device parameter over SDO, addressed by the 24-bit CANopen multiplexor from
 * the parameter descriptor. Reads are SDO uploads and writes are SDO downloads, both sent through
 * the Connection of the owning Session, so the session must be a CANopen Session. At most one read
 * and one write are tracked at a time. Each completion callback clears its tracked operation and
 * passes the result to the base cache through UpdateFinished or WriteOperationFinished.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        private SdoDownload _writeOperation;
        private readonly uint _canOpenMultiplexor;
        private readonly IDataTypeDescriptor _dataType;
        private SdoUpload _readOperation;
        private int _currentPriority = Int32.MaxValue;


        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            // This fails at construction rather than at the first read, because every exchange
            // needs the multiplexor.
            if (!descriptor.CommunicationProperties.CANopenMultiplexor.HasValue)
            {
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include CANopen multiplexor value");
            }
            _canOpenMultiplexor = descriptor.CommunicationProperties.CANopenMultiplexor.Value;
            _dataType = descriptor.DataTypeDescriptor;
        }

        /// <summary>
        /// The clone keeps the address and data type but starts with no read or write of its own in
        /// flight.
        /// </summary>
        public BasicParameterValueCache(BasicParameterValueCache other)
            : base(other)
        {
            _canOpenMultiplexor = other._canOpenMultiplexor;
            _dataType = other._dataType;
        }

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        /// <summary>
        /// A smaller number is a higher priority. Example: with a read pending at 250, a call at
        /// 100 aborts it and resends at 100, while a call at 250 or 300 is dropped. Nothing is sent
        /// while the session is absent or disconnected.
        /// </summary>
        public override void UpdateValue(int priority)
        {
            if (IsUpdating && priority >= _currentPriority || 
                Session == null || !Session.IsConnected)
            {
                return;
            }

            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }

            _currentPriority = priority;
            _readOperation = new SdoUpload(_canOpenMultiplexor, ReadFinished);

            Connection.Send(_readOperation, _currentPriority);
        }

        private bool IsUpdating
        {
            get { return _readOperation != null; }
        }


        /// <summary>
        /// Callbacks from a read that was aborted or replaced are dropped, so only the current read
        /// reports a result.
        /// </summary>
        private void ReadFinished(IMessageExchange readOperation, DataStream dataStream)
        {
            if (_readOperation == null || !ReferenceEquals(readOperation, _readOperation) || _readOperation.Aborted)
            {
                return;
            }

            _readOperation = null;
            UpdateFinished(readOperation.DidSucceed, dataStream);
        }

        public override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            // The data type writes the value into the stream, and the stream is rewound to
            // position 0 so the download sends it from the first byte.
            DataStream dataStream = new MemoryDataStream(true);

            _dataType.WriteValueToStream(value, dataStream);
            dataStream.Position = 0;
            _writeOperation = new SdoDownload(_canOpenMultiplexor, WriteOperationFinished, dataStream);
            Connection.Send(_writeOperation, priority);
        }

        public override bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        protected override void AbortWrite()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
        }

        private void WriteOperationFinished(IMessageExchange sender, DataStream writtenValue)
        {
            _writeOperation = null;
            WriteOperationFinished(sender.DidSucceed, writtenValue);
        }

        /// <summary>
        /// An abort is only sent while connected, and the callers clear their field either way.
        /// </summary>
        private void AbortOperation(IMessageExchange operation)
        {
            if (operation != null && Session != null && Session.IsConnected)
            {
                Connection.Abort(operation);
            }
        }

        private Connection Connection
        {
            // The cast fails if the session is not a CANopen Session.
            get
            {
                Session session = (Session)Session;
                return session.Connection;
            }
        }
    }
}
