/*
 * Builds the hint shown for a write. A string type always gives its maximum length. Any other type
 * gives a range, formatted through BasicParameter.FormatValue, or an empty string when either
 * bound is missing.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>The text that tells the user what may be written to a parameter of a data type.</summary>
    internal static class WriteConstraintText
    {
        public static string Format(IWriteConstraint constraint, IDataTypeDescriptor dataType, string numberFormat, IFormatProvider formatProvider)
        {
            // Checked first, so the constraint's bounds are never read for a string type.
            var stringDescriptor = dataType as StringDescriptor;
            if (stringDescriptor != null)
            {
                return "Maximum length: " + stringDescriptor.MaxSize + " characters";
            }
            var minimum = constraint.Minimum;
            var maximum = constraint.Maximum;
            if (minimum == null || maximum == null)
            {
                return string.Empty;
            }
            return "Range: " + BasicParameter.FormatValue(dataType, minimum, numberFormat, formatProvider)
                + " to " + BasicParameter.FormatValue(dataType, maximum, numberFormat, formatProvider);
        }
    }
}
