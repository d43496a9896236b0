/*
 * Holds the elements of one array setting in a fixed-length array sized from the descriptor. A
 * write copies into that array at once and sets HasChanges, then raises Changed, ValueUpdated and
 * writeFinished(true) in that order. A read only raises ValueUpdated again.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>The elements of an array setting in a settings file, held here with no device behind them.</summary>
    [Serializable]
    public partial class SettingArrayValueCache : IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private readonly TextValue[] _values;

        public SettingArrayValueCache(ParameterDescriptor descriptor, TextValue value)
        {
            _descriptor = descriptor;
            // The length comes from the descriptor's array size and never changes; a descriptor
            // whose data type is not an array descriptor makes the cast throw.
            _values = new TextValue[((IArrayDescriptor)descriptor.DataTypeDescriptor).Size];
            if (value != null)
            {
                // At most Size elements are copied. With Size 4, a six-element value fills all
                // four, while a two-element value leaves elements 2 and 3 null, so IsValued is
                // false.
                Array.Copy(value.Elements, _values, Math.Min(_values.Length, value.ElementCount));
            }
        }

        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;

        [field: NonSerialized]
        public event Action Changed;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public ISession Session { get { return null; } set { } }

        public DateTime ValueUpdatedTime { get; set; }

        /// <summary>
        /// Valued only when no element is null; a zero-length array counts as valued.
        /// </summary>
        public bool IsValued => Array.TrueForAll(_values, element => element != null);

        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                {
                    throw new InvalidOperationException("Setting " + _descriptor.Name + " is not valued");
                }
                // A copy of the array is handed on, so replacing elements in it leaves the held
                // array unchanged.
                return new TextValue((TextValue[])_values.Clone());
            }
        }

        public TextValue GetElementValue(uint index)
        {
            return _values[index];
        }

        public bool IsReadRestricted => false;

        public bool IsWriteRestricted => false;

        public bool IsWriting => false;

        public bool IsMultiParameterArray => false;

        public bool CanWriteAtomically => true;

        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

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
            // Only the elements are cleared; HasChanges is left as it is and no event is raised.
            Array.Clear(_values, 0, _values.Length);
        }

        /// <summary>Values past the end of the array are refused (writeFinished(false)) and nothing is written.</summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // The sum is computed as long, so a large beginIndex cannot wrap. With Size 4, a
            // beginIndex of 3 and two values give 5, and the write is refused.
            if (newValues == null || beginIndex + newValues.Length > _values.Length)
            {
                writeFinished?.Invoke(false);
                return;
            }
            Array.Copy(newValues, 0, _values, beginIndex, newValues.Length);
            ValueUpdatedTime = DateTime.Now;
            HasChanges = true;
            Changed?.Invoke();
            ValueUpdated?.Invoke(this);
            writeFinished?.Invoke(true);
        }
    }
}
