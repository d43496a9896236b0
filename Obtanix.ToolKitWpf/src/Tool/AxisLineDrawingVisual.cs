using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A <see cref="DrawingVisual"/> which will render an <see cref="Axis"/> control's axis line.
    /// </summary>
    internal class AxisLineDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly Color _color;
        private readonly AxisOrientation _orientation;
        /// <summary>
        /// A fixed 2-pixel line, independent of MarkerThickness.
        /// </summary>
        private const double LineThickness = 2.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisLineDrawingVisual"/> class.
        /// </summary>
        /// <param name="bounds">The area within which the axis line should be drawn.</param>
        /// <param name="color">The color of the axis line.</param>
        /// <param name="orientation">The axis orientation.</param>
        public AxisLineDrawingVisual(Rect bounds, Color color, AxisOrientation orientation)
        {
            _bounds = bounds;
            _color = color;
            _orientation = orientation;

            DrawAxisLine();
        }

        /// <summary>
        /// Draws the axis line.
        /// </summary>
        private void DrawAxisLine()
        {
            using (var drawingContext = this.RenderOpen())
            {
                var linePen = new Pen(new SolidColorBrush(_color), LineThickness);
                if (_orientation == AxisOrientation.Horizontal)
                {
                    // Horizontal axis lines run along the top edge, next to the ticks. Vertical
                    // ones run along the right edge.
                    drawingContext.DrawLine(linePen, new Point(_bounds.Left, _bounds.Top), new Point(_bounds.Right, _bounds.Top));
                }
                else
                {
                    drawingContext.DrawLine(linePen, new Point(_bounds.Right, _bounds.Top), new Point(_bounds.Right, _bounds.Bottom));
                }
            }
        }
    }
}
