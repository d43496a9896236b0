using System;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One element of an array parameter as text, formatted like a basic value of the element
    /// type (numbers in the given format); empty while the array is unvalued.
    /// </summary>
    public static class ArrayParameterExtensions
    {
        public static string GetValue(this IArrayParameter arrayParameter, uint index, string numberFormat, IFormatProvider formatProvider)
        {
            if (!arrayParameter.IsValued)
            {
                return string.Empty;
            }
            var elementType = ((IArrayDescriptor)arrayParameter.Descriptor.DataTypeDescriptor).DataTypeDescriptor;
            return BasicParameter.FormatValue(elementType, arrayParameter.GetElementValue(index), numberFormat, formatProvider);
        }
    }
}
