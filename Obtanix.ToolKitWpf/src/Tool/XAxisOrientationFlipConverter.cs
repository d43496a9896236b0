/*
 * Converts a SciChart AxisAlignment into a bool that is true only for Left. Any input that is not
 * an AxisAlignment fails the cast, and converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SciChart.Charting.Visuals.Axes;

namespace Obtanix.ToolKitWpf.Tool
{
	public class XAxisOrientationFlipConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			var alignment = ( AxisAlignment ) value;
			return alignment == AxisAlignment.Left;
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotImplementedException();
		}

        public XAxisOrientationFlipConverter() { }
	}
}
