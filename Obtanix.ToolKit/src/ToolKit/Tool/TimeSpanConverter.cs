/*
 * Converts TimeSpan values to and from text of the form "<number> <units>". Output picks the
 * largest unit in which the span has a nonzero component and writes the total in that unit with up
 * to two decimals. Input splits on spaces, parses the number and maps the unit word through the
 * TimeUnits enum names, so those names are the accepted vocabulary. Every parsing failure surfaces
 * as an ArgumentException carrying ExceptionMessage.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    public class TimeSpanConverter : TypeConverter
    {
        public const string ExceptionMessage =
            "Time span must have the form: <number> <units> where <units> is seconds, minutes, hours or days.";
        /// <summary>
        /// Member names double as unit text: input accepts singular and plural forms, while output
        /// only produces the plural ones.
        /// </summary>
        private enum TimeUnits
        {
            seconds,
            second,
            minutes,
            minute,
            hours,
            hour,
            days,
            day
        }
        /// <summary>
        /// Gives at most two decimals and drops trailing zeros: 1.5 prints "1.5" and 2.0 prints
        /// "2".
        /// </summary>
        private static readonly string NumberFormat = "0.##";

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(TimeSpan))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object obj, Type destinationType)
        {
            if (destinationType == typeof(string) && obj != null && obj.GetType() == typeof(TimeSpan))
            {
                var span = (TimeSpan)obj;
                double value;
                TimeUnits units;
                // The choice uses the Days, Hours and Minutes components, not the totals: 90
                // minutes has Days 0 and Hours 1, so it prints TotalHours as "1.5 hours". Zero and
                // negative spans fall through to seconds, so minus two hours prints "-7200
                // seconds".
                if (span.Days > 0)
                {
                    value = span.TotalDays;
                    units = TimeUnits.days;
                }
                else if (span.Hours > 0)
                {
                    value = span.TotalHours;
                    units = TimeUnits.hours;
                }
                else if (span.Minutes > 0)
                {
                    value = span.TotalMinutes;
                    units = TimeUnits.minutes;
                }
                else
                {
                    value = span.TotalSeconds;
                    units = TimeUnits.seconds;
                }
                // The number is formatted with the current thread culture, not the culture
                // argument.
                return value.ToString(NumberFormat) + " " + Enum.GetName(typeof(TimeUnits), units);
            }
            return base.ConvertTo(context, culture, obj, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object obj)
        {
            var stringValue = obj as String;
            // Null, empty and non-string input are passed to the base converter.
            if (String.IsNullOrEmpty(stringValue))
            {
                return base.ConvertFrom(context, culture, obj);
            }

            // Removing empty entries tolerates repeated spaces, as in "1.5  hours"; "1.5hours"
            // yields one part and is rejected.
            string[] parts = stringValue.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new ArgumentException(ExceptionMessage);
            }

            try
            {
                double value = Double.Parse(parts[0]);
                // Lower-casing lets "Hours" match; Enum.Parse throws on an unknown word, and that
                // exception is wrapped below.
                var units = (TimeUnits)Enum.Parse(typeof(TimeUnits), parts[1].ToLower());
                if (units == TimeUnits.days || units == TimeUnits.day)
                {
                    return TimeSpan.FromDays(value);
                }
                if (units == TimeUnits.hours || units == TimeUnits.hour)
                {
                    return TimeSpan.FromHours(value);
                }
                if (units == TimeUnits.minutes || units == TimeUnits.minute)
                {
                    return TimeSpan.FromMinutes(value);
                }
                if (units == TimeUnits.seconds || units == TimeUnits.second)
                {
                    return TimeSpan.FromSeconds(value);
                }
                // Reached only when the unit text is a number matching none of the named members,
                // such as "5 42", since Enum.Parse accepts numeric strings.
                return base.ConvertFrom(context, culture, value);
            }
            catch (Exception e)
            {
                // Parse, format and overflow errors are all rethrown with the shared message,
                // keeping the original as the inner exception.
                throw new ArgumentException(ExceptionMessage, e);
            }
        }
    }
}
