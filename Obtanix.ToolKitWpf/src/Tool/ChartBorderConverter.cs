/*
 * Adjusts a chart border thickness so that no border is drawn on a side where a visible vertical
 * axis already sits. The first bound value must be a Thickness, and the second may be the
 * collection of vertical axis view models. Any other input is returned unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SciChart.Charting.Visuals.Axes;

namespace Obtanix.ToolKitWpf.Tool
{
    public class ChartBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With fewer than two values, or a first value that is not a Thickness, the method
            // returns the input array itself.
            if (values.Length >= 2)
            {
                var value = values[0];

                if (value is Thickness thickness)
                {
                    var newThickness = new Thickness(thickness.Left,
                        thickness.Top,
                        thickness.Right,
                        thickness.Bottom);

                    // If the second value is null or any other collection type, the copied
                    // thickness comes back unaltered.
                    if(values[1] is ObservableCollection<BaseVerticalAxisViewModel> verticalAxisCollection)
                    {
                        // Each side is only ever set to zero, so axis order does not matter. For
                        // example, Thickness(1,2,3,4) with one visible left axis and one visible
                        // right axis yields (0,2,0,4). Hidden axes leave their side as it was.
                        foreach (var viewModel in verticalAxisCollection)
                        {
                            if(viewModel.Visibility == Visibility.Visible && viewModel.AxisAlignment == AxisAlignment.Left)
                            {
                                newThickness = new Thickness(0.0, newThickness.Top, newThickness.Right, newThickness.Bottom);
                            }

                            if (viewModel.Visibility == Visibility.Visible && viewModel.AxisAlignment == AxisAlignment.Right)
                            {
                                newThickness = new Thickness(newThickness.Left, newThickness.Top, 0.0, newThickness.Bottom);
                            }
                        }
                    }

                    return newThickness;
                }
            }

            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way, so converting back always throws.
            throw new NotSupportedException();
        }
    }
}
