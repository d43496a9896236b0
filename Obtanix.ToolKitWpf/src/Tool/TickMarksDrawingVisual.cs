/*
 * Draws axis tick marks into a DrawingVisual once, at construction. The interval and offset are
 * passed through the transform, and ticks are spaced by the resulting X or Y pixel distance, as in
 * MarkerLabelsDrawingVisual. Horizontal axes get ticks of _length running down from the top edge;
 * vertical axes get ticks running left from the right edge. Both end ticks are always drawn, and
 * interior ticks only when _interval is nonzero.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class TickMarksDrawingVisual : DrawingVisual
    {

        #region Variable Declarations

        private readonly Rect _bounds;
        private readonly Color _color;
        private readonly double _lineThickness;

        private readonly double _interval;
        private readonly double _intervalOffset;
        private readonly double _length;
        private readonly AxisOrientation _orientation;
        private readonly Transform _transform;

        #endregion

        #region Constructors

        public TickMarksDrawingVisual(Rect bounds, Color color, double lineThickness,
            double interval, double intervalOffset, double length, AxisOrientation orientation, Transform transform)
        {
            _bounds = bounds;
            _color = color;
            _lineThickness  =lineThickness ;
            _interval = interval;
            _intervalOffset = intervalOffset;
            _length =length;
            _orientation = orientation;
            _transform = transform;

            // Ticks are drawn only here, so changing bounds or spacing takes a new instance.
            DrawTicks();
        }

        #endregion

        private void DrawTicks()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                // One pen is shared by every tick.
                var pen = new Pen(new SolidColorBrush(_color), _lineThickness);

                // Both coordinates get the same value, so a single call serves either orientation.
                var transformedIntervalPoint = _transform.Transform(new Point(_interval, _interval));
                var transformedIntervalOffset  = _transform.Transform(new Point(_intervalOffset , _intervalOffset));
                if (_orientation == AxisOrientation.Horizontal)
                {
                    DrawHorizontalTicks(drawingContext, pen, transformedIntervalPoint, transformedIntervalOffset);
                }
                else
                {
                    DrawVerticalTicks(drawingContext, pen, transformedIntervalPoint, transformedIntervalOffset);
                }
            }
        }

        private void DrawHorizontalTicks(DrawingContext drawingContext, Pen pen, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            // Draw at First and Last.
            drawingContext.DrawLine(pen, _bounds.TopLeft, new Point(_bounds.Left, _bounds.Top + _length));
            drawingContext.DrawLine(pen, _bounds.TopRight, new Point(_bounds.Right, _bounds.Top + _length));

            // A zero interval leaves only the two end ticks and avoids dividing by a zero pixel
            // spacing.
            if (_interval == 0)
            {
                return;
            }

            // Draw in Intervals other than last.
            int divisions = (int)Math.Ceiling(_bounds.Width / transformedIntervalPoint.X);
            // For example, a width of 300 with 100-pixel spacing gives 3 divisions, so ticks are
            // drawn at 100 and 200 plus the offset; the 300 position is already the right end
            // tick.
            double horizontalPoint = 0;
            for (int i = 1; i < divisions; ++i)
            {
                horizontalPoint = _bounds.Left + transformedIntervalPoint.X * i + transformedIntervalOffset.X;
                drawingContext.DrawLine(pen, new Point(horizontalPoint, _bounds.Top),
                                        new Point(horizontalPoint, _bounds.Top + _length));
            }
        }

        //For the Vertical Case.
        private void DrawVerticalTicks(DrawingContext drawingContext, Pen pen, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            // End ticks sit at the bottom-right and top-right corners and extend left by _length.
            drawingContext.DrawLine(pen, _bounds.BottomRight, new Point(_bounds.Right - _length, _bounds.Bottom));
            drawingContext.DrawLine(pen, _bounds.TopRight, new Point(_bounds.Right - _length, _bounds.Top));

            // A zero interval leaves only the two end ticks and avoids dividing by a zero pixel
            // spacing.
            if (_interval == 0)
            {
                return;
            }

            int divisions = (int)Math.Ceiling(_bounds.Height / transformedIntervalPoint.Y);
            double verticalPoint = 0;
            for (int i = 1; i < divisions; ++i)
            {
                // Measured upward from the bottom edge, since WPF y values grow downward.
                verticalPoint = _bounds.Bottom - transformedIntervalPoint.Y * i - transformedIntervalOffset.Y;
                drawingContext.DrawLine(pen, new Point(_bounds.Right, verticalPoint),
                    new Point(_bounds.Right - _length, verticalPoint));
            }

        }
    }
}
