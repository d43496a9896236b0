using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Several data log files read as one log: their parameters together, and each parameter's
    /// samples file after file in the order the files start. The files are only read.
    /// </summary>
    public class MergedDataLogBuffer : DataLogBuffer
    {
        private readonly List<DataLogBuffer> _buffers;

        /// <param name="buffers">The buffers of the files, opened for reading; they are disposed with this one.</param>
        public MergedDataLogBuffer(IEnumerable<DataLogBuffer> buffers)
            : base(null)
        {
            _buffers = buffers.OrderBy(buffer => buffer.OriginalStartTime).ToList();
            LastUpdateTime = _buffers.Count == 0 ? DataLogMinDate : _buffers.Max(buffer => buffer.LastUpdateTime);
        }

        /// <summary>
        /// The buffers of the files, earliest first.
        /// </summary>
        public IReadOnlyList<DataLogBuffer> Buffers => _buffers;

        public override DateTime OriginalStartTime => _buffers.Count == 0 ? DataLogMinDate : _buffers.Min(buffer => buffer.OriginalStartTime);

        public override bool IsDateTimeStampedData => _buffers.All(buffer => buffer.IsDateTimeStampedData);

        /// <summary>
        /// Each parameter once, as the earliest file that has it describes it.
        /// </summary>
        public override IEnumerable<IDataLogParameterDescriptor> DataLogParameterDescriptors
        {
            get
            {
                return _buffers.SelectMany(buffer => buffer.DataLogParameterDescriptors)
                    .GroupBy(descriptor => descriptor.Name)
                    .Select(group => group.First())
                    .ToList();
            }
        }

        public override IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            return _buffers.SelectMany(buffer => buffer.GetAllSamples(toolParameterName)).ToList();
        }

        /// <summary>
        /// Without plot names, every parameter is exported. A charted provider of the same
        /// parameter gives the label and units; parameters with no sample in range are left out.
        /// </summary>
        public override List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, TimeSpan duration, string dataLogSourceName, TimeSpan overlayShift,
            ToolParameterName[] plotNames, List<IParameterValueSampleProvider> chartedSampleProviders)
        {
            var endTime = startTime + duration;
            var providers = new List<IParameterValueSampleProvider>();
            foreach (var logged in DataLogParameterDescriptors.Where(descriptor => plotNames == null || plotNames.Contains(descriptor.Name)))
            {
                var samples = GetAllSamples(logged.Name).Where(sample => sample.Time >= startTime && sample.Time <= endTime).ToList();
                if (samples.Count == 0)
                {
                    continue;
                }
                var charted = chartedSampleProviders?.Select(provider => provider.DataLogParameterDescriptor)
                    .FirstOrDefault(descriptor => descriptor != null && Equals(descriptor.Name, logged.Name));
                var descriptor = new DataLogParameterDescriptor(logged.Name, logged.Descriptor, charted?.Label ?? logged.Label, charted?.Units ?? logged.Units, charted?.ValueDataType);
                providers.Add(new DataLogBufferValueSampleProvider(new SampleListEnumerator(samples), descriptor, dataLogSourceName, overlayShift, startTime, endTime));
            }
            return providers;
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            throw new NotSupportedException("Data log files opened together are open for reading only.");
        }

        public override void Dispose()
        {
            foreach (var buffer in _buffers)
            {
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Walks samples already read.
        /// </summary>
        private class SampleListEnumerator : IParameterValueSampleEnumerator
        {
            private readonly List<ParameterValueSample> _samples;
            private int _index = -1;

            public SampleListEnumerator(List<ParameterValueSample> samples)
            {
                _samples = samples;
            }

            public ParameterValueSample Current => _samples[_index];

            public bool MoveNext()
            {
                if (_index + 1 >= _samples.Count)
                {
                    return false;
                }
                _index++;
                return true;
            }

            public void Reset()
            {
                _index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
