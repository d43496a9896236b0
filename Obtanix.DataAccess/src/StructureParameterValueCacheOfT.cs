/*
 * Tracks at most one read and one write of a structure at a time against a session, and keeps the
 * last value a reply brought. UpdateValue and WriteValue start operations through the abstract
 * Begin methods. A subclass reports each reply through FinishRead or FinishWrite with the handle
 * it returned, and only a handle still stored is acted on. Changing the session, or the session
 * reconnecting, clears the value and the pending operations; SetValue stores each value a reply
 * brings, stamps its time and notifies listeners.
 */
using System;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Base of the protocols' structure caches: a structure is read and written as one transfer.
    /// A protocol starts transfers in BeginRead/BeginWrite, returning its operation handle, and
    /// ends them with FinishRead/FinishWrite; replies of replaced or aborted operations are
    /// ignored.
    /// </summary>
    public abstract partial class StructureParameterValueCache<T> : IStructureParameterValueCache where T : class
    {
        private readonly StructureParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue _value;
        /// <summary>
        /// Handles of the operations in flight; null means none, and a reply whose handle is no
        /// longer stored here is ignored.
        /// </summary>
        private T _readOperation;
        private T _writeOperation;
        /// <summary>
        /// The caller's write callback, held until the write finishes, is aborted or the session
        /// reconnects.
        /// </summary>
        private WriteFinishedDelegate _writeFinished;
        /// <summary>
        /// Only compared while a read is in flight; lower numbers are more urgent.
        /// </summary>
        private int _currentPriority = int.MaxValue;

        protected StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // Goes through the setter so the Reconnecting handler is attached.
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public StructureParameterDescriptor Descriptor => _descriptor;

        protected IDataTypeDescriptor DataType => _descriptor.DataType;

        protected CommunicationProperties Communication => _descriptor.Communication;

        public ISession Session
        {
            get { return _session; }
            set
            {
                // Pending operations are aborted before the session is replaced, because the abort
                // methods talk to the stored session and only while it is connected.
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                // The value is cleared even when the same session object is set again.
                _value = null;
                _session = value;
                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsValued => _value != null;

        public TextValue TextValue
        {
            get
            {
                if (_value == null)
                {
                    throw new InvalidOperationException("Parameter " + _descriptor.Name + " is not valued");
                }
                return _value;
            }
        }

        /// <summary>
        /// The structure is restricted as a whole when any single field's level is not authorized;
        /// without a session nothing is restricted.
        /// </summary>
        public bool IsReadRestricted => _session != null && _descriptor.FieldParameterDescriptors.Any(fieldDescriptor => !_session.AuthorizedAt(fieldDescriptor.ReadSecurityLevel));

        public bool IsWriteRestricted => _session != null && _descriptor.FieldParameterDescriptors.Any(fieldDescriptor => !_session.AuthorizedAt(fieldDescriptor.WriteSecurityLevel));

        public bool IsWriting => _writeOperation != null;

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        /// <summary>A pending read is replaced only by a more urgent (lower) priority.</summary>
        public void UpdateValue(int priority)
        {
            // Example: with a read at priority 5 pending, a call at 5 or 9 returns at once, while
            // a call at 2 aborts it and starts a new read. Without a connected session nothing is
            // started.
            if ((_readOperation != null && priority >= _currentPriority) || _session == null || !_session.IsConnected)
            {
                return;
            }
            if (_readOperation != null)
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            _readOperation = BeginRead(priority);
        }

        public void AbortReadRequest()
        {
            var operation = _readOperation;
            // Cleared first, so FinishRead ignores any later reply for this handle; the protocol
            // is told to abort only while connected.
            _readOperation = null;
            if (operation != null && _session != null && _session.IsConnected)
            {
                AbortOperation(operation);
            }
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // Only one write at a time: a second one throws instead of being queued.
            if (IsWriting)
            {
                throw new InvalidOperationException("Parameter " + _descriptor.Name + " already has a write pending.");
            }
            // Without a connected session the write fails at once through the callback, and no
            // handle or callback is kept.
            if (_session == null || !_session.IsConnected)
            {
                writeFinished?.Invoke(false);
                return;
            }
            // Stored before BeginWrite starts the transfer, so FinishWrite can find the callback
            // when the reply comes.
            _writeFinished = writeFinished;
            _writeOperation = BeginWrite(value, priority);
        }

        public void AbortWriteRequest()
        {
            var operation = _writeOperation;
            _writeOperation = null;
            // The caller's callback is dropped, not invoked, so an aborted write never reports
            // back.
            _writeFinished = null;
            if (operation != null && _session != null && _session.IsConnected)
            {
                AbortOperation(operation);
            }
        }

        public void BeUnvalued()
        {
            _value = null;
            // A read in flight is aborted too, so its reply cannot bring back the value just
            // cleared.
            AbortReadRequest();
        }

        protected abstract T BeginWrite(TextValue value, int priority);

        protected abstract T BeginRead(int priority);

        protected abstract bool IsAborted(T operation);

        protected abstract void AbortOperation(T operation);

        /// <summary>Decodes a structure value from reply bytes; null when they do not hold one.</summary>
        protected TextValue ValueFromStream(DataStream dataStream)
        {
            try
            {
                // A stream already read to its end is rewound so decoding starts from the
                // beginning; any decode failure is traced and gives null, and a null passed on to
                // FinishRead leaves the cache unvalued.
                if (dataStream.Position >= dataStream.Length)
                {
                    dataStream.Position = 0;
                }
                return DataType.ReadValueFromStream(dataStream);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Invalid value for " + _descriptor.Name + ": " + e.Message, "DataAccess");
                return null;
            }
        }

        protected void FinishRead(T operation, bool didSucceed, TextValue value)
        {
            // A reply for a replaced or cleared handle, or one the subclass reports as aborted,
            // changes nothing.
            if (!ReferenceEquals(operation, _readOperation) || IsAborted(operation))
            {
                return;
            }
            _readOperation = null;
            // A failed read clears the value instead of keeping the old one.
            SetValue(didSucceed ? value : null);
        }

        protected void FinishWrite(T operation, bool didSucceed, TextValue value)
        {
            if (!ReferenceEquals(operation, _writeOperation) || IsAborted(operation))
            {
                return;
            }
            _writeOperation = null;
            var writeFinished = _writeFinished;
            _writeFinished = null;
            // Worked cases: success with a value stores it; success with null keeps the current
            // value and reads nothing; failure starts a fresh read to learn what the device holds.
            // The callback runs last, after listeners have seen any new value.
            if (didSucceed && value != null)
            {
                SetValue(value);
            }
            else if (!didSucceed)
            {
                UpdateValue();
            }
            writeFinished?.Invoke(didSucceed);
        }

        private void SetValue(TextValue value)
        {
            _value = value;
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
        }

        /// <summary>The link dropped: requests in flight are lost, and a pending write is reported as failed.</summary>
        private void SessionReconnecting(ISession session)
        {
            // Handles are dropped without calling AbortOperation, so later replies fail the handle
            // check; the pending write's callback is reported as failed exactly once.
            _value = null;
            _readOperation = null;
            _writeOperation = null;
            var writeFinished = _writeFinished;
            _writeFinished = null;
            writeFinished?.Invoke(false);
        }
    }
}
