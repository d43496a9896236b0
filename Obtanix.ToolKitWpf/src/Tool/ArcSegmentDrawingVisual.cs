/*
 * Renders a filled ring segment (an annular sector) between an outer radius and an inner radius
 * equal to the outer radius minus the width. The segment spans a given number of degrees from a
 * start angle. The shape is built once, in the constructor, as a frozen StreamGeometry and filled
 * and stroked in one colour. Angles use the same convention as the tick marks: 0 points down, and
 * larger angles turn clockwise.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
   internal class ArcSegmentDrawingVisual : DrawingVisual
   {
      private readonly double _radius;
      private readonly double _width;
      private readonly double _startAngle;
      private readonly double _degrees;
      private readonly Point _center;
      private readonly Color _color;

      public ArcSegmentDrawingVisual(double radius, 
         double width, 
         Point center, 
         double startAngle, 
         double degrees, 
         Color color)
      {
         _radius = radius;
         _width = width;
         _center = center;
         _startAngle = startAngle;
         _degrees = degrees;
         _color = color;
         DrawArc();
      }

      private void DrawArc()
      {
         using (var context = RenderOpen())
         {
            // FillRule.EvenOdd and the closed figure below give a single ring-shaped outline,
            // filled with the same brush that strokes it.
            var pathGeometry = new StreamGeometry { FillRule = FillRule.EvenOdd };
            using (var streamGeometryContext = pathGeometry.Open())
               DrawGeometry(streamGeometryContext);

            // Freezing makes the geometry read-only, so WPF does not have to track it for changes
            // after rendering.
            pathGeometry.Freeze();

            var fillBrush = new SolidColorBrush(_color);
            var drawPen = new Pen(fillBrush, 1);

            context.DrawGeometry(fillBrush, drawPen, pathGeometry);
         }
      }

      private void DrawGeometry(StreamGeometryContext context)
      {
         var innerRadius = _radius - _width;

         // When the width exceeds the radius, no figure is added, so the visual draws an empty
         // geometry; for example, radius 100 with width 20 gives an inner radius of 80 and draws
         // normally.
         if (innerRadius < 0)
            return;

         var innerStartPoint = GetArcPoint(_startAngle, innerRadius);
         var innerEndPoint = GetArcPoint(_startAngle + _degrees, innerRadius);
         var outerStartPoint = GetArcPoint(_startAngle, _radius);
         var outerEndPoint = GetArcPoint(_startAngle + _degrees, _radius);

         var outerArcSize = new Size(_radius, _radius);
         var innerArcSize = new Size(innerRadius, innerRadius);

         // The outline is traced in this order: inner start, out to outer start, clockwise along
         // the outer arc, in to inner end, then counterclockwise back along the inner arc; the
         // figure is closed.
         context.BeginFigure(innerStartPoint, true, true);
         context.LineTo(outerStartPoint, true, true);
         // isLargeArc is true from 180 degrees upward, so WPF picks the long way round between the
         // two endpoints instead of the short one.
         context.ArcTo(outerEndPoint, outerArcSize, 0,
             _degrees >= 180,
             SweepDirection.Clockwise, true, true);
         context.LineTo(innerEndPoint, true, true);
         context.ArcTo(innerStartPoint, innerArcSize, 0,
             _degrees >= 180,
             SweepDirection.Counterclockwise, true, true);
      }

      private Point GetArcPoint(double angle, double radius)
      {
         var theta = (angle + 90) * System.Math.PI / 180;
         return new Point(_center.X + radius * System.Math.Cos(theta), _center.Y + radius * System.Math.Sin(theta));
      }
   }
}
