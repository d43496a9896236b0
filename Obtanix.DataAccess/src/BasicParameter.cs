/*
 * Represents a single-valued parameter by forwarding its value, state flags and writes to a basic
 * value cache, with name, units, data type and initial value taken from the descriptor. Writes are
 * handed to the base class's ScheduleWrite together with the document's write scheduler. The write
 * constraint is either given at construction or built on first use from the descriptor. The static
 * FormatValue and SameValue helpers are also used by array parameters to format and compare
 * element values.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A single-valued parameter of a document, read and written through its value cache (a
    /// protocol's cache for a device, a plain value for a settings file).
    /// </summary>
    public partial class BasicParameter : ParameterBase, INumericParameter
    {
        private readonly IBasicParameterValueCache _cache;
        private readonly ParameterDescriptor _descriptor;
        /// <summary>
        /// Not readonly: when it starts null, it is filled on first use of WriteConstraint and then
        /// kept.
        /// </summary>
        private IWriteConstraint _writeConstraint;

        /// <param name="writeConstraint">The values it accepts, when its protocol sets them; else its descriptor's range.</param>
        public BasicParameter(IBasicParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument parameterDocument,
            IWriteConstraint writeConstraint = null)
            : base(cache, parameterDocument?.ParameterWriteScheduler)
        {
            _cache = cache;
            _descriptor = descriptor;
            ParameterDocument = parameterDocument;
            _writeConstraint = writeConstraint;
        }

        public IBasicParameterValueCache ValueCache => _cache;

        public ParameterDescriptor Descriptor => _descriptor;

        public IParameterDocument ParameterDocument { get; }

        public override ParameterName Name => _descriptor.Name;

        public override bool IsHidden => _descriptor.IsHidden;

        public string Units => _descriptor.Units;

        public override ISession Session => _cache.Session;

        public override bool IsValued => _cache.IsValued;

        public TextValue TextValue => _cache.TextValue;

        /// <summary>
        /// The cached text converted with AsULong; bit fields read their base value through this.
        /// </summary>
        public ulong NumericValue => TextValue.AsULong();

        public override bool IsReadRestricted => _cache.IsReadRestricted;

        public override bool IsWriteRestricted => _cache.IsWriteRestricted;

        public override bool IsWriting => _cache.IsWriting;

        /// <summary>
        /// Builds a descriptor-based constraint on the first call and keeps it for later calls.
        /// </summary>
        public IWriteConstraint WriteConstraint => _writeConstraint ?? (_writeConstraint = new DescriptorWriteConstraint(_descriptor));

        public override bool IsDifferentFromInitialValue
        {
            get
            {
                // An unvalued parameter, or one whose descriptor has no initial value, never
                // counts as changed.
                if (!IsValued || _descriptor.InitialValue == null)
                {
                    return false;
                }
                return !SameValue(_descriptor.DataTypeDescriptor, TextValue, _descriptor.InitialValue);
            }
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // The lambda is handed to ScheduleWrite, which calls it with the lock it grants and a
            // completion callback; the cache then writes the value at default priority.
            ScheduleWrite(writeLock,
                (grantedLock, done) => _cache.WriteValue(value, done, BasicParameterValueCache.DefaultPriority, grantedLock),
                writeFinished);
        }

        public string ValueAsString(string format, IFormatProvider formatProvider)
        {
            // Formats with the parameter's own data type, so numeric types apply their own
            // formatting.
            return FormatValue(_descriptor.DataTypeDescriptor, TextValue, format, formatProvider);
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
            var otherBasic = other as IBasicParameter;
            // Only basic parameters compare. A valued/unvalued mismatch counts as a difference,
            // while two unvalued parameters count as equal.
            if (otherBasic == null || IsValued != otherBasic.IsValued)
            {
                return false;
            }
            return !IsValued || SameValue(_descriptor.DataTypeDescriptor, TextValue, otherBasic.TextValue);
        }

        public override string[] GetMatchingValues(Regex regex)
        {
            if (!IsValued || IsReadRestricted)
            {
                return new string[0];
            }
            // There is at most one match, the whole value text; e.g. "42" against regex "^4"
            // returns ["42"].
            string text = TextValue.ToString();
            return regex.IsMatch(text) ? new[] { text } : new string[0];
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            // An unvalued parameter exports an empty string instead of reading TextValue.
            formatter.RenderBasicParameter(Name, IsValued ? FormatValue(_descriptor.DataTypeDescriptor, TextValue, numberFormat, cultureInfo) : string.Empty, Units);
        }

        /// <summary>Numeric values in the given format; any other value as its text.</summary>
        internal static string FormatValue(IDataTypeDescriptor dataType, TextValue value, string format, IFormatProvider formatProvider)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Numeric formatting applies only when a format is given and the value is numeric;
            // e.g. value "3.14159" with format "F2" and no numeric descriptor becomes "3.14" in an
            // invariant culture.
            if (!string.IsNullOrEmpty(format) && value.IsNumeric)
            {
                // A numeric descriptor formats by its own rules; otherwise the value is converted
                // to double.
                var numeric = dataType as INumericDescriptor;
                if (numeric != null)
                {
                    return numeric.Format(value, format, formatProvider);
                }
                return value.AsDouble().ToString(format, formatProvider);
            }
            return value.ToString();
        }

        internal static bool SameValue(IDataTypeDescriptor dataType, TextValue a, TextValue b)
        {
            // Null matches only null: two nulls are the same, while a null and a value differ.
            if (a == null || b == null)
            {
                return a == b;
            }
            try
            {
                // Equality goes by the data type's ordering, so texts that the type orders as
                // equal count as the same.
                return dataType.Compare(a, b) == 0;
            }
            catch (Exception)
            {
                // When the data type cannot compare the two values, this falls back to the
                // TextValue's own equality.
                return a.Equals(b);
            }
        }
    }
}
