using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Controls
{
	/// <summary>
	/// A value converter that returns visible if the alpha of the color is not 0, else collapsed.
	/// This is used in databinding to hide cells that may be undefined.
	/// </summary>
	public class TransparentColorToVisibilityConverter : IValueConverter
	{
		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Values that are not a string, Color or SerializableColor, including null, stay
			// transparent and therefore collapsed.
			Color color = Colors.Transparent;

			if (value is string stringValue)
			{
				// Recent colors are stored as strings like "#00FFFFFF", so a string value is
				// parsed first; a malformed string makes ColorConverter throw.
				color = (Color)ColorConverter.ConvertFromString(stringValue);
			}
			else if (value is Color)
			{
				color = (Color)value;
			}
			else if (value is SerializableColor)
			{
				SerializableColor serializableColor = (SerializableColor)value;
				color = Color.FromArgb(serializableColor.A, serializableColor.R, serializableColor.G, serializableColor.B);
			}

			// Only a zero alpha hides the element; a faint color with alpha 1 is still shown.
			return color.A == 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// no back needed
			return null;
		}
	}
}
