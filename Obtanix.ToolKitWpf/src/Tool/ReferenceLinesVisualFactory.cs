/*
 * Turns each reference line of a round gauge into an arc visual. The constructor stores the gauge
 * geometry and maps each line's value to an angle in degrees along the sweep, pinning out-of-range
 * values to its ends. It then builds one ArcSegmentDrawingVisual per line. The visuals are exposed
 * through ArcDrawingVisuals in the same order as the input lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Class that is responsible for rendering the arc segments of the round gauge. The arc segments that are created are exposed through ArcDrawingVisuals
    /// </summary>
    internal class ReferenceLinesVisualFactory : DrawingVisual
    {
        private readonly IEnumerable<ReferenceLineViewModel> _referenceLines;
        private readonly double _radius;
        private readonly double _width;
        private readonly double _sweepStartAngle;
        private readonly double _rotation;
        private readonly Point _center;
        private readonly double _maxValue;
        private readonly double _minValue;

        public ReferenceLinesVisualFactory(IEnumerable<ReferenceLineViewModel> referenceLines, double radius, double width, Point center,
            double sweepStartAngle, double rotation, double maxValue, double minValue)
        {
            _referenceLines = referenceLines;
            _radius = radius;
            _width = width;
            _center = center;
            _sweepStartAngle = sweepStartAngle;
            _rotation = rotation;
            _maxValue = maxValue;
            _minValue = minValue;
            var list = new List<DrawingVisual>();
            foreach (var referenceLine in _referenceLines)
            {
                // Values below _minValue or above _maxValue take the angle of that bound, so an
                // arc never starts outside the gauge's sweep.
                var value = referenceLine.Value < _minValue ? AngleInDegrees(_minValue) :
                    referenceLine.Value > _maxValue ? AngleInDegrees(_maxValue) : AngleInDegrees(referenceLine.Value);
                // Example: min 0, max 100, sweep start 135, rotation 270, value 50 gives an angle
                // of 135 + 0.5 * 270 = 270. The next argument is then 270 + 135 - 270 = 135, the
                // span left from the line to the end of the sweep.
                list.Add(new ArcSegmentDrawingVisual(_radius, _width, _center, value, _rotation + _sweepStartAngle - value,
                    Color.FromArgb(referenceLine.Color.A, referenceLine.Color.R, referenceLine.Color.G, referenceLine.Color.B)));
            }
            ArcDrawingVisuals = list.ToArray();
        }

        /// <summary>
        /// Gets all the drawing visuals created for each of the reference lines in the round gauge
        /// </summary>
        public DrawingVisual[] ArcDrawingVisuals { get; }

        private double AngleInDegrees(double value)
        {
            return (180 / Math.PI) * AngleAtValue(value);
        }

        /// <summary>
        /// Linear map to radians: the value's fraction of the range, times the sweep (_rotation),
        /// plus the start offset. If max equals min the range is zero and the division yields NaN
        /// or infinity.
        /// </summary>
        private double AngleAtValue(double value)
        {
            var sweepAngle = (_rotation * Math.PI) / 180;
            var sweepStart = (_sweepStartAngle * Math.PI) / 180;
            var range = _maxValue - _minValue;
            return (value - _minValue) / range * sweepAngle + sweepStart;
        }
    }
}
