using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Converters
{
    /// <summary>
    /// The background of an array cell: the grid's highlight colour (the parameter is the grid's
    /// view model) for a highlighted cell, e.g. the operating point of a table; else none, so the
    /// grid's own background shows.
    /// </summary>
    public class ArrayGridCellBackgroundStateToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var highlightColor = (parameter as ArrayGridViewModel)?.HighlightColor;
            if (value is ArrayGridCellViewModel.BackgroundState state && state == ArrayGridCellViewModel.BackgroundState.Highlighted
                && highlightColor != null)
            {
                var brush = new SolidColorBrush(Color.FromArgb(highlightColor.A, highlightColor.R, highlightColor.G, highlightColor.B));
                brush.Freeze();
                return brush;
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
