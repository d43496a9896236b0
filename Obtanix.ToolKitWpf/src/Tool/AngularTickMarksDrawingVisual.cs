/*
 * Draws a fan of straight tick marks, evenly spaced along a circular arc, into this visual once,
 * at construction time. The constructor stores all geometry and then renders immediately, so the
 * visual never changes afterwards. Each tick runs from the given radius inward by the tick length.
 * Angles are in degrees, with 0 pointing straight down from the center and increasing angles
 * turning clockwise on screen.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
   internal class AngularTickMarksDrawingVisual : DrawingVisual
   {
      private readonly double _tickCount;
      private readonly double _radius;
      private readonly double _tickLength;
      private readonly double _tickWidth;
      private readonly double _startAngle;
      private readonly double _degrees;
      private readonly Point _center;
      private readonly Color _color;

      public AngularTickMarksDrawingVisual(double tickCount, 
         double radius, 
         double tickLength,
         double tickWidth, 
         Point center,
         double startAngle, 
         double degrees, 
         Color color)
      {
         _tickCount = tickCount;
         _radius = radius;
         _tickLength = tickLength;
         _tickWidth = tickWidth;
         _center = center;
         _startAngle = startAngle;
         _degrees = degrees;
         _color = color;
         DrawTicks();
      }

      private void DrawTicks()
      {
         using (var context = RenderOpen())
         {
            var pen = new Pen(new SolidColorBrush(_color), _tickWidth);
            // The loop runs from 0 to _tickCount inclusive, so both arc ends get a tick; with 270
            // degrees and 10 ticks, delta is 27 and 11 marks are drawn.
            double delta = _degrees / _tickCount;
            for (var i = 0; i <= _tickCount; ++i)
            {
               var angle = (i * delta) + _startAngle;

               var p1 = GetArcPoint(angle, _radius);
               var p2 = GetArcPoint(angle, _radius - _tickLength);

               context.DrawLine(pen, p1, p2);
            }
         }
      }

      private Point GetArcPoint(double angle, double radius)
      {
         // The +90 shift makes angle 0 give (cx, cy + r), the bottom of the circle, because WPF's
         // y axis grows downward.
         var theta = (angle + 90) * System.Math.PI / 180;
         return new Point(_center.X + radius * System.Math.Cos(theta), _center.Y + radius * System.Math.Sin(theta));
      }
   }
}
