/*
 * Gives a control header 14 pixels of left padding when the bound error message is a non-empty
 * string, and zero padding otherwise. This uses the same test as the error image converter, so the
 * two stay in step.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Returns a padding for the control header based on error status image visibility.
    /// </summary>
    public class ErrorToHeaderPaddingConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            if ((value is string) && !string.IsNullOrEmpty((string)value))
            {
                return new Thickness(14, 0, 0, 0);
            }

            return new Thickness(0, 0, 0, 0);                
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // It only works one way; converting back throws.
            throw new NotImplementedException();
        }
    }
}
