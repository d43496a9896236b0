/*
 * Converts between the text a user edits and the unsigned 32-bit count a device holds for a time:
 * milliseconds for a duration, or seconds from the Unix epoch for a date and time. CanParse checks
 * text against that range. Raw turns text into the count, and both writing and comparing go
 * through it. CreateValue turns a count back into text, so values read from a device use the same
 * formats as the default limits. TimerDescriptor reuses the unsigned 32-bit integer handling and
 * only adds an attribute check when it is read from XML.
 */
using System;
using System.Globalization;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A time held by the device in 32 bits: a duration in milliseconds (<see cref="WgTimeType.Normal"/>),
    /// or a date and time in seconds since 1970-01-01 UTC (<see cref="WgTimeType.TimeOfDay"/>).
    /// Durations are written as "d.hh:mm:ss.fff", dates in ISO 8601 ("o").
    /// </summary>
    [Serializable]
    public class WgTimeDescriptor : DataTypeDescriptorBase, IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Every alias below has the value of TimeOfDay, so Enum.Parse of a WGTime Type attribute
        /// such as "AbsoluteTime" or "TIME" yields TimeOfDay.
        /// </summary>
        public enum WgTimeType
        {
            /// <summary>A duration.</summary>
            Normal,
            /// <summary>A date and time.</summary>
            TimeOfDay,

            /// <summary>The names the ToolKit's callers give a date and time.</summary>
            Time = TimeOfDay,
            TIME = TimeOfDay,
            DateTime = TimeOfDay,
            Absolute = TimeOfDay,
            AbsoluteTime = TimeOfDay,
            NonRelative = TimeOfDay,
        }

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public WgTimeDescriptor()
            : this(WgTimeType.Normal)
        {
        }

        public WgTimeDescriptor(WgTimeType type)
        {
            Type = type;
        }

        public WgTimeType Type { get; }

        public override int ByteCount => 4;

        public override Type PrimitiveType => Type == WgTimeType.TimeOfDay ? typeof(DateTime) : typeof(TimeSpan);

        public override object PrimitiveSampleValue => Type == WgTimeType.TimeOfDay ? (object)Epoch : TimeSpan.Zero;

        public override RangeLimitDescriptor DefaultMinimumRangeLimit()
            => new RangeLimitDescriptor(true, Type == WgTimeType.TimeOfDay ? CreateValue(Epoch) : CreateValue(TimeSpan.Zero));

        /// <summary>
        /// The largest raw count is used here: uint.MaxValue milliseconds is the duration
        /// "49.17:02:47.2950000", and uint.MaxValue seconds is about 136 years after the epoch.
        /// </summary>
        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
            => new RangeLimitDescriptor(true, Type == WgTimeType.TimeOfDay ? CreateValue(Epoch.AddSeconds(uint.MaxValue)) : CreateValue(TimeSpan.FromMilliseconds(uint.MaxValue)));

        public TextValue CreateValue(DateTime value)
        {
            // The "o" format marks a UTC value with "Z", so CanParse and Raw read the text back as
            // the same instant.
            return new TextValue(value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        }

        public TextValue CreateValue(TimeSpan value)
        {
            // With the "c" format, 90061001 ms becomes "1.01:01:01.0010000", which
            // TimeSpan.TryParse with the invariant culture reads back.
            return new TextValue(value.ToString("c", CultureInfo.InvariantCulture));
        }

        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null) return false;
            var text = inputValue.AsString();
            if (Type == WgTimeType.TimeOfDay)
            {
                // Text without an offset is taken as UTC, and text with an offset is moved to UTC.
                // The instant must then fall between the epoch and uint.MaxValue seconds after it,
                // so an earlier date fails.
                if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t))
                    return false;
                double s = (t - Epoch).TotalSeconds;
                return s >= 0 && s <= uint.MaxValue;
            }
            if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var span))
                return false;
            return span.TotalMilliseconds >= 0 && span.TotalMilliseconds <= uint.MaxValue;
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            if (Type == WgTimeType.TimeOfDay)
                return DateTime.Parse(value.AsString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            // For a duration, the primitive is the millisecond count as a double.
            return TimeSpan.Parse(value.AsString(), CultureInfo.InvariantCulture).TotalMilliseconds;
        }

        /// <summary>
        /// Compares the raw counts, so two texts for the same instant, one with an offset and one
        /// in UTC, compare equal.
        /// </summary>
        public override int Compare(TextValue value1, TextValue value2) => Raw(value1).CompareTo(Raw(value2));

        private uint Raw(TextValue value)
        {
            CheckValue(value);
            if (Type == WgTimeType.TimeOfDay)
            {
                var t = DateTime.Parse(value.AsString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                // Math.Round rounds a midpoint to even, so 2.5 s gives 2 and 2.6 s gives 3. A
                // value within CanParse's range rounds to at most uint.MaxValue.
                return (uint)Math.Round((t - Epoch).TotalSeconds);
            }
            return (uint)Math.Round(TimeSpan.Parse(value.AsString(), CultureInfo.InvariantCulture).TotalMilliseconds);
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream) => dataStream.WriteUInt32(Raw(value));

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            uint raw = dataStream.ReadUInt32();
            // Epoch.AddSeconds keeps DateTimeKind.Utc, so CreateValue's ToUniversalTime leaves the
            // read instant unchanged.
            return Type == WgTimeType.TimeOfDay ? CreateValue(Epoch.AddSeconds(raw)) : CreateValue(TimeSpan.FromMilliseconds(raw));
        }

        public override string ToString() => Type == WgTimeType.TimeOfDay ? "WGTime (date and time)" : "WGTime";
    }

    /// <summary>A count of milliseconds in an unsigned 32-bit integer.</summary>
    [Serializable]
    public class TimerDescriptor : IntegerDescriptor
    {
        /// <summary>
        /// The arguments are IntegerDescriptor's size in bits and its signedness, as SidDocument
        /// passes them for Integer elements.
        /// </summary>
        public TimerDescriptor()
            : base(32, false)
        {
        }

        /// <summary>Reads a Timer type element; it has no attributes.</summary>
        public TimerDescriptor(XmlNode timerNode)
            : this()
        {
            // A null node, or one without attributes, is accepted, and any attribute found is only
            // traced.
            if (timerNode?.Attributes != null)
            {
                foreach (XmlAttribute attribute in timerNode.Attributes)
                    System.Diagnostics.Trace.WriteLine("Unexpected attribute (" + attribute.Name + ") in Timer definition.", "SID Parser");
            }
        }

        protected override byte ServlinkTypeId => 0x42;

        public override string ToString() => "Timer";
    }
}
