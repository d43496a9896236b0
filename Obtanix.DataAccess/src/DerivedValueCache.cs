/*
 * Maps a part of a source parameter onto the cache interface. Reads, aborts, unvaluing and
 * restriction checks are passed on to the source. Subclasses supply Extract to take their part
 * from the source value, and Merge plus WriteSource to write it back. The source's update events
 * are forwarded as updates of this cache. Parsing errors from Extract and Merge become an unvalued
 * read or a failed write instead of exceptions.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Base of the caches whose value is part of another parameter's value (a bit field of an
    /// integer, a field of a structure): reads and writes go through that parameter.
    /// </summary>
    public abstract partial class DerivedValueCache : IBasicParameterValueCache
    {
        private readonly IParameter _source;

        protected DerivedValueCache(IParameter source)
        {
            _source = source;
            // Subscribed without an immediate callback, so construction raises nothing; each later
            // update of the source is re-raised with this cache as the updated value.
            _source.SubscribeValueUpdatedNoImmediateCallback(SourceValueUpdated);
        }

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public ISession Session
        {
            get { return _source.Session; }
            // The setter does nothing: the getter always reads the session from the source.
            set { }
        }

        public DateTime ValueUpdatedTime
        {
            get { return _source.ValueUpdatedTime; }
            set { }
        }

        /// <summary>
        /// Valued only when the source is valued and Extract yields a value, so a source value that
        /// does not hold this part counts as unvalued.
        /// </summary>
        public bool IsValued => _source.IsValued && SafeExtract() != null;

        public TextValue TextValue
        {
            get
            {
                var value = _source.IsValued ? SafeExtract() : null;
                if (value == null)
                {
                    throw new InvalidOperationException("The parameter is not valued");
                }
                return value;
            }
        }

        public bool IsReadRestricted => _source.IsReadRestricted;

        public bool IsWriteRestricted => _source.IsWriteRestricted;

        public bool IsWriting => _source.IsWriting;

        public abstract IBasicParameterValueCache Clone();

        public void UpdateValue()
        {
            _source.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _source.UpdateValue(priority);
        }

        public void AbortReadRequest()
        {
            _source.AbortReadRequest();
        }

        public void AbortWriteRequest()
        {
            _source.AbortWriteRequest();
        }

        public void BeUnvalued()
        {
            _source.BeUnvalued();
        }

        /// <summary>Writes the source with this part replaced; refused while the source is unvalued.</summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock)
        {
            // Refused up front: the callback gets false, Merge does not run and the source is not
            // written.
            if (!_source.IsValued)
            {
                writeFinished?.Invoke(false);
                return;
            }
            TextValue merged;
            try
            {
                // A Format, Overflow or Argument exception from Merge ends the write with false;
                // any other exception propagates to the caller.
                merged = Merge(value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                writeFinished?.Invoke(false);
                return;
            }
            WriteSource(merged, writeFinished, writeLock);
        }

        /// <summary>This part of the source value; null when the source value does not hold it.</summary>
        protected abstract TextValue Extract();

        /// <summary>The source value with this part set to the value.</summary>
        protected abstract TextValue Merge(TextValue value);

        protected abstract void WriteSource(TextValue sourceValue, WriteFinishedDelegate writeFinished, object writeLock);

        private TextValue SafeExtract()
        {
            try
            {
                // Returns null for the listed exception kinds, which IsValued and TextValue both
                // treat as unvalued.
                return Extract();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                return null;
            }
        }

        private void SourceValueUpdated(IUpdateValue source)
        {
            ValueUpdated?.Invoke(this);
        }
    }
}
