/*
 * Holds one basic setting value in memory. A write is checked by the descriptor's data type,
 * stored, timestamped, and reported through ValueUpdated and then writeFinished(true) before
 * WriteValue returns. UpdateValue just raises ValueUpdated again with the held value.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The value of a basic setting in a settings file: held here, with no device behind it.
    /// Writes take effect at once; a read reports the held value again.
    /// </summary>
    [Serializable]
    public partial class SettingValueCache : IBasicParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private TextValue _value;

        public SettingValueCache(ParameterDescriptor descriptor, TextValue value)
        {
            _descriptor = descriptor;
            _value = value;
        }

        /// <summary>
        /// The event is not serialized, so a deserialized cache starts with no listeners; that is
        /// why each invocation uses ?.
        /// </summary>
        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public ISession Session { get { return null; } set { } }

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsValued => _value != null;

        public TextValue TextValue
        {
            get
            {
                // Reading an unvalued setting throws rather than returning null, so IsValued is
                // the check to make first.
                if (_value == null)
                {
                    throw new InvalidOperationException("Setting " + _descriptor.Name + " is not valued");
                }
                return _value;
            }
        }

        public bool IsReadRestricted => false;

        public bool IsWriteRestricted => false;

        public bool IsWriting => false;

        public IBasicParameterValueCache Clone()
        {
            // The copy shares the same TextValue object and keeps the timestamp, but it has no
            // ValueUpdated listeners.
            return new SettingValueCache(_descriptor, _value) { ValueUpdatedTime = ValueUpdatedTime };
        }

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        /// <summary>
        /// The priority is not used.
        /// </summary>
        public void UpdateValue(int priority)
        {
            ValueUpdated?.Invoke(this);
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        public void BeUnvalued()
        {
            // Clears the value without raising ValueUpdated or changing ValueUpdatedTime.
            _value = null;
        }

        /// <summary>A value the data type cannot parse is refused (writeFinished(false)).</summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            // Null is refused before CanParse is asked; a refused write leaves the value and the
            // timestamp unchanged.
            if (value == null || !_descriptor.DataTypeDescriptor.CanParse(value))
            {
                writeFinished?.Invoke(false);
                return;
            }
            _value = value;
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
            writeFinished?.Invoke(true);
        }
    }
}
