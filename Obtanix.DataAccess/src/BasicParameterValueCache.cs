using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Base of the protocols' basic parameter caches. A protocol starts its reads in UpdateValue
    /// and its writes in BeginWrite, and reports each end through ReadValueFinished/UpdateFinished
    /// or WriteOperationFinished (with the value as text, or as the raw bytes of the reply, which
    /// are decoded with the descriptor's data type). The cache keeps the value, its time, and
    /// raises ValueUpdated after every read and every successful write. A lost link (the session's
    /// Reconnecting) unvalues it.
    /// </summary>
    public abstract partial class BasicParameterValueCache : IBasicParameterValueCache
    {
        public const int DefaultPriority = (int)Priority.Default;

        private readonly ParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue _value;
        private WriteFinishedDelegate _writeFinished;

        protected BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        /// <summary>The copy shares descriptor and session and starts unvalued.</summary>
        protected BasicParameterValueCache(BasicParameterValueCache other)
        {
            _descriptor = other._descriptor;
            Session = other._session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public ParameterDescriptor Descriptor => _descriptor;

        public ISession Session
        {
            get { return _session; }
            set
            {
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

        public bool IsReadRestricted => _session != null && !_session.AuthorizedAt(_descriptor.ReadSecurityLevel);

        public bool IsWriteRestricted => _session != null && !_session.AuthorizedAt(_descriptor.WriteSecurityLevel);

        public abstract bool IsWriting { get; }

        public abstract IBasicParameterValueCache Clone();

        public void UpdateValue()
        {
            UpdateValue(DefaultPriority);
        }

        public abstract void UpdateValue(int priority);

        public abstract void AbortReadRequest();

        /// <summary>
        /// Writes the value. With no connected session the write fails at once; a second write
        /// while one is pending throws.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Parameter " + _descriptor.Name + " already has a write pending.");
            }
            if (_session == null || !_session.IsConnected)
            {
                writeFinished?.Invoke(false);
                return;
            }
            _writeFinished = writeFinished;
            try
            {
                BeginWrite(value, priority, writeLock);
            }
            catch
            {
                _writeFinished = null;
                throw;
            }
        }

        public void AbortWriteRequest()
        {
            _writeFinished = null;
            if (IsWriting)
            {
                AbortWrite();
            }
        }

        public void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        protected abstract void BeginWrite(TextValue value, int priority, object writeLock = null);

        protected abstract void AbortWrite();

        /// <summary>A read ended; a failed read leaves the cache unvalued.</summary>
        protected void ReadValueFinished(bool didSucceed, TextValue value)
        {
            SetValue(didSucceed ? value : null);
        }

        /// <summary>A read ended with the reply bytes, decoded with the descriptor's data type.</summary>
        protected void UpdateFinished(bool didSucceed, DataStream dataStream)
        {
            SetValue(didSucceed ? Decode(dataStream) : null);
        }

        /// <summary>
        /// A write ended. On success the written value becomes the cached value; on failure the
        /// device value is read back, since it is no longer known.
        /// </summary>
        protected void WriteOperationFinished(bool didSucceed, TextValue writtenValue)
        {
            var writeFinished = _writeFinished;
            _writeFinished = null;
            if (didSucceed)
            {
                SetValue(writtenValue);
            }
            else
            {
                UpdateValue();
            }
            writeFinished?.Invoke(didSucceed);
        }

        protected void WriteOperationFinished(bool didSucceed, DataStream writtenValue)
        {
            WriteOperationFinished(didSucceed, didSucceed ? Decode(writtenValue) : null);
        }

        private TextValue Decode(DataStream dataStream)
        {
            if (dataStream == null)
            {
                return null;
            }
            try
            {
                if (dataStream.Position >= dataStream.Length)
                {
                    dataStream.Position = 0;
                }
                return _descriptor.DataTypeDescriptor.ReadValueFromStream(dataStream);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Invalid value for " + _descriptor.Name + ": " + e.Message, "DataAccess");
                return null;
            }
        }

        private void SetValue(TextValue value)
        {
            _value = value;
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
        }

        /// <summary>
        /// The link dropped: requests in flight are lost. Reads are dropped, and a pending write
        /// is reported as failed so that its writer does not wait for ever.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            _value = null;
            AbortReadRequest();
            var writeFinished = _writeFinished;
            _writeFinished = null;
            if (IsWriting)
            {
                AbortWrite();
            }
            writeFinished?.Invoke(false);
        }
    }
}
