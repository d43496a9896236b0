/*
 * Holds a logic manager setting's value in memory, with no session behind it. A write copies the
 * value, stamps the time and sets HasChanges. It then raises Changed, then ValueUpdated, then
 * reports success, all before returning. A read only raises ValueUpdated again, synchronously.
 * ClearChanges resets the change flag, and BeUnvalued drops the value silently.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The value of a logic manager setting in a settings file: held here, with no device behind
    /// it. Writes take effect at once; a read only reports the held value again.
    /// </summary>
    [Serializable]
    public partial class LogicManagerParameterValueCache : ILogicManagerParameterValueCache
    {
        private readonly LogicManagerDescriptor _descriptor;
        private LogicManagerValue _value;

        /// <summary>Holds the descriptor's initial value.</summary>
        public LogicManagerParameterValueCache(LogicManagerDescriptor descriptor)
            : this(descriptor, descriptor.InitialValue == null ? null : new LogicManagerValue(descriptor.InitialValue, descriptor))
        {
        }

        public LogicManagerParameterValueCache(LogicManagerDescriptor descriptor, LogicManagerValue value)
        {
            _descriptor = descriptor;
            _value = value;
        }

        /// <summary>
        /// The handler fields are not serialized, so subscribers are not written into a settings
        /// file and must subscribe again after it is read.
        /// </summary>
        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;

        [field: NonSerialized]
        public event Action Changed;

        /// <summary>
        /// A plain subscription, because ValueUpdated here never calls a new handler at once.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Always null, and the setter ignores what it is given, since there is no device to talk
        /// to.
        /// </summary>
        public ISession Session { get { return null; } set { } }

        public DateTime ValueUpdatedTime { get; set; }

        public LogicManagerValue Value => _value;

        public bool IsReadRestricted => false;

        public bool IsWriteRestricted => false;

        public bool IsWriting => false;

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
            // The priority is ignored, because there is nothing to queue.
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
            // Neither HasChanges nor any event is touched, so listeners are not told the value is
            // gone.
            _value = null;
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            // Holds a copy, so later changes the caller makes to its own object do not alter the
            // stored value.
            _value = value == null ? null : new LogicManagerValue(value);
            ValueUpdatedTime = DateTime.Now;
            HasChanges = true;
            Changed?.Invoke();
            ValueUpdated?.Invoke(this);
            writeFinished?.Invoke(true);
        }
    }
}
