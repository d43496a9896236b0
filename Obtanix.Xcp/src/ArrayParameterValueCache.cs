/*
 * Caches the values of one array parameter element by element, filling them from whole-array XCP
 * reads and from the elements of completed partial writes. Reads and writes are queued on the
 * session's connection and finish in ReadOperationFinished and WriteOperationFinished, which clear
 * the pending operation, update the element array and raise ValueUpdated. At most one read and one
 * write are outstanding at a time, and the two pending-operation fields also serve as the
 * IsUpdating and IsWriting flags. Changing Session aborts both before the new session is taken.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Operation;
using SID = Obtanix.Sid;

namespace Obtanix.Xcp
{
    class ArrayParameterValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// One slot per array element; a null slot means that element has no value yet, and the
        /// parameter counts as valued only when no slot is null.
        /// </summary>
        private SID.TextValue[] _values;
        private Session _session;
        private ReadArray _readOperation;
        private WriteArray _writeOperation;
        private WriteFinishedDelegate _writeFinished;
        /// <summary>
        /// Priority of the outstanding read. It starts at int.MaxValue and is compared only while a
        /// read is pending, so a stale value never blocks a request made after a read has
        /// completed.
        /// </summary>
        private int _currentPriority = int.MaxValue;

        public ArrayParameterValueCache(Session session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // The descriptor's data type must be an array descriptor, else the cast throws; all
            // slots start null, so a new cache is unvalued until every element has been read or
            // written.
            _values = new SID.TextValue[((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size];
            // Assigning through the Session property rather than the field also runs its aborts,
            // which find nothing pending here.
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;
        /// <summary>
        /// Only adds the handler and does not call it now; it first runs on the next completed read
        /// or successful write.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public SID.TextValue GetElementValue(uint index)
        {
            // An index at or past the descriptor's size throws IndexOutOfRangeException, and an
            // element not yet read returns null.
            return _values[index];
        }

        public SID.TextValue TextValue
        {
            get
            {
                if (!IsValued)
                {
                    throw new InvalidOperationException("Parameter is not valued");
                }
                // Built from all cached elements, which the IsValued check guarantees are
                // non-null.
                return new SID.TextValue(_values);
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        public bool IsValued
        {
            get { return !Array.Exists(_values, element => element == null); }
        }

        /// <summary>
        /// Clears every element and drops any pending read, so IsValued stays false until a later
        /// read refills the array.
        /// </summary>
        public void BeUnvalued()
        {
            for (int i = 0; i < _values.Length; i++)
            {
                _values[i] = null;
            }
            AbortReadRequest();
        }

        public void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }
        public void AbortWriteRequest()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
            _writeFinished = null;
        }

        private void AbortOperation(XcpOperation operation)
        {
            // When disconnected, the operation is not aborted on the connection; the caller only
            // drops its reference.
            if (operation != null && _session != null && _session.IsConnected)
            {
                _session.Connection.Abort(operation);
            }
        }

        public bool IsWriting { get { return _writeOperation != null; } }

        /// <param name="priority">Decides ordering of subsequent messages that waiting for transmission. Lower values are sent before higher values.</param>
        public void WriteValues(uint beginIndex, SID.TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Only one write may be in flight; a second call before the first finishes throws.
            if (IsWriting)
            {
                throw new InvalidOperationException();
            }
            uint elementByteSize = (uint)((IArrayDescriptor)_descriptor.DataTypeDescriptor).DeviceDataType.ByteCount;
            // The write starts at the element's own address: base address + beginIndex × element
            // size. For example, a base of 4096 with 4-byte elements and beginIndex 3 starts at
            // 4108. The descriptor must carry an XCP address, because Value on the nullable throws
            // otherwise.
            uint startingAddress = _descriptor.CommunicationProperties.XcpAddress.Value + beginIndex * elementByteSize;
            _writeOperation = new WriteArray(startingAddress,
                                             _session.Connection.IsLittleEndian,
                                             _session.Connection.MaximumBlockSize,
                                             _session.Connection.MinimumBlockSeperationTime,
                                             beginIndex,
                                             newValues,
                                             _descriptor.DataTypeDescriptor,
                                             WriteOperationFinished);
            _session.Connection.Execute(_writeOperation, priority);
            _writeFinished = writeFinished;
        }

        public void WriteValues2(uint beginIndex, SID.TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Same as WriteValues; the writeLock argument is not passed on.
            this.WriteValues(beginIndex, newValues, writeFinished, priority);
        }

        public bool CanWriteAtomically => true;

        private void WriteOperationFinished(XcpOperation writeOperation)
        {
            // A null pending write means it was aborted by AbortWriteRequest or a session change,
            // so the late completion is ignored and writeFinished is not called.
            if (_writeOperation == null) return;
            WriteArray completingOperation = _writeOperation;
            _writeOperation = null;
            if (!completingOperation.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0} WriteValue failed.", _descriptor.Name), "XCP");
                // After a failed write the device contents are unknown, so no element is changed
                // and a full reread is queued at the default priority 250.
                UpdateValue();
            }
            else
            {
                try
                {
                    // Copies the written values into the slots starting at beginIndex; for
                    // beginIndex 2 and three values, slots 2 to 4 change. More values than fit
                    // make Array.Copy throw, which falls back to a reread.
                    SetValues(completingOperation.BeginIndex, completingOperation.Values);
                    IndicateValueUpdated();
                }
                catch (Exception)
                {
                    UpdateValue();			// message cononical type but list delivered invalid number of elements
                }
                // Changed is raised only after a successful write, not after reads.
                Changed?.Invoke();
            }
            if (_writeFinished != null)
            {
                WriteFinishedDelegate tempWriteFinished = _writeFinished;
                // The field is cleared before the callback runs, so a callback that starts another
                // write keeps its new callback instead of having it wiped afterwards.
                _writeFinished = null;
                tempWriteFinished(writeOperation.DidSucceed);
            }
        }

        private void SetValues(uint beginIndex, SID.TextValue[] deviceValues)
        {
            Array.Copy(deviceValues, 0, _values, beginIndex, deviceValues.Length);
        }

        public bool IsReadRestricted
        {
            // Restricted when the session is not authorized at the descriptor's read level; this
            // needs a non-null session.
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public bool IsMultiParameterArray { get { return false; } }

        // Array descriptors don't allow maps.
        public bool HasChanges { get; private set; }

        public void ClearChanges() { }
        // Array parameter maps don't exist...

        public event Action Changed;
        // Array descriptors don't allow maps, so this isn't needed for arrays.

        public void UpdateValue()
        {
            // The default priority 250 matches the default that Connection.Execute uses.
            UpdateValue(250);
        }
        /// <param name="priority">Decides ordering of subsequent messages that waiting for transmission. Lower values are sent before higher values.</param>
        public void UpdateValue(int priority)
        {
            // A pending read blocks any request with an equal or larger priority value, and
            // nothing is queued without a connected session. For example, with a read pending at
            // 250, a request at 300 is dropped, while one at 100 aborts it below and re-reads at
            // 100.
            if ((IsUpdating && priority >= _currentPriority) ||
                _session == null || !_session.IsConnected) return;
            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            // Always reads the whole array from the base address, never a subrange.
            _readOperation = new ReadArray(_descriptor.CommunicationProperties.XcpAddress.Value, _descriptor.DataTypeDescriptor, ReadOperationFinished);
            _session.Connection.Execute(_readOperation, _currentPriority);
        }

        private bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        private void ReadOperationFinished(XcpOperation readOperation)
        {
            // A null pending read means it was aborted, so the completion is ignored.
            if (_readOperation == null) return;
            ReadArray completingOperation = _readOperation;
            _readOperation = null;
            if (!completingOperation.DidSucceed)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0} ReadValue failed.", _descriptor.Name), "XCP");
            }
            try
            {
                if (completingOperation.DidSucceed)
                {
                    // A successful read replaces the slots from index 0 onward with the returned
                    // elements.
                    SetValues(0, completingOperation.Value.Elements);
                }
                else
                {
                    // A failed read, or a reply that cannot be copied such as one with more
                    // elements than slots, unvalues the whole array.
                    BeUnvalued();
                }
            }
            catch (Exception)
            {
                BeUnvalued();
            }
            // Listeners are told after every completed read, failed ones included, so they can see
            // IsValued turn false.
            IndicateValueUpdated();
        }

        private void IndicateValueUpdated()
        {
            ValueUpdated?.Invoke(this);
        }

        public ISession Session
        {
            get { return _session; }
            set
            {
                // Outstanding operations belong to the old connection, so they are aborted there
                // before the switch.
                AbortReadRequest();
                AbortWriteRequest();
                // Any ISession that is not this Session type becomes null, after which UpdateValue
                // returns without reading.
                _session = value as Session;
            }
        }

        public DateTime ValueUpdatedTime
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }
    }
}
