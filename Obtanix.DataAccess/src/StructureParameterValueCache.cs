/*
 * Holds a structure value in memory for a settings file, with no session behind it. Writes take
 * effect at once and report success, and a read only raises ValueUpdated with the value already
 * held. It is never restricted or writing, and binary serialization keeps its descriptor and value
 * but not its listeners.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>The value of a structure setting in a settings file, held here with no device behind it.</summary>
    [Serializable]
    public partial class StructureParameterValueCache : IStructureParameterValueCache
    {
        private readonly StructureParameterDescriptor _descriptor;
        private TextValue _value;

        /// <summary>Holds the descriptor's initial value.</summary>
        public StructureParameterValueCache(StructureParameterDescriptor descriptor)
            : this(descriptor, descriptor.InitialValue)
        {
        }

        public StructureParameterValueCache(StructureParameterDescriptor descriptor, TextValue value)
        {
            _descriptor = descriptor;
            _value = value;
        }

        /// <summary>
        /// Excluded from serialization, so a cache read back has no subscribers until handlers
        /// subscribe again.
        /// </summary>
        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Always null, and a set is ignored, since no device stands behind the value.
        /// </summary>
        public ISession Session { get { return null; } set { } }

        public DateTime ValueUpdatedTime { get; set; }

        public bool IsValued => _value != null;

        public TextValue TextValue
        {
            get
            {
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

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            // The priority plays no part and nothing is fetched; listeners are just told about the
            // value already held.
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
            // A later TextValue read throws until a write sets a value again.
            _value = null;
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // Any value is taken, null included; the time is stamped, listeners are told, and then
            // the callback is invoked at once with true.
            _value = value;
            ValueUpdatedTime = DateTime.Now;
            ValueUpdated?.Invoke(this);
            writeFinished?.Invoke(true);
        }
    }
}
