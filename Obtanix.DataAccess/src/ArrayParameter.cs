/*
 * Exposes a fixed-size array parameter of a document by handing its value, state flags and writes
 * to an array value cache, while name, size, units and initial value come from the descriptor.
 * Writes go through the base class's ScheduleWrite, which gets the document's write scheduler.
 * Comparison, regex matching and export work element by element, using the element type read from
 * the array descriptor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>An array parameter, read and written as a whole or from an index on, through its value cache.</summary>
    public partial class ArrayParameter : ParameterBase, IArrayParameter
    {
        private readonly IArrayParameterValueCache _cache;
        private readonly ParameterDescriptor _descriptor;

        /// <summary>
        /// parameterDocument may be null; the scheduler passed to the base is then null too.
        /// </summary>
        public ArrayParameter(IArrayParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument parameterDocument)
            : base(cache, parameterDocument?.ParameterWriteScheduler)
        {
            _cache = cache;
            _descriptor = descriptor;
            ParameterDocument = parameterDocument;
        }

        public IArrayParameterValueCache ValueCache => _cache;

        public ParameterDescriptor Descriptor => _descriptor;

        public IParameterDocument ParameterDocument { get; }

        public override ParameterName Name => _descriptor.Name;

        public override bool IsHidden => _descriptor.IsHidden;

        public string Units => _descriptor.Units;

        public override ISession Session => _cache.Session;

        /// <summary>
        /// The length declared by the array descriptor, not the element count of the cached value.
        /// </summary>
        public uint Size => (uint)((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size;

        public override bool IsValued => _cache.IsValued;

        public TextValue TextValue => _cache.TextValue;

        public TextValue GetElementValue(uint index)
        {
            return _cache.GetElementValue(index);
        }

        public override bool IsReadRestricted => _cache.IsReadRestricted;

        public override bool IsWriteRestricted => _cache.IsWriteRestricted;

        public override bool IsWriting => _cache.IsWriting;

        public bool IsMultiParameterArray => _cache.IsMultiParameterArray;

        public bool CanWriteAtomically => _cache.CanWriteAtomically;

        public override bool IsDifferentFromInitialValue
        {
            get
            {
                // An unvalued array, or one whose descriptor has no initial value, never counts as
                // changed.
                if (!IsValued || _descriptor.InitialValue == null)
                {
                    return false;
                }
                return !SameElements(TextValue, _descriptor.InitialValue);
            }
        }

        public void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // The lambda is handed to ScheduleWrite, which calls it with the lock it grants and a
            // completion callback; the cache then writes the values from beginIndex on at default
            // priority.
            ScheduleWrite(writeLock,
                (grantedLock, done) => _cache.WriteValues(beginIndex, values, done, BasicParameterValueCache.DefaultPriority, grantedLock),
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
            var otherArray = other as IArrayParameter;
            // A non-array parameter, or one valued while this one is not, never matches; two
            // unvalued arrays do match.
            if (otherArray == null || IsValued != otherArray.IsValued)
            {
                return false;
            }
            return !IsValued || SameElements(TextValue, otherArray.TextValue);
        }

        public override string[] GetMatchingValues(Regex regex)
        {
            if (!IsValued || IsReadRestricted)
            {
                return new string[0];
            }
            // Each element's text is tested on its own, so one parameter can return several
            // matches; e.g. elements "12","21","3" against regex "1" give "12" and "21".
            return TextValue.Elements.Select(e => e.ToString()).Where(text => regex.IsMatch(text)).ToArray();
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            // The values are formatted element by element by FormattedValues.
            formatter.RenderArrayParameter(Name, FormattedValues(numberFormat, cultureInfo), Units);
        }

        /// <summary>Each element formatted like a basic value; empty strings while unvalued.</summary>
        public string[] FormattedValues(string numberFormat, IFormatProvider formatProvider)
        {
            var elementType = ((IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor;
            // One string per element declared by the descriptor's Size, whatever the cached value
            // holds.
            var texts = new string[Size];
            for (uint i = 0; i < texts.Length; i++)
            {
                // FormatValue gives an empty string for a null element value and applies
                // numberFormat only to numeric elements.
                texts[i] = BasicParameter.FormatValue(elementType, _cache.GetElementValue(i), numberFormat, formatProvider);
            }
            return texts;
        }

        /// <summary>
        /// Two values match only with equal element counts and every pair equal under the element
        /// type; e.g. [1,2] and [1,2,0] differ on the count alone.
        /// </summary>
        private bool SameElements(TextValue a, TextValue b)
        {
            var elementType = ((IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor;
            if (a.ElementCount != b.ElementCount)
            {
                return false;
            }
            for (int i = 0; i < a.ElementCount; i++)
            {
                if (!BasicParameter.SameValue(elementType, a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
