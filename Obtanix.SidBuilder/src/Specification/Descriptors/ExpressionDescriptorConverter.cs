using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
	/// <summary>
	/// Shows an expression as a single line of text in the property grid and rebuilds it from the
	/// edited sub-properties, because ExpressionDescriptor has no setters.
	/// </summary>
	class ExpressionDescriptorConverter : ExpandableObjectConverter
	{
		#region TypeConverter overrides

		public override bool CanConvertTo(ITypeDescriptorContext
			context, Type destinationType)
		{
			if (destinationType == typeof(ExpressionDescriptor))
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && 
				value != null && value.GetType() == typeof(ExpressionDescriptor))
			{
				ExpressionDescriptor expressionDesc = (ExpressionDescriptor)value;

				// Without a parameter name, the text starts with "*". For example, multiplier 2
				// and offset 5 display as "* 2 + 5".
				if (expressionDesc.ParameterName.DisplayName.Length < 1)
				{
					return string.Format("* {0} + {1}",
						expressionDesc.Multiplier,
						expressionDesc.Offset);
				}
				else
				{
					// The multiplier comes before the name. For example, "2 * Temp + 5".
					return string.Format("{0} * {1} + {2}",
						expressionDesc.Multiplier, expressionDesc.ParameterName.DisplayName,
						expressionDesc.Offset);
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Text is read back, so the grid lets the expression be typed in. Mono's grid also keeps
		/// the Multiplier and Offset rows read-only under an expression it cannot convert from text.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext
			context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Reads the text ConvertTo writes, "2 * Temp + 5" or "* 2 + 5". Text of another form or a
		/// number that does not parse throws, and the grid keeps the expression.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext
			context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				int times = text.IndexOf('*');
				int plus = text.LastIndexOf(" + ");
				if (times < 0 || plus < times)
				{
					throw new FormatException("An expression is written as \"multiplier * parameter + offset\".");
				}
				return new ExpressionDescriptor(
					times == 0 ? string.Empty : text.Substring(times + 1, plus - times - 1).Trim(),
					double.Parse(times == 0 ? text.Substring(1, plus - 1) : text.Substring(0, times), culture),
					double.Parse(text.Substring(plus + 3), culture));
			}
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// The property grid calls this when a sub-property changes. A multiplier edited to 0 is
		/// refused before, as MultiplierConverter reads the Multiplier row.
		/// </summary>
		public override object CreateInstance(ITypeDescriptorContext
			context, IDictionary propertyValues)
		{
			return new ExpressionDescriptor(
				((Obtanix.Sid.Descriptors.ParameterName)propertyValues["ParameterName"]).EscapedName,
				(double)propertyValues["Multiplier"],
				(double)propertyValues["Offset"]);
		}

		public override bool GetCreateInstanceSupported(
			ITypeDescriptorContext context)
		{
			return true;
		}
		#endregion TypeConverter overrides

		/// <summary>
		/// Reads the Multiplier row through the constructor, so a multiplier of 0 throws its
		/// ArgumentException while the row's text is converted, which Mono's grid catches and
		/// shows; it does not catch CreateInstance.
		/// </summary>
		internal class MultiplierConverter : DoubleConverter
		{
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				return new ExpressionDescriptor(string.Empty, (double)base.ConvertFrom(context, culture, value), 0).Multiplier;
			}
		}
	}
}
