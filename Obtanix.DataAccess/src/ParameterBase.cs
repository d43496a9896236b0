using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// What the parameter classes share: the value-updated event (re-raised with the parameter as
    /// sender; a handler added hears the next read or write, not the value already held), change
    /// tracking, and writes queued through the document's write scheduler.
    /// </summary>
    public abstract partial class ParameterBase : IParameter
    {
        private Action<IUpdateValue> _valueUpdated;
        private readonly ParameterWriteScheduler _writeScheduler;

        protected ParameterBase(IUpdateValue cache, ParameterWriteScheduler writeScheduler)
        {
            Cache = cache;
            _writeScheduler = writeScheduler ?? new ParameterWriteScheduler();
            if (cache != null)
            {
                cache.SubscribeValueUpdatedNoImmediateCallback(CacheValueUpdated);
            }
        }

        protected IUpdateValue Cache { get; }

        public ParameterWriteScheduler WriteScheduler => _writeScheduler;

        public event Action<IUpdateValue> ValueUpdated
        {
            add { _valueUpdated += value; }
            remove { _valueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _valueUpdated += valueUpdated;
        }

        public event Action Changed;

        public abstract ParameterName Name { get; }

        public abstract bool IsHidden { get; }

        public abstract bool IsValued { get; }

        public abstract bool IsReadRestricted { get; }

        public abstract bool IsWriteRestricted { get; }

        public abstract bool IsWriting { get; }

        public abstract bool IsDifferentFromInitialValue { get; }

        public virtual ISession Session => Cache?.Session;

        public virtual DateTime ValueUpdatedTime
        {
            get { return Cache == null ? DateTime.MinValue : Cache.ValueUpdatedTime; }
            set
            {
                if (Cache != null)
                {
                    Cache.ValueUpdatedTime = value;
                }
            }
        }

        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public void UpdateValue()
        {
            UpdateValue(BasicParameterValueCache.DefaultPriority);
        }

        public virtual void UpdateValue(int priority)
        {
            Cache?.UpdateValue(priority);
        }

        public virtual void AbortReadRequest()
        {
            Cache?.AbortReadRequest();
        }

        public abstract void AbortWriteRequest();

        public abstract void BeUnvalued();

        public abstract bool HasSameValueAs(IParameter other);

        public abstract string[] GetMatchingValues(Regex regex);

        public abstract void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);

        public override string ToString()
        {
            return Name == null ? base.ToString() : Name.ToString();
        }

        /// <summary>
        /// Runs a write when the scheduler lets it. A write made under the lock already held runs
        /// at once and leaves the lock to its holder; otherwise the lock is released when the
        /// write ends. The write reports through done, which must be called exactly once.
        /// </summary>
        protected void ScheduleWrite(object writeLock, Action<object, WriteFinishedDelegate> write, WriteFinishedDelegate writeFinished)
        {
            var owner = new object();
            _writeScheduler.ScheduleWrite(owner, grantedLock =>
            {
                bool nested = writeLock != null && ReferenceEquals(grantedLock, writeLock);
                write(grantedLock, succeeded =>
                {
                    if (!nested)
                    {
                        _writeScheduler.WriteFinished(owner);
                    }
                    if (succeeded)
                    {
                        SignalChanged();
                    }
                    writeFinished?.Invoke(succeeded);
                });
            }, writeLock);
        }

        protected void SignalChanged()
        {
            HasChanges = true;
            Changed?.Invoke();
        }

        protected void SignalValueUpdated()
        {
            _valueUpdated?.Invoke(this);
        }

        private void CacheValueUpdated(IUpdateValue cache)
        {
            SignalValueUpdated();
        }
    }
}
