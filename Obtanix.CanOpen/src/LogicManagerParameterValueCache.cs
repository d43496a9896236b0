/*
 * Caches one logic manager value for a CANopen session, reading it with an SDO upload and writing
 * it with an SDO download at the descriptor's multiplexor. Setting Session detaches from the old
 * session, aborts its pending exchanges and clears the value, then listens for reconnects on the
 * new session. A reconnect drops the value and all tracked exchanges without sending aborts. Read
 * and write completions update the value and raise ValueUpdated, and a write also calls the
 * caller's completion delegate once.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    class LogicManagerParameterValueCache : ILogicManagerParameterValueCache
    {
        readonly LogicManagerDescriptor _descriptor;

        Session _session;

        LogicManagerValue _value;
        SdoUpload _readOperation;
        SdoDownload _writeOperation;
        WriteFinishedDelegate _writeFinished;

        private int _currentPriority = Int32.MaxValue;

        public LogicManagerParameterValueCache(Session session, LogicManagerDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// This only adds the handler, which is first called when a later read or write completes.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public LogicManagerValue Value
        {
            get { return _value; }
        }

        public ISession Session
        {
            get { return _session; }
            set
            {
                // The value is dropped even when the same session is assigned again. Assigning a
                // session that is not a CANopen Session fails at the cast.
                _value = null;

                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }

                _session = (Session)value;

                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }
        /// <summary>
        /// Both restriction checks need a session to be set.
        /// </summary>
        public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }


        public void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        /// <summary>
        /// Only one write may be pending, so a second call throws before anything is sent. The
        /// value is checked against the descriptor and serialised, and the stream is rewound so the
        /// download starts at its first byte.
        /// </summary>
        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            if (IsWriting)
            {
                Trace.WriteLine(DateTime.Now + " : Parameter: " + _descriptor.Name + " already has a write request delegate pending.");
                throw new InvalidOperationException("Parameter: " + _descriptor.Name + " already has a write request delegate pending.");
            }

            if (!LogicManagerValue.IsValid(value,_descriptor))
            {
                Trace.WriteLine("Invalid LogicManagerValue being set on LogicManagerParameter: " + _descriptor.Name.DisplayName);
                throw new ArgumentException("Invalid LogicManager value: " + value);
            }

            DataStream dataStream = new MemoryDataStream(true);

            value.WriteToStream(dataStream);
            dataStream.Position = 0;
            _writeOperation = new SdoDownload(_descriptor.CommunicationProperties.CANopenMultiplexor.Value,
                                              WriteOperationFinished, dataStream);
            _session.Connection.Send(_writeOperation, priority);
            _writeFinished = writeFinished;
        }

        public bool WriteAllowed
        {
            get { return _session != null && _session.Connection != null; }
        }

        public bool IsWriting
        {
            get { return _writeOperation != null; }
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

        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
            // nothing to do
        }

        public event Action Changed;

        public void UpdateValue()
        {
            UpdateValue(Connection.DefaultPriority);
        }

        /// <summary>
        /// A smaller number is a higher priority. A pending read at 250 is aborted and replaced by
        /// a call at 100, while a call at 250 or higher is ignored. No read is sent without a
        /// connected session.
        /// </summary>
        public void UpdateValue(int priority)
        {
            if (IsUpdating && priority >= _currentPriority || _session == null || !_session.IsConnected)
            {
                return;
            }

            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }

            _currentPriority = priority;
            _readOperation = new SdoUpload(_descriptor.CommunicationProperties.CANopenMultiplexor.Value, ReadOperationFinished);
            _session.Connection.Send(_readOperation, priority);
        }

        public int GetReplySize
        {
            get { return 0; }
        }

        public DateTime ValueUpdatedTime
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        private bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        private void ReadOperationFinished(IMessageExchange readOperation, DataStream dataStream)
        {
            // A read aborted or replaced since it was sent reports nothing.
            if (!ReferenceEquals(readOperation, _readOperation))
            {
                return;
            }

            // A reply that fails or cannot be parsed leaves the cache unvalued, and listeners are
            // still notified.
            try
            {
                SetValue(!readOperation.DidSucceed ? null : new LogicManagerValue(dataStream, _descriptor));
            }
            catch (Exception)
            {
                SetValue(null);
            }
        }

        /// <summary>
        /// Clearing the tracked read ends the update, so the next UpdateValue call sends a new read
        /// at any priority.
        /// </summary>
        private void SetValue(LogicManagerValue newValue)
        {
            _value = newValue;
            _readOperation = null;
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }
        }

        /// <summary>
        /// An abort is only sent while connected, and the callers clear their fields either way.
        /// </summary>
        private void AbortOperation(IMessageExchange operation)
        {
            if (_session != null && _session.IsConnected)
            {
                _session.Connection.Abort(operation);
            }
        }

        /// <summary>
        /// The written bytes become the cached value only when the write succeeded and ValueUpdated
        /// has handlers. ValueUpdated is raised whether or not the write succeeded.
        /// </summary>
        private void WriteOperationFinished(IMessageExchange sender, DataStream writtenValue)
        {
            _writeOperation = null;
            if (sender.DidSucceed && ValueUpdated != null)
            {
                _value = new LogicManagerValue(writtenValue, _descriptor);
            }
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }

            // The delegate is cleared before it is invoked, so it runs only once and may start
            // another write from inside the call.
            if (_writeFinished != null)
            {
                WriteFinishedDelegate temp = _writeFinished;
                _writeFinished = null;
                temp(sender.DidSucceed);
            }
        }

        /// <summary>
        /// Pending exchanges are forgotten rather than aborted. A late read reply is then ignored,
        /// and a late write reply no longer reaches the caller's delegate.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            _value = null;
            _readOperation = null;
            _writeOperation = null;
            _writeFinished = null;
        }
    }
}
