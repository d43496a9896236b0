/*
 * Maps a bound error message to a status image: any non-empty string gives StatusImage.Error,
 * while null, empty or non-string values give StatusImage.None.
 */
using System;
using System.Windows.Data;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Returns an error or clear StatusImage based on the ErrorMessage of the IEvent.
    /// </summary>
    public class ErrorToErrorStatusImageConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            if( (value is string) && !string.IsNullOrEmpty( ( (string)value ) ) )
            {
                return StatusImage.Error;
            }

            return StatusImage.None;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // It only works one way; converting back throws.
            throw new NotImplementedException();
        }
    }
}
