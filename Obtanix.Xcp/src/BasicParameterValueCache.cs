/*
 * Adapts the shared data-access basic parameter cache to XCP by supplying read and write
 * operations for a single value at the descriptor's XCP address. The base class decides when to
 * read or write and receives results through ReadValueFinished and WriteOperationFinished. This
 * class only builds ReadValue and WriteValue operations, queues them on the session's Connection
 * and tracks the one pending read and one pending write.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;
using SID = Obtanix.Sid;

namespace Obtanix.Xcp
{
    class BasicParameterValueCache : DataAccess.BasicParameterValueCache
    {
        private WriteValue _writeOperation;
        private ReadValue _readOperation;
        private readonly uint _xcpAddress;
        private readonly IDataTypeDescriptor _dataType;
        private int _currentPriority = int.MaxValue;

        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
            : base(session, descriptor)
        {
            // Every read and write targets this address, so a descriptor without one cannot
            // produce a cache.
            if (!descriptor.CommunicationProperties.XcpAddress.HasValue)
            {
                throw new ArgumentException("Parameter can't be created because descriptor doesn't include XCP Address");
            }
            _xcpAddress = descriptor.CommunicationProperties.XcpAddress.Value;
            _dataType = descriptor.DataTypeDescriptor;
        }

        public BasicParameterValueCache(BasicParameterValueCache other)
            : base(other)
        {
            // The copy takes the address and data type but no pending operations, so a clone
            // starts with nothing in flight.
            _xcpAddress = other._xcpAddress;
            _dataType = other._dataType;
        }

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        /// <param name="priority">Decides ordering of subsequent reads/writes that waiting for transmission. Lower values are sent before higher values.</param>
        /// <remarks>Read requests are superseded by later requests if the same priority is used.</remarks>
        public override void UpdateValue(int priority)
        {
            // For example, with a read pending at 250, a call at 250 or 300 returns, while one at
            // 100 aborts it and re-reads at 100. _currentPriority is only compared while a read is
            // pending.
            if ((IsUpdating && priority >= _currentPriority) ||
                Session == null || !Session.IsConnected) return;             // update value during update superseded by earlier request
            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            _readOperation = new ReadValue(_xcpAddress, _dataType, ReadValueFinished);
            Connection.Execute(_readOperation, _currentPriority);
        }

        private bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        private void ReadValueFinished(XcpOperation readOperation)
        {
            // Callbacks from aborted or superseded reads are ignored by comparing identity with
            // the current pending read.
            if (_readOperation == null || !ReferenceEquals(readOperation, _readOperation)) return;
            // The value is taken before the field is cleared, then handed to the base class along
            // with the success flag.
            SID.TextValue newValue = _readOperation.Value;
            _readOperation = null;
            ReadValueFinished(readOperation.DidSucceed, newValue);
        }

        public override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        protected override void BeginWrite(SID.TextValue value, int priority, object writeLock = null)
        {

            _writeOperation = new WriteValue(_xcpAddress,
                                                 Connection.IsLittleEndian,
                                                 Connection.MaximumBlockSize,
                                                 Connection.MinimumBlockSeperationTime,
                                                 value,
                                                 _dataType,
                                                 XcpWriteFinished);
            Connection.Execute(_writeOperation, priority);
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

        private void XcpWriteFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null) return;
            _writeOperation = null;
            // Reports the value that was written, taken from the finished operation.
            WriteOperationFinished(writeOperation.DidSucceed, ((WriteValue)writeOperation).Value);
        }

        private void AbortOperation(XcpOperation operation)
        {
            if (operation == null) return;
            // The connection can only abort while connected; otherwise the operation is disposed
            // directly.
            if (Session != null && Session.IsConnected)
            {
                Connection.Abort(operation);
            }
            else
            {
                operation.Dispose();
            }
        }

        private Connection Connection
        {
            get
            {
                // Session must be this assembly's Session type; the cast throws for other ISession
                // implementations.
                return ((Session)Session).Connection;
            }
        }
    }
}
