/*
 * Presents a lookup table's index and output arrays as one parameter: reads, aborts, unvaluing and
 * time stamps are forwarded to every array, and the status flags are combined over them. Each
 * array's value updates and changes are relayed through the base class's events, with the
 * subscriptions moved whenever Value is replaced. Export passes the formatted arrays to the
 * formatter's 2-D or 3-D renderer, chosen by the number of index arrays.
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
    /// <summary>
    /// A 2-D or 3-D lookup table: one or two index arrays and an output array, each an array
    /// parameter of its own that is read and written on its own. The table is valued when all its
    /// arrays are, and re-raises their value updates.
    /// </summary>
    public partial class LookupTableParameter : ParameterBase
    {
        private LookupTableValue _value;

        /// <summary>
        /// Passes no cache and no write scheduler to the base, so the base creates its own
        /// scheduler and subscribes to nothing; updates reach this table only through the array
        /// subscriptions made by the Value setter.
        /// </summary>
        public LookupTableParameter(LookupTableDescriptor descriptor, LookupTableValue value)
            : base(null, null)
        {
            Descriptor = descriptor;
            // Going through the setter rather than the field subscribes to the arrays' events from
            // the start.
            Value = value;
        }

        public LookupTableDescriptor Descriptor { get; }

        public LookupTableValue Value
        {
            get { return _value; }
            // The new value must not be null, since its Arrays are read at once; the old arrays
            // are unsubscribed first so a replaced table stops relaying their events.
            set
            {
                if (_value != null)
                {
                    foreach (var array in _value.Arrays)
                    {
                        array.ValueUpdated -= ArrayValueUpdated;
                        array.Changed -= ArrayChanged;
                    }
                }
                _value = value;
                foreach (var array in _value.Arrays)
                {
                    array.SubscribeValueUpdatedNoImmediateCallback(ArrayValueUpdated);
                    array.Changed += ArrayChanged;
                }
            }
        }

        /// <summary>
        /// Built anew from the value on each call, holding every array but the last.
        /// </summary>
        public IArrayParameter[] IndexArrays => _value.IndexArrays;

        public IArrayParameter OutputArray => _value.OutputArray;

        public override ParameterName Name => Descriptor.Name;

        public override bool IsHidden => Descriptor.IsHidden;

        /// <summary>
        /// The base would give null here, having no cache, so the session comes from the output
        /// array.
        /// </summary>
        public override ISession Session => OutputArray.Session;

        public override DateTime ValueUpdatedTime
        {
            // The newest time over all arrays; e.g. index arrays updated at 1 s and 3 s and the
            // output at 2 s give 3 s.
            get { return _value.Arrays.Max(array => array.ValueUpdatedTime); }
            set
            {
                foreach (var array in _value.Arrays)
                {
                    array.ValueUpdatedTime = value;
                }
            }
        }

        /// <summary>
        /// Valued only when every array is, while a single restricted, writing or modified array is
        /// enough to mark the whole table that way.
        /// </summary>
        public override bool IsValued => _value.Arrays.All(array => array.IsValued);

        public override bool IsReadRestricted => _value.Arrays.Any(array => array.IsReadRestricted);

        public override bool IsWriteRestricted => _value.Arrays.Any(array => array.IsWriteRestricted);

        public override bool IsWriting => _value.Arrays.Any(array => array.IsWriting);

        public override bool IsDifferentFromInitialValue => _value.Arrays.Any(array => array.IsDifferentFromInitialValue);

        /// <summary>
        /// Each array requests its own read at the same priority, so the table's ValueUpdated may
        /// be raised once per array rather than once per table.
        /// </summary>
        public override void UpdateValue(int priority)
        {
            foreach (var array in _value.Arrays)
            {
                array.UpdateValue(priority);
            }
        }

        public override void AbortReadRequest()
        {
            foreach (var array in _value.Arrays)
            {
                array.AbortReadRequest();
            }
        }

        public override void AbortWriteRequest()
        {
            foreach (var array in _value.Arrays)
            {
                array.AbortWriteRequest();
            }
        }

        public override void BeUnvalued()
        {
            foreach (var array in _value.Arrays)
            {
                array.BeUnvalued();
            }
        }

        /// <summary>
        /// Arrays are compared pairwise in order, so a 2-D table against a 3-D one is false at once
        /// by count, and tables differing in a single array are different.
        /// </summary>
        public override bool HasSameValueAs(IParameter other)
        {
            var otherTable = other as LookupTableParameter;
            if (otherTable == null || otherTable.Value.Arrays.Length != _value.Arrays.Length)
            {
                return false;
            }
            for (int i = 0; i < _value.Arrays.Length; i++)
            {
                if (!_value.Arrays[i].HasSameValueAs(otherTable.Value.Arrays[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches come in array order: index arrays first, then the output.
        /// </summary>
        public override string[] GetMatchingValues(Regex regex)
        {
            return _value.Arrays.SelectMany(array => array.GetMatchingValues(regex)).ToArray();
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            var output = OutputArray;
            var indexes = IndexArrays;
            // A table always has at least one index array, so one means 2-D; any other count is
            // rendered as 3-D from indexes 0 and 1.
            if (indexes.Length == 1)
            {
                formatter.RenderLookupTable2DParameter(indexes[0].Name, Format(indexes[0], numberFormat, cultureInfo), indexes[0].Units,
                    output.Name, Format(output, numberFormat, cultureInfo), output.Units);
            }
            else
            {
                formatter.RenderLookupTable3DParameter(indexes[0].Name, Format(indexes[0], numberFormat, cultureInfo), indexes[0].Units,
                    indexes[1].Name, Format(indexes[1], numberFormat, cultureInfo), indexes[1].Units,
                    output.Name, Format(output, numberFormat, cultureInfo), output.Units);
            }
        }

        private static string[] Format(IArrayParameter array, string numberFormat, CultureInfo cultureInfo)
        {
            return array.FormattedValues(numberFormat, cultureInfo);
        }

        /// <summary>
        /// Relays any array's update with the table as sender, whichever array fired.
        /// </summary>
        private void ArrayValueUpdated(IUpdateValue array)
        {
            SignalValueUpdated();
        }

        /// <summary>
        /// Marks the table as having changes and raises its Changed event when any array changes.
        /// </summary>
        private void ArrayChanged()
        {
            SignalChanged();
        }
    }
}
