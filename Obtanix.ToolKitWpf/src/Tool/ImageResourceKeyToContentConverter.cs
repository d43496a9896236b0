using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The content of a toolbar button from the key of its image resource (a view model's
    /// ...ImageResourceKey): an image for an ImageSource resource, a drawing of the visual for a
    /// XAML-drawn icon, or, when the application has no such resource, the text of the converter
    /// parameter.
    /// </summary>
    public class ImageResourceKeyToContentConverter : IValueConverter
    {
        /// <summary>
        /// The size the icon is drawn at.
        /// </summary>
        public double IconSize { get; set; } = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value as string;
            var resource = string.IsNullOrEmpty(key) ? null : Application.Current?.TryFindResource(key);
            switch (resource)
            {
                case ImageSource imageSource:
                    return new Image { Source = imageSource, Width = IconSize, Height = IconSize, Stretch = Stretch.Uniform };
                case Visual visual:
                    // A visual can have one parent only; a brush of it can be drawn anywhere.
                    return new Rectangle { Width = IconSize, Height = IconSize, Fill = new VisualBrush(visual) { Stretch = Stretch.Uniform } };
                case Drawing drawing:
                    return new Image { Source = new DrawingImage(drawing), Width = IconSize, Height = IconSize, Stretch = Stretch.Uniform };
                default:
                    return parameter as string ?? key ?? string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
