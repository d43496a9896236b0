// Stand-in for SciChart's coordinate calculators (not served): the linear mapping between an axis's
// visible range and its pixel length (vertical axes run upwards), both ways.
namespace SciChart.Charting.Visuals.Axes
{
    public interface ICoordinateCalculator<T>
    {
        T GetDataValue(double pixelCoordinate);
    }

    internal sealed class LinearCoordinateCalculator : ICoordinateCalculator<double>
    {
        private readonly double _min;
        private readonly double _max;
        private readonly double _length;
        private readonly bool _isHorizontal;

        internal LinearCoordinateCalculator(double min, double max, double length, bool isHorizontal)
        {
            _min = min;
            _max = max;
            _length = length;
            _isHorizontal = isHorizontal;
        }

        public double GetDataValue(double pixelCoordinate)
        {
            if (_length == 0)
            {
                return _min;
            }
            double fraction = pixelCoordinate / _length;
            if (!_isHorizontal)
            {
                fraction = 1 - fraction;
            }
            return _min + fraction * (_max - _min);
        }

        /// <summary>The pixel at which the value lies (the inverse of GetDataValue).</summary>
        internal double GetCoordinate(double dataValue)
        {
            double fraction = _max == _min ? 0 : (dataValue - _min) / (_max - _min);
            if (!_isHorizontal)
            {
                fraction = 1 - fraction;
            }
            return fraction * _length;
        }
    }
}
