using System;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A <see cref="DrawingVisual"/> which will render the grid lines for a <see cref="PlottingControlBase"/>.
    /// </summary>
    public class GridLineDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly GridLineOrientation _orientation;
        private readonly Transform _transform;
        private readonly double _interval;
        private readonly double _intervalOffset;
        /// <summary>
        /// These field defaults are always overwritten by the constructor.
        /// </summary>
        private readonly Color _lineColor = Colors.Green;
        private readonly DashStyle _lineStyle = DashStyles.Dot;
        private readonly double _lineThickness;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridLineDrawingVisual"/> class.
        /// </summary>
        /// <param name="bounds">The bounds within which the grid line will be drawn.</param>
        /// <param name="lineColor">Color of the line.</param>
        /// <param name="lineStyle">The line style.</param>
        /// <param name="lineThickness">The line thickness.</param>
        /// <param name="interval">The grid line division interval.</param>
        /// <param name="intervalOffset">The offset of the first grid line division.</param>
        /// <param name="orientation">The grid line orientation.</param>
        /// <param name="transform">The matrix transform applied to the grid line drawing.  Used to convert
        /// a measurement in X and Y into drawing visual coordinates for placement.</param>
        public GridLineDrawingVisual(Rect bounds, Color lineColor, DashStyle lineStyle, double lineThickness, double interval, double intervalOffset, GridLineOrientation orientation, Transform transform)
        {
            _bounds = bounds;
            _orientation = orientation;
            _transform = transform;
            _lineColor = lineColor;
            _lineStyle = lineStyle;
            _lineThickness = lineThickness;
            _interval = interval;
            _intervalOffset = intervalOffset;
            // The clip keeps lines inside the bounds, including pen thickness and any offset that
            // runs past the far edge.
            this.VisualClip = new RectangleGeometry(_bounds);
            
            DrawGridLines();
        }

        /// <summary>
        /// Draws the grid lines.
        /// </summary>
        private void DrawGridLines()
        {
            using (var drawingContext = this.RenderOpen())
            {
                var linePen = new Pen(new SolidColorBrush(_lineColor), _lineThickness);
                linePen.DashStyle = _lineStyle;

                // Only the X component is used for vertical lines and only the Y component for
                // horizontal ones. With a scale of 2, an interval of 10 gives 20 pixels.
                var divisionInterval = _transform.Transform(new Point(_interval, _interval));
                var divisionOffset = _transform.Transform(new Point(_intervalOffset, _intervalOffset));

                if (_orientation == GridLineOrientation.Vertical)
                {
                    DrawVerticalLines(drawingContext, linePen, divisionInterval, divisionOffset);
                }
                else
                {
                    DrawHorizontalLines(drawingContext, linePen, divisionInterval, divisionOffset);
                }
            }
        }

        /// <summary>
        /// Draws the vertical grid lines.
        /// </summary>
        private void DrawVerticalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            // A width of 100 with a 20-pixel interval gives 5 slots, at 0, 20, 40, 60 and 80. A
            // zero interval gives an infinite count, and casting that to int gives no valid count.
            var linesToDraw = (int)Math.Ceiling(_bounds.Width / divisionInterval.X);
            double xLinePosition = 0;
            for (int i = 0; i < linesToDraw; i++)
            {
                // With no offset, the first line would fall on the left edge, which is skipped.
                if (i == 0 && divisionOffset.X == 0)
                {
                    continue;
                }

                xLinePosition = _bounds.Left + (divisionInterval.X * i) + divisionOffset.X;
                drawingContext.DrawLine(pen, new Point(xLinePosition, _bounds.Bottom), new Point(xLinePosition, _bounds.Top));
            }

            // Draw a line at the max value
            if (_interval > 0)
            {
                drawingContext.DrawLine(pen, _bounds.BottomRight, _bounds.TopRight);
            }
        }

        /// <summary>
        /// Draws the horizontal grid lines.
        /// </summary>
        private void DrawHorizontalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            var linesToDraw = (int)Math.Ceiling(_bounds.Height / divisionInterval.Y);
            double yPosition = 0;
            for (int i = 0; i < linesToDraw; i++)
            {
                if (i == 0 && divisionOffset.Y == 0)
                {
                    continue;
                }

                // Y positions count upward from the bottom, so low values sit at the bottom of the
                // chart.
                yPosition = _bounds.Bottom - (divisionInterval.Y * i) - divisionOffset.Y;
                drawingContext.DrawLine(pen, new Point(_bounds.Left, yPosition), new Point(_bounds.Right, yPosition));
            }

            // Draw a line at the max value
            if (_interval > 0)
            {
                drawingContext.DrawLine(pen, _bounds.TopLeft, _bounds.TopRight);
            }
        }
    }
}
