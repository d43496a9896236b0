using System;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// One parameter's samples within an export range, read forward in time: the exporter asks for
    /// the time of the next sample and for the parameter's value at a time.
    /// </summary>
    public interface IParameterValueSampleProvider
    {
        DataLogParameterDescriptor DataLogParameterDescriptor { get; }

        /// <summary>
        /// The data log the samples come from, when logs are overlaid.
        /// </summary>
        string DataLogSourceName { get; }

        /// <summary>
        /// Added to each sample time so that overlaid logs share one time axis.
        /// </summary>
        TimeSpan OverlayShift { get; }

        /// <summary>
        /// The time of the first sample in range; DateTime.MaxValue when there is none.
        /// </summary>
        DateTime FirstSampleTime { get; }

        /// <summary>
        /// True once the last sample in range has been passed.
        /// </summary>
        bool EndOfDataReached { get; }

        /// <summary>
        /// The parameter's value at <paramref name="time"/>: the last sample at or before it,
        /// stamped with that time; NaN before the first sample.
        /// </summary>
        ParameterValueSample GetParameterValueSampleFor(DateTime time);

        /// <summary>
        /// The time of the first sample after <paramref name="time"/>; when there is none, the end
        /// of data is reached and DateTime.MaxValue returned.
        /// </summary>
        DateTime GetNextSampleTime(DateTime time);

        /// <summary>
        /// Starts again from the first sample in range.
        /// </summary>
        void Reset();
    }
}
