/*
 * Draws a gauge needle as a filled hub circle at the center, plus a line from the center to the
 * rim that points at the current value. The value is mapped linearly from the range between
 * minValue and maxValue onto the arc that begins at startAngle and spans the given degrees.
 * Everything is rendered once, inside the constructor, using the same angle convention as the
 * other gauge visuals.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Tool
{
   internal class LegacyNeedleDrawingVisual : DrawingVisual
   {
      private const double LineThickness = 2;
      private const double NeedleCenterThickness = 4;
      private readonly double _radius;
      private readonly double _value;
      private readonly double _degrees;
      private readonly double _startAngle;
      private readonly double _maxValue;
      private readonly double _minValue;
      private readonly Point _center;
      private readonly Color _color;
      private readonly bool _isValued;

      public LegacyNeedleDrawingVisual(double radius, Point center, Color color, 
         double value, double degress, double startAngle, double maxValue, double minValue, bool isValued)
      {
         _radius = radius;
         _center = center;
         _color = color;
         _value = value;
         _degrees = degress;
         _startAngle = startAngle;
         _maxValue = maxValue;
         _minValue = minValue;
         _isValued = isValued;
         DrawNeedle();
      }

      private void DrawNeedle()
      {
         using (DrawingContext context = RenderOpen())
         {
            var fillBrush = new SolidColorBrush(_color);
            var drawPen = new Pen(fillBrush, LineThickness);

            // The hub is drawn before any value check, so it appears even when the needle line is
            // skipped.
            context.DrawEllipse(fillBrush, drawPen, _center, NeedleCenterThickness, NeedleCenterThickness);

            var range = _maxValue - _minValue;
            var toPoint = _center;

            // When the needle is not valued, or the value is NaN or infinite, rendering stops here
            // and only the hub is shown.
            if (!_isValued || double.IsNaN(_value) || double.IsInfinity(_value))
               return;
            
            var value = _value;

            // Values outside the range are clamped, so the needle rests at the arc's start or end
            // instead of swinging past it.
            if (_value < _minValue)
            {
               value = _minValue;
            }
            else if (_value > _maxValue)
            {
               value = _maxValue;
            }

            // With min 0, max 100, value 25, degrees 270 and start angle 45, the needle angle is
            // 0.25 × 270 + 45 = 112.5 degrees.
            toPoint = GetArcPoint((((value - _minValue) / range) * _degrees) + _startAngle);

            context.DrawLine(drawPen, _center, toPoint);
         }
      }

      private Point GetArcPoint(double angle)
      {
         var theta = (angle + 90) * System.Math.PI / 180;
         return new Point(_center.X + _radius * System.Math.Cos(theta), _center.Y + _radius * System.Math.Sin(theta));
      }
   }
}
