/*
 * Caches one array parameter of a Servlink device. UpdateValue starts a chunked read that fills
 * _reading chunk by chunk and moves it into _values only when every element has arrived, so
 * readers never see a partly read array. WriteValues hands the elements to a WriteArrayOperation,
 * whose completion merges the written elements into the cache and re-reads after a failure.
 * Replies are matched to the pending request by reference, so a reply that arrives after an abort,
 * a session change or a reconnection is ignored.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Parameter;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink
{
    /// <summary>
    /// The elements of one array parameter of a Servlink device: read in ReadArray requests that
    /// each fit the connection's reply limit, written by a WriteArrayOperation in chunks that fit its
    /// request limit. A lost link (the session's Reconnecting) unvalues it.
    /// </summary>
    public class ArrayParameterValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly IArrayDescriptor _arrayType;
        private TextValue[] _values;
        /// <summary>
        /// Collects the elements of the read under way; it becomes _values only once the read
        /// completes.
        /// </summary>
        private TextValue[] _reading;
        private ReadArray _readRequest;
        /// <summary>
        /// Kept so that every chunk of one read is sent at the priority the read started with.
        /// </summary>
        private int _readPriority;
        private WriteArrayOperation _writeOperation;
        private WriteFinishedDelegate _writeFinished;
        private ISession _session;

        public ArrayParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            _arrayType = (IArrayDescriptor)descriptor.DataTypeDescriptor;
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        public event Action Changed;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public DataAccess.ISession Session
        {
            get { return _session; }
            set
            {
                // Setting the same session again keeps the values and any pending requests.
                if (ReferenceEquals(_session, value))
                {
                    return;
                }
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                // The old session's values no longer apply, so the cache is unvalued even when the
                // new session is null.
                _values = null;
                _session = (ISession)value;
                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        public uint? Handle => _descriptor.CommunicationProperties?.ServlinkHandle;

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsValued => _values != null;

        public TextValue TextValue
        {
            get
            {
                if (_values == null)
                {
                    throw new InvalidOperationException("Parameter " + _descriptor.Name + " is not valued");
                }
                // Gives the caller a copy of the array, so changing the returned elements leaves
                // the cache as it was.
                return new TextValue((TextValue[])_values.Clone());
            }
        }

        public TextValue GetElementValue(uint index)
        {
            // Returns null when unvalued; an index past the end of a valued array throws
            // IndexOutOfRangeException.
            return _values?[index];
        }

        public bool IsReadRestricted => _session != null && !_session.AuthorizedAt(_descriptor.ReadSecurityLevel);

        public bool IsWriteRestricted => _session != null && !_session.AuthorizedAt(_descriptor.WriteSecurityLevel);

        public bool IsWriting => _writeOperation != null;

        public bool IsMultiParameterArray => _descriptor.DataTypeDescriptor is MultiParameterArrayDescriptor;

        /// <summary>True when the whole array goes in one WriteArray request.</summary>
        public bool CanWriteAtomically
        {
            get
            {
                var connection = _session?.Connection;
                // For example, 100 elements of 4 bytes need 400 bytes within the WriteArray value
                // limit of one request.
                return connection != null &&
                       _arrayType.Size * _arrayType.DataTypeDescriptor.ByteCount <= WriteArray.ValuesByteCountLimit(connection.RequestByteCountLimit);
            }
        }

        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public void UpdateValue()
        {
            UpdateValue(DataAccess.BasicParameterValueCache.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            if (_readRequest != null)
            {
                // A read in progress is neither restarted nor given the new priority.
                return;
            }
            if (_session?.Connection == null || !Handle.HasValue)
            {
                // Unvalues the cache and still raises ValueUpdated, so waiting users learn that
                // the read failed.
                ReadFinished(null);
                return;
            }
            _reading = new TextValue[_arrayType.Size];
            _readPriority = priority;
            ReadFrom(0);
        }

        public void AbortReadRequest()
        {
            var request = _readRequest;
            _readRequest = null;
            _reading = null;
            if (request != null)
            {
                _session?.Connection?.AbortMessageExchange(request);
            }
        }

        /// <summary>
        /// Writes the elements from beginIndex on. Values past the end of the array, or no connected
        /// session, fail the write at once.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Parameter " + _descriptor.Name + " already has a write pending.");
            }
            // The sum of a uint and an int is computed as a long, so it cannot wrap. For example,
            // beginIndex 4 with 3 values on a 6-element array gives 7, which is greater than 6, so
            // the write fails.
            if (_session == null || !_session.IsConnected || !Handle.HasValue || newValues == null ||
                beginIndex + newValues.Length > _arrayType.Size)
            {
                writeFinished?.Invoke(false);
                return;
            }
            _writeFinished = writeFinished;
            // IsWriting is true from here until WriteFinished or an abort clears _writeOperation.
            _writeOperation = new WriteArrayOperation(_session, Handle.Value, _arrayType.DataTypeDescriptor, beginIndex, newValues, priority, WriteFinished);
        }

        public void AbortWriteRequest()
        {
            // Clearing the callback first means an abort never reports back to the writer.
            _writeFinished = null;
            var operation = _writeOperation;
            _writeOperation = null;
            operation?.Abort();
        }

        public void BeUnvalued()
        {
            _values = null;
            AbortReadRequest();
        }

        private void ReadFrom(uint beginIndex)
        {
            var connection = _session.Connection;
            // For example, 10 elements with a limit of 4 per reply are read as 0–3, 4–7 and 8–9.
            int count = Math.Min(_arrayType.Size - (int)beginIndex,
                ReadArray.ValueCountLimit(connection.ReplyByteCountLimit, _arrayType.DataTypeDescriptor.ByteCount));
            // Math.Max(1, count) makes sure at least one element is requested, even when the reply
            // limit fits none, so the read always advances.
            _readRequest = new ReadArray(Handle.Value, _arrayType.DataTypeDescriptor, beginIndex, (ushort)Math.Max(1, count), ReadReplyReceived);
            connection.Send(_readRequest, _readPriority);
        }

        private void ReadReplyReceived(Request.Request request)
        {
            // Ignores replies to requests that were aborted or replaced.
            if (!ReferenceEquals(request, _readRequest))
            {
                return;
            }
            var read = (ReadArray)request;
            _readRequest = null;
            // A failed, empty or overrunning reply abandons the whole read, leaving the cache
            // unvalued.
            if (!read.DidSucceed || read.Values.Length == 0 || read.BeginIndex + read.Values.Length > _reading.Length)
            {
                ReadFinished(null);
                return;
            }
            Array.Copy(read.Values, 0, _reading, read.BeginIndex, read.Values.Length);
            uint next = read.BeginIndex + (uint)read.Values.Length;
            if (next < _reading.Length && _session?.Connection != null)
            {
                ReadFrom(next);
                return;
            }
            // If the connection is lost between chunks, the incomplete array is discarded rather
            // than kept.
            ReadFinished(next < _reading.Length ? null : _reading);
        }

        private void ReadFinished(TextValue[] values)
        {
            _reading = null;
            // A null here unvalues the cache; ValueUpdated is raised in both cases.
            _values = values;
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
        }

        /// <summary>
        /// The elements written are kept; after a failure the array is read again, since the device
        /// may hold other values than expected.
        /// </summary>
        private void WriteFinished(bool didSucceed, uint beginIndex, TextValue[] written)
        {
            var writeFinished = _writeFinished;
            _writeFinished = null;
            // Both fields are cleared before the callback runs, so the callback can start a new
            // write without getting an exception.
            _writeOperation = null;
            // An unvalued cache stays unvalued, because the elements written alone do not make up
            // a whole array.
            if (_values != null && written.Length > 0)
            {
                Array.Copy(written, 0, _values, beginIndex, written.Length);
                HasChanges = true;
                Changed?.Invoke();
                ValueUpdatedTime = DateTime.Now;
                ValueUpdated?.Invoke(this);
            }
            if (!didSucceed)
            {
                // Re-reads the whole array before the caller hears of the failure.
                UpdateValue();
            }
            writeFinished?.Invoke(didSucceed);
        }

        private void SessionReconnecting(DataAccess.ISession session)
        {
            // Pending work is dropped without an abort call, since its connection is gone.
            // Clearing _readRequest makes any late reply go unmatched. No ValueUpdated is raised
            // here.
            _values = null;
            _readRequest = null;
            _reading = null;
            _writeOperation = null;
            _writeFinished = null;
        }
    }
}
