/*
 * Chains several per-block providers of one parameter into a single provider that reads forward in
 * time, with one block active at a time. Reset rewinds every block and picks the first one that
 * still has data. GetNextSampleTime drains the active block and then moves to the next. Each move
 * keeps the last value of the block being left, so the gaps between blocks, and the time after the
 * last block, go on showing that value.
 */
using System;
using System.Linq;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// One parameter's samples taken from several providers in turn, one per block of a data log
    /// file, the blocks in time order. Without providers it has no descriptor and no data.
    /// </summary>
    public class DataLogValueSampleProvider : IParameterValueSampleProvider
    {
        private readonly IParameterValueSampleProvider[] _sources;
        /// <summary>
        /// This is -1 only inside Reset, before the first move. It equals the array's length once
        /// every block is used up, which makes Source null.
        /// </summary>
        private int _sourceIndex;
        /// <summary>
        /// This stays NaN until a block has been left, so times before the first block's first
        /// sample read as NaN.
        /// </summary>
        private double _carriedValue = double.NaN;

        public DataLogValueSampleProvider(IParameterValueSampleProvider[] sources)
        {
            _sources = sources;
            Reset();
        }

        private IParameterValueSampleProvider Source => _sourceIndex >= 0 && _sourceIndex < _sources.Length ? _sources[_sourceIndex] : null;

        public DataLogParameterDescriptor DataLogParameterDescriptor => _sources.FirstOrDefault()?.DataLogParameterDescriptor;

        public string DataLogSourceName => _sources.FirstOrDefault()?.DataLogSourceName;

        public TimeSpan OverlayShift => _sources.FirstOrDefault()?.OverlayShift ?? TimeSpan.Zero;

        /// <summary>
        /// Only blocks not yet ended count, so this value moves later as blocks are used up. With
        /// no blocks left, or none at all, it is DateTime.MaxValue.
        /// </summary>
        public DateTime FirstSampleTime => _sources.Where(source => !source.EndOfDataReached).Select(source => source.FirstSampleTime).DefaultIfEmpty(DateTime.MaxValue).Min();

        public bool EndOfDataReached => Source == null;

        public ParameterValueSample GetParameterValueSampleFor(DateTime time)
        {
            // Before a block's first sample, and past the last block, the value is the last one of
            // the block before.
            if (Source == null || time < Source.FirstSampleTime)
            {
                return new ParameterValueSample(time, _carriedValue);
            }
            return Source.GetParameterValueSampleFor(time);
        }

        public DateTime GetNextSampleTime(DateTime time)
        {
            while (Source != null)
            {
                var next = Source.GetNextSampleTime(time);
                if (!Source.EndOfDataReached)
                {
                    return next;
                }
                // The active block has run out, so move on and keep its last value. Example: block
                // A ends at 10:05 and block B starts at 10:10. Asked for the next time after
                // 10:05, A ends, B becomes active, and 10:10 is returned.
                MoveToNextSource();
                // If the new block starts at or before time, the loop asks it for its next sample
                // after time instead.
                if (Source != null && Source.FirstSampleTime > time)
                {
                    return Source.FirstSampleTime;
                }
            }
            return DateTime.MaxValue;
        }

        public void Reset()
        {
            foreach (var source in _sources)
            {
                source.Reset();
            }
            // Starting at -1 means MoveToNextSource finds no current block, carries nothing, and
            // begins at index 0.
            _sourceIndex = -1;
            _carriedValue = double.NaN;
            MoveToNextSource();
        }

        private void MoveToNextSource()
        {
            if (Source != null)
            {
                // This is read before the index moves, because the value at DateTime.MaxValue is
                // the block's last sample.
                _carriedValue = Source.GetParameterValueSampleFor(DateTime.MaxValue).Value;
            }
            do
            {
                // Blocks already at end of data are skipped, so a block is only chosen while it
                // still has data.
                _sourceIndex++;
            }
            while (_sourceIndex < _sources.Length && _sources[_sourceIndex].EndOfDataReached);
        }
    }
}
