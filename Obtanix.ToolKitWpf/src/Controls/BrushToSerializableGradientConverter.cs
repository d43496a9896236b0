/*
 * Turns serializable gradient descriptions into WPF linear or radial gradient brushes and back,
 * for use as a binding converter. Convert copies each stop's colour channels and offset into a
 * GradientStopCollection, then picks the brush kind from the runtime type of the source.
 * ConvertBack reads a brush's geometry and hands its stops to GetGradientStops to rebuild the
 * serializable form. Points and radii are copied field by field in both directions, so a round
 * trip keeps the same geometry and the same stop list in the same order.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using Obtanix.ToolKit.ColorRepresentations;
    using Obtanix.ToolKit.Gradients;

    [ValueConversion(typeof(Color), typeof(SerializableLinearGradient))]
    public class BrushToSerializableGradientConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns null when the value is not a SerializableGradient, or is one that is neither
        /// linear nor radial. Stops are added in the order the source lists them.
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var serializableGradientBrush = value as SerializableGradient;
            if (serializableGradientBrush != null)
            {
                var gradientStopCollection = new GradientStopCollection();

                foreach (var gradientStop in serializableGradientBrush.GradientStops)
                {
                    // Each stop's Key is its offset and its Value holds the ARGB channels, so a
                    // key of 0.25 with channels 255,255,0,0 becomes an opaque red stop a quarter
                    // of the way along.
                    gradientStopCollection.Add(new GradientStop(Color.FromArgb(gradientStop.Value.A, gradientStop.Value.R, gradientStop.Value.G, gradientStop.Value.B), gradientStop.Key));
                }

                var serializableLinearGradient = value as SerializableLinearGradient;
                if (serializableLinearGradient != null)
                {
                    // Every coordinate keeps its fractional part, so a start point of 0.5,0.7
                    // stays 0.5,0.7.
                    return new LinearGradientBrush(gradientStopCollection, new Point(serializableLinearGradient.StartPoint.X, serializableLinearGradient.StartPoint.Y), new Point(serializableLinearGradient.EndPoint.X, serializableLinearGradient.EndPoint.Y));
                }

                var serializableRadialGradient = value as SerializableRadialGradient;
                if (serializableRadialGradient != null)
                {
                    // The stop collection built above is shared by whichever brush kind is chosen,
                    // so it is filled once before the type test.
                    var radialGradient = new RadialGradientBrush(gradientStopCollection);
                    // Origin and centre keep their fractional values, as do the radii.
                    radialGradient.GradientOrigin = new Point(serializableRadialGradient.GradientOrigin.X,
                        serializableRadialGradient.GradientOrigin.Y);
                    radialGradient.RadiusX = serializableRadialGradient.RadiusX;
                    radialGradient.RadiusY = serializableRadialGradient.RadiusY;
                    radialGradient.Center = new Point(serializableRadialGradient.Center.X,
                        serializableRadialGradient.Center.Y);

                    return radialGradient;
                }
            }

            return null;
        }

        /// <summary>
        /// Only linear and radial brushes are accepted; any other value, including null or a solid
        /// brush, ends in an ArgumentException naming the value parameter.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var linearGradientBrush = value as LinearGradientBrush;
            if (linearGradientBrush != null)
            {
                // The serializable constructor takes start point, end point, then stops, matching
                // the order in which Convert reads them back.
                return new SerializableLinearGradient(new Obtanix.ToolKit.Tool.SerializablePoint(linearGradientBrush.StartPoint.X, linearGradientBrush.StartPoint.Y),
                    new Obtanix.ToolKit.Tool.SerializablePoint(linearGradientBrush.EndPoint.X, linearGradientBrush.EndPoint.Y),
                    this.GetGradientStops(linearGradientBrush.GradientStops));
            }

            var radialGradientBrush = value as RadialGradientBrush;
            if (radialGradientBrush != null)
            {
                // Arguments go radius X, radius Y, origin, centre, then stops.
                return
                    new SerializableRadialGradient(radialGradientBrush.RadiusX, radialGradientBrush.RadiusY,
                        new Obtanix.ToolKit.Tool.SerializablePoint(radialGradientBrush.GradientOrigin.X,
                            radialGradientBrush.GradientOrigin.Y),
                        new Obtanix.ToolKit.Tool.SerializablePoint(radialGradientBrush.Center.X, radialGradientBrush.Center.Y),
                        this.GetGradientStops(radialGradientBrush.GradientStops));
            }

            throw new ArgumentException("Unsupported brush", "value");
        }
        #endregion

        /// <summary>
        /// Copies every stop into a new list in collection order, keeping the offset as key and
        /// splitting the colour into alpha, red, green and blue, which is the shape Convert reads
        /// back.
        /// </summary>
        private List<KeyValuePair<double, SerializableColor>> GetGradientStops(GradientStopCollection gradientStopCollection)
        {
            var gradientStopsToReturn = new List<KeyValuePair<double, SerializableColor>>();
            foreach (var gradientStop in gradientStopCollection)
            {
                var serializableColor = new SerializableColor(gradientStop.Color.A, gradientStop.Color.R, gradientStop.Color.G, gradientStop.Color.B);
                var serializableGradientStop = new KeyValuePair<double, SerializableColor>(gradientStop.Offset, serializableColor);

                gradientStopsToReturn.Add(serializableGradientStop);
            }

            return gradientStopsToReturn;
        }
    }
}
