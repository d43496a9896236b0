using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A visual that renders a bordered background.
    /// </summary>
    public class BackgroundDrawingVisual : DrawingVisual
    {
        private Rect _bounds;
        private readonly Brush _fillBrush;
        private readonly double _borderWidth;
        private readonly Color _borderColor;
        private readonly DashStyle _borderStyle;

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundDrawingVisual"/> class.
        /// </summary>
        /// <param name="bounds">The desired bounds of this visual.</param>
        /// <param name="fillBrush">The fill brush.</param>
        /// <param name="borderColor">Color of the border.</param>
        /// <param name="borderStyle">The border style.</param>
        /// <param name="borderWidth">Width of the border.</param>
        public BackgroundDrawingVisual(Rect bounds, Brush fillBrush, Color borderColor, DashStyle borderStyle, double borderWidth)
        {
            _bounds = bounds;
            _fillBrush = fillBrush;
            _borderColor = borderColor;
            _borderStyle = borderStyle;
            _borderWidth = borderWidth;
            DrawBackground();
        }

        /// <summary>
        /// Draws the background.
        /// </summary>
        private void DrawBackground()
        {
            // The pen is built outside RenderOpen and is used only for this single drawing.
            var backgroundBorderPen = new Pen(new SolidColorBrush(_borderColor), _borderWidth) { DashStyle = _borderStyle };

            using (var drawingContext = this.RenderOpen())
            {
                // The inset is half the border width so the pen's stroke, which straddles the
                // rectangle edge, stays inside the bounds. For example, a width of 4 moves each
                // edge in by 2. This field changes here, so the stored bounds end up inset. A
                // border wider than the bounds gives an empty rectangle.
                _bounds.Inflate(_borderWidth / -2.0, _borderWidth / -2.0);
                drawingContext.DrawRectangle(_fillBrush, backgroundBorderPen, _bounds);
            }
        }
    }
}
