/*
 * Multi-value converter for a chart's border thickness. values[0] is the requested Thickness and
 * values[1] the vertical axis view models. Any visible left-aligned axis zeroes the left side, and
 * any visible right-aligned axis zeroes the right side. With fewer than two values, or a first
 * value that is not a Thickness, the input array is returned unchanged. ConvertBack is not
 * supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SciChart.Charting.Visuals.Axes;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.Controls
{
    public class ChartBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                Thickness thickness;
                object obj = values[0];
                if (obj is Thickness)
                {
                    // border thickness requested
                    thickness = (Thickness)obj;

                    // If the second value is null or not this collection type, the thickness is
                    // returned as given.
                    ObservableCollection<BaseVerticalAxisViewModel> viewModels = values[1] as ObservableCollection<BaseVerticalAxisViewModel>;
                    if (viewModels != null)
                    {
                        foreach (BaseVerticalAxisViewModel viewModel in viewModels)
                        {
                            if (viewModel.Visibility == System.Windows.Visibility.Visible &&
                                viewModel.AxisAlignment == AxisAlignment.Left)
                            {
                                // For example, 1,1,1,1 with visible left and right axes becomes
                                // 0,1,0,1; duplicates on one side change nothing further.
                                thickness = new Thickness(0, thickness.Top, thickness.Right, thickness.Bottom);
                            }
                            if (viewModel.Visibility == System.Windows.Visibility.Visible &&
                                viewModel.AxisAlignment == AxisAlignment.Right)
                            {
                                thickness = new Thickness(thickness.Left, thickness.Top, 0, thickness.Bottom);
                            }
                        }
                    }

                    return thickness;
                }
            }

            // The values array is returned instead of a Thickness when the inputs do not fit.
            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
