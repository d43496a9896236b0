/*
 * Draws a static round gauge face. The constructor stores radius, center, brushes and bezel width,
 * then at once renders one circle filled with the face brush and outlined with the bezel brush.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class RoundGaugeFaceDrawingVisual : DrawingVisual
    {
        private readonly double _radius;
        private readonly double _bezelWidth;
        private readonly Point _center;
        private readonly Brush _bezelBrush;
        private readonly Brush _faceBrush;

        public RoundGaugeFaceDrawingVisual(double radius, Point center, Brush bezelBrush, Brush faceBrush, double bezelWidth)
        {
            _radius = radius;
            _center = center;
            _bezelBrush = bezelBrush;
            _faceBrush = faceBrush;
            _bezelWidth = bezelWidth;
            DrawFace();
        }

        private void DrawFace()
        {
            using (var dc = RenderOpen())
            {
                // WPF centers a stroke on the shape's edge, so half the bezel width lies outside
                // the given radius.
                var pen = new Pen(_bezelBrush, _bezelWidth);
                dc.DrawEllipse(_faceBrush, pen, _center, _radius, _radius);
            }
        }
    }
}
