/*
 * Presents a logic manager setting as a parameter. Its state (session, value, restrictions,
 * writing) is read from the ILogicManagerParameterValueCache it wraps, and its name, visibility,
 * initial value and export labels come from the LogicManagerDescriptor. Writes are handed to the
 * base class's ScheduleWrite, which decides when the cache's own write runs. Comparison, search
 * and export all work on the cache's current LogicManagerValue, and each treats an unvalued
 * parameter as a case of its own.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>A logic manager parameter, read and written through its value cache.</summary>
    public partial class LogicManagerParameter : ParameterBase, ILogicManagerParameter
    {
        /// <summary>
        /// The same object is passed to the base constructor, so the base class and this class
        /// share one cache.
        /// </summary>
        private readonly ILogicManagerParameterValueCache _cache;

        public LogicManagerParameter(ILogicManagerParameterValueCache cache, LogicManagerDescriptor descriptor, ParameterWriteScheduler writeScheduler)
            : base(cache, writeScheduler)
        {
            _cache = cache;
            Descriptor = descriptor;
        }

        public ILogicManagerParameterValueCache ValueCache => _cache;

        public LogicManagerDescriptor Descriptor { get; }

        public override ParameterName Name => Descriptor.Name;

        public override bool IsHidden => Descriptor.IsHidden;

        public override ISession Session => _cache.Session;

        public LogicManagerValue Value => _cache.Value;

        public override bool IsValued => _cache.Value != null;

        public override bool IsReadRestricted => _cache.IsReadRestricted;

        public override bool IsWriteRestricted => _cache.IsWriteRestricted;

        public override bool IsWriting => _cache.IsWriting;

        public override bool IsDifferentFromInitialValue
        {
            get
            {
                // An unvalued parameter, or a descriptor with no initial value, counts as
                // unchanged rather than different.
                if (Value == null || Descriptor.InitialValue == null)
                {
                    return false;
                }
                // The initial value is rebuilt from its ten-field text form on every call, and
                // that constructor throws FormatException if the field count is not ten.
                return !Value.Equals(new LogicManagerValue(Descriptor.InitialValue, Descriptor));
            }
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // The scheduler supplies the done callback when the write may run. The cache write
            // then always uses BasicParameterValueCache.DefaultPriority, and the granted lock is
            // not passed on to it.
            ScheduleWrite(writeLock,
                (grantedLock, done) => _cache.WriteValue(value, done, BasicParameterValueCache.DefaultPriority),
                writeFinished);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        public override void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        public override void BeUnvalued()
        {
            _cache.BeUnvalued();
        }

        public override bool HasSameValueAs(IParameter other)
        {
            var otherLogic = other as ILogicManagerParameter;
            if (otherLogic == null)
            {
                return false;
            }
            // Two unvalued logic manager parameters count as the same. A parameter of any other
            // kind never does.
            return Value == null ? otherLogic.Value == null : Value.Equals(otherLogic.Value);
        }

        public override string[] GetMatchingValues(Regex regex)
        {
            // Unvalued or read-restricted parameters return no matches, so a search cannot reveal
            // a value the user may not read.
            if (Value == null || IsReadRestricted)
            {
                return new string[0];
            }
            // The pattern is matched against the whole DefaultText, for example "(Input(A) And
            // NotInput(B)) Or Always", and that text is the single match returned.
            string text = Value.ToString();
            return regex.IsMatch(text) ? new[] { text } : new string[0];
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            var value = Value;
            // When unvalued, the logic and both delays are exported as empty strings, but the
            // descriptor's delay labels and units are still rendered.
            formatter.RenderLogicManagerParameter(Name,
                value == null ? string.Empty : value.DefaultText,
                Descriptor.DelayOnText,
                value == null ? string.Empty : value.DelayOnAsString(numberFormat, cultureInfo),
                Descriptor.DelayOffText,
                value == null ? string.Empty : value.DelayOffAsString(numberFormat, cultureInfo),
                Descriptor.DelayUnits);
        }
    }
}
