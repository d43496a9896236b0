/*
 * A data log buffer that keeps samples only in memory and has no file behind it.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class InMemoryDataLogBuffer : DataLogBuffer
    {
        public InMemoryDataLogBuffer(Action<Exception> onStorageFailure)
            : base(onStorageFailure)
        {
        }

        public override System.DateTime OriginalStartTime => OldestSampleTime;

        /// <summary>
        /// Nothing is persisted, so adding samples needs no work beyond what the base class does.
        /// </summary>
        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {

        }

        public override List<IParameterValueSampleProvider> GetParameterValueSampleProviders(System.DateTime startTime, System.TimeSpan duration, string dataLogSourceName, System.TimeSpan overlayShift, ToolParameterName[] plotNames, List<IParameterValueSampleProvider> chartedSampleProviders)
        {
            // There is no stored history to read, so the providers already being charted are
            // returned unchanged.
            return chartedSampleProviders;
        }
    }
}
