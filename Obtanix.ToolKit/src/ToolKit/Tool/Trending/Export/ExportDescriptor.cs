using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.Export
{
    /// <summary>
    /// What an export covers: the range, the resampling rate (seconds, 0 for every sample), the
    /// parameters' sample providers, and how the time column is written.
    /// </summary>
    public class ExportDescriptor
    {
        /// <param name="overlayMode">True when the providers come from several overlaid data logs.</param>
        /// <param name="isDateTimeStampedData">True to write date and time stamps, false for seconds from the start.</param>
        /// <param name="useCommonTimeColumn">True when all parameters are to share one time column.</param>
        public ExportDescriptor(DateTime startDate, TimeSpan timeSpan, float sampleRate, List<IParameterValueSampleProvider> parameterValueSampleProviders,
            bool overlayMode, bool isDateTimeStampedData, bool useCommonTimeColumn)
        {
            StartDate = startDate;
            TimeSpan = timeSpan;
            SampleRate = sampleRate;
            ParameterValueSampleProviders = parameterValueSampleProviders;
            IsOverlaid = overlayMode;
            IsDateTimeStampedData = isDateTimeStampedData;
            UseCommonTimeColumn = useCommonTimeColumn;
        }

        public DateTime StartDate { get; }

        public TimeSpan TimeSpan { get; }

        public float SampleRate { get; }

        public List<IParameterValueSampleProvider> ParameterValueSampleProviders { get; }

        public bool IsOverlaid { get; }

        public bool IsDateTimeStampedData { get; }

        public bool UseCommonTimeColumn { get; }

        /// <summary>
        /// Sets every provider back to its first sample, for a new pass over the data.
        /// </summary>
        public void ResetParameterValueSampleProviders()
        {
            foreach (var provider in ParameterValueSampleProviders)
            {
                provider.Reset();
            }
        }
    }
}
