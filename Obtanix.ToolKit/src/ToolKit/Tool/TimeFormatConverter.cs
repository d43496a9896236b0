/*
 * Property-grid converter for the time-format setting that shows sample times instead of raw
 * format strings. ConvertTo renders a supported format as the current time in that format, and
 * GetStandardValues lists those renderings. ConvertFrom maps a chosen sample back to its format by
 * rendering each supported format again and comparing the results. All renderings use one _time
 * captured when the converter is created, so the mapping is consistent for that instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
	public class TimeFormatConverter : StringConverter
	{
		/// <summary>
		/// Index 0 is also the fallback in ConvertFrom and the default in DateTimeViewDescriptor.
		/// </summary>
		internal static string[] SupportedTimeFormats = { "HH:mm:ss", "HH:mm:ss.fff", "hh:mm:ss tt", "hh:mm:ss.fff tt" };
		private List<string> _formatedTimes = new List<string>();
		/// <summary>
		/// Fixed per instance, so a sample shown earlier still matches when it is converted back.
		/// </summary>
		private DateTime _time = DateTime.Now;

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Text that doesn't parse as a time is returned unchanged.
			if (DateTime.TryParse((string)value, out DateTime parsedTime))
			{
				foreach (string format in SupportedTimeFormats)
                {
                    // For example, if _time is 14:05:09, the selection 14:05:09 matches HH:mm:ss
                    // and returns that format.
                    if (_time.ToString(format).Equals(value))
                        return format;
                }

                // Failed to find anything that matches, must be a user
                // supplied format, return one of the standard formats
                return SupportedTimeFormats[0];
            }

			return value;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Format strings outside the supported list pass through unchanged. Rendering uses the
			// current thread culture, not the culture argument.
			if (SupportedTimeFormats.Contains((string)value))
				return _time.ToString((string)value);

			return value;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The list is built once and then reused for this converter instance.
			if (_formatedTimes.Count == 0)
				foreach (string format in SupportedTimeFormats)
					_formatedTimes.Add(_time.ToString(format));

			return new StandardValuesCollection(_formatedTimes);
		}
	}
}
