/*
 * Renders a round gauge dial as drawing visuals held as this element's children. Draw discards the
 * previous visuals and rebuilds them all from the view's geometry and the view model's values. It
 * adds them back to front, so the face is painted first and the needle last. TickLabels lazily
 * yields the scale's numbers for Draw to add, and ToColor turns the model's colours into WPF
 * colours, with a fallback for a missing one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The dial of a round gauge: its face, the sweep of its scale with the reference-line bands,
    /// the tick marks and the needle at the gauge's value, each drawn by its drawing visual and
    /// drawn again whenever the gauge changes.
    /// </summary>
    public class RoundGaugeSurface : FrameworkElement
    {
        private const int MajorTickCount = 10;
        private const double SweepWidth = 6;

        private readonly VisualCollection _visuals;

        public RoundGaugeSurface()
        {
            _visuals = new VisualCollection(this);
        }

        /// <summary>
        /// These two overrides are how WPF finds the visuals Draw adds; without them nothing would
        /// be shown.
        /// </summary>
        protected override int VisualChildrenCount => _visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        /// <summary>
        /// Draws the gauge for the geometry of the view and the values of the view model.
        /// </summary>
        public void Draw(RoundGaugeView view, RoundGaugeViewModel viewModel)
        {
            // Clearing first means a null view model leaves an empty dial instead of the previous
            // drawing.
            _visuals.Clear();
            if (viewModel == null)
            {
                return;
            }
            // Everything is drawn inside the bezel, so each radius below starts from the view's
            // radius less the bezel width.
            double radius = view.Radius - view.BezelWidth;
            Point center = view.Center;
            double startAngle = view.SweepStartAngle;
            double degrees = view.SweepDegrees;
            double minimum = viewModel.MinimumValue;
            double maximum = viewModel.MaximumValue;

            // Only a Brush result is used; any other result, null included, falls back to the
            // system control brush.
            var faceBrush = new BrushToSerializableGradientConverter().Convert(viewModel.FaceFill, typeof(Brush), null, CultureInfo.CurrentCulture) as Brush
                ?? SystemColors.ControlBrush;
            _visuals.Add(new RoundGaugeFaceDrawingVisual(radius, center, viewModel.ShowBorder ? SystemColors.ControlDarkBrush : Brushes.Transparent,
                faceBrush, view.BezelWidth));

            // The sweep sits 2 units inside the face, the tick marks start at its inner side, and
            // the labels sit another 14 units further in.
            double sweepRadius = radius - 2;
            _visuals.Add(new ArcSegmentDrawingVisual(sweepRadius, SweepWidth, center, startAngle, degrees, ToColor(viewModel.SweepColor, Colors.SteelBlue)));
            // For an empty or inverted range the bands are skipped, TickLabels yields nothing and
            // the needle's last argument is false.
            if (maximum > minimum)
            {
                foreach (var arc in new ReferenceLinesVisualFactory(viewModel.ReferenceLines, sweepRadius, SweepWidth, center, startAngle, degrees,
                    maximum, minimum).ArcDrawingVisuals)
                {
                    _visuals.Add(arc);
                }
            }

            var foreground = ToColor(viewModel.ForegroundColor, Colors.Black);
            // Two sets of marks span the same sweep: MajorTickCount marks, then five times as many
            // drawn with the smaller size arguments.
            _visuals.Add(new AngularTickMarksDrawingVisual(MajorTickCount, sweepRadius - SweepWidth, 6, 1.5, center, startAngle, degrees, foreground));
            _visuals.Add(new AngularTickMarksDrawingVisual(MajorTickCount * 5, sweepRadius - SweepWidth, 3, 0.75, center, startAngle, degrees, foreground));
            foreach (var label in TickLabels(minimum, maximum, viewModel, center, sweepRadius - SweepWidth - 14, startAngle, degrees, foreground))
            {
                _visuals.Add(label);
            }

            _visuals.Add(new LegacyNeedleDrawingVisual(sweepRadius - SweepWidth, center, ToColor(viewModel.NeedleColor, Colors.Red), viewModel.Value,
                degrees, startAngle, maximum, minimum, viewModel.IsValued && maximum > minimum));
        }

        /// <summary>
        /// The scale's values at the major ticks, in the gauge's number format.
        /// </summary>
        private IEnumerable<DrawingVisual> TickLabels(double minimum, double maximum, RoundGaugeViewModel viewModel, Point center, double radius,
            double startAngle, double degrees, Color color)
        {
            // Written as a negation so that a NaN bound, for which every comparison is false, also
            // yields no labels.
            if (!(maximum > minimum))
            {
                yield break;
            }
            var fontFamily = new FontFamily("Segoe UI");
            // Every second major tick is labelled: i takes 0, 2, 4, 6, 8 and 10, giving six
            // labels.
            for (int i = 0; i <= MajorTickCount; i += 2)
            {
                // Example: minimum 0, maximum 200 and i = 4 give 80, placed 4/10 of the way along
                // the sweep from its start angle, with 90 degrees added before the conversion to
                // radians.
                double value = minimum + (maximum - minimum) * i / MajorTickCount;
                double theta = (startAngle + degrees * i / MajorTickCount + 90) * System.Math.PI / 180;
                var position = new Point(center.X + radius * System.Math.Cos(theta), center.Y + radius * System.Math.Sin(theta));
                yield return new TextDrawingVisual(position, color, fontFamily, value.ToString(viewModel.NumberFormat.ToString(), CultureInfo.CurrentCulture));
            }
        }

        private static Color ToColor(SerializableColor color, Color fallback)
        {
            return color == null ? fallback : Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
