using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Offers the supported date formats in a property grid, each shown as today's date in that
	/// format, and maps the chosen sample back to its format; the date counterpart of
	/// <see cref="TimeFormatConverter"/>.
	/// </summary>
	public class DateFormatConverter : StringConverter
	{
		/// <summary>
		/// The first entry is the default for new descriptors.
		/// </summary>
		internal static string[] SupportedDateFormats = { "yyyy-MM-dd", "dd.MM.yyyy", "MM/dd/yyyy", "dd/MM/yyyy", "d MMM yyyy" };
		private readonly List<string> _formattedDates = new List<string>();
		private readonly DateTime _date = DateTime.Now;

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			foreach (string format in SupportedDateFormats)
			{
				if (_date.ToString(format).Equals(value))
					return format;
			}
			return value;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (SupportedDateFormats.Contains((string)value))
				return _date.ToString((string)value);

			return value;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (_formattedDates.Count == 0)
				foreach (string format in SupportedDateFormats)
					_formattedDates.Add(_date.ToString(format));

			return new StandardValuesCollection(_formattedDates);
		}
	}
}
