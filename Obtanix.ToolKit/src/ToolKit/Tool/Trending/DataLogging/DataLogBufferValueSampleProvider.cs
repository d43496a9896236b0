using System;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Reads one parameter's samples from an enumerator, keeping those from the start to the end of
    /// the range, and answers the exporter's questions about them.
    /// </summary>
    public class DataLogBufferValueSampleProvider : IParameterValueSampleProvider
    {
        private readonly IParameterValueSampleEnumerator _enumerator;
        private readonly DateTime _startTime;
        private readonly DateTime _endTime;

        /// <summary>
        /// The last sample passed, which gives the value until the next one.
        /// </summary>
        private ParameterValueSample _current;

        /// <summary>
        /// The next sample in range, or Invalid past the last.
        /// </summary>
        private ParameterValueSample _next;

        /// <param name="isCalculatedPlot">True when the samples are those of a calculated plot.</param>
        public DataLogBufferValueSampleProvider(IParameterValueSampleEnumerator enumerator, DataLogParameterDescriptor dataLogParameterDescriptor, string dataLogSourceName,
            TimeSpan overlayShift, DateTime startTime, DateTime endTime, bool isCalculatedPlot = false)
        {
            _enumerator = enumerator;
            DataLogParameterDescriptor = dataLogParameterDescriptor;
            DataLogSourceName = dataLogSourceName;
            OverlayShift = overlayShift;
            _startTime = startTime;
            _endTime = endTime;
            IsCalculatedPlot = isCalculatedPlot;
            Reset();
        }

        public DataLogParameterDescriptor DataLogParameterDescriptor { get; }

        public string DataLogSourceName { get; }

        public TimeSpan OverlayShift { get; }

        public bool IsCalculatedPlot { get; }

        public DateTime FirstSampleTime { get; private set; }

        public bool EndOfDataReached { get; private set; }

        public ParameterValueSample GetParameterValueSampleFor(DateTime time)
        {
            while (!_next.IsInvalid && _next.Time <= time)
            {
                _current = _next;
                _next = ReadNext();
            }
            return new ParameterValueSample(time, _current.IsInvalid ? double.NaN : _current.Value);
        }

        public DateTime GetNextSampleTime(DateTime time)
        {
            while (!_next.IsInvalid && _next.Time <= time)
            {
                _current = _next;
                _next = ReadNext();
            }
            if (_next.IsInvalid)
            {
                EndOfDataReached = true;
                return DateTime.MaxValue;
            }
            return _next.Time;
        }

        public void Reset()
        {
            _enumerator.Reset();
            _current = ParameterValueSample.Invalid;
            do
            {
                _next = ReadNext();
            }
            while (!_next.IsInvalid && _next.Time < _startTime);
            FirstSampleTime = _next.IsInvalid ? DateTime.MaxValue : _next.Time;
            EndOfDataReached = _next.IsInvalid;
        }

        private ParameterValueSample ReadNext()
        {
            if (!_enumerator.MoveNext() || _enumerator.Current.Time > _endTime)
            {
                return ParameterValueSample.Invalid;
            }
            return _enumerator.Current;
        }
    }
}
