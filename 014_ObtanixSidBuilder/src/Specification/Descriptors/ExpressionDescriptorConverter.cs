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

		public override bool CanConvertFrom(ITypeDescriptorContext
			context, Type sourceType)
		{
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext
			context, CultureInfo culture, object value)
		{
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// The property grid calls this when a sub-property changes. A multiplier edited to 0
		/// throws ArgumentException from the constructor.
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
	}
}
