using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// The text colour of an array cell: on a highlighted cell black or white, whichever reads
    /// better on the grid's highlight colour (the parameter is the grid's view model); else the
    /// system's text colour.
    /// </summary>
    public class ArrayGridCellForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var highlightColor = (parameter as ArrayGridViewModel)?.HighlightColor;
            if (value is ArrayGridCellViewModel.BackgroundState state && state == ArrayGridCellViewModel.BackgroundState.Highlighted
                && highlightColor != null)
            {
                double luminance = (0.299 * highlightColor.R + 0.587 * highlightColor.G + 0.114 * highlightColor.B) / 255.0;
                return luminance < 0.5 ? Brushes.White : Brushes.Black;
            }
            return SystemColors.ControlTextBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
