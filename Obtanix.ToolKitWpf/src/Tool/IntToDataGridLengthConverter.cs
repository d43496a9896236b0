/*
 * Converts a stored integer column width into a DataGridLength. A non-negative int becomes that
 * many pixels, and anything else becomes Auto. For example, 120 gives 120 pixels and -2 gives
 * Auto, matching the -2 that EventStatusView stores for an Auto width.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool
{
    public class IntToDataGridLengthConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            if ( value is int )
            {
                int width = (int)value;

                // Zero is still a pixel width.
                if ( width >= 0 )
                {
                    return new DataGridLength( width, DataGridLengthUnitType.Pixel );
                }
            }

            return DataGridLength.Auto;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }
    }
}
