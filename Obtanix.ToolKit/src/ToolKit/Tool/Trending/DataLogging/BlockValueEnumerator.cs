using System;
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// This class is responsible for enumerating the <see cref="ParameterValueSample"/>'s of
    /// a specific parameter found within a block.
    /// </summary>
    /// <remarks>
    /// This class is intended to be used within a C# <code>using</code> statement.
    /// </remarks>
    internal class BlockValueEnumerator : IParameterValueSampleEnumerator, IDisposable
    {
        /// <summary>
        /// The file backed buffer from which to read the value samples
        /// </summary>
        private BinaryReader _reader;

        /// <summary>
        /// The first <code>ParameterValueSample</code> in the block for a specific parameter.
        /// </summary>
        private readonly long _seriesLocation;

        /// <summary>
        /// The location of the next sample.
        /// </summary>
        private long _currentSampleLocation;

        /// <summary>
        /// The first <code>ParameterValueSample</code> in the next block for a specific parameter,
        /// if any; or, maximum possible location if there is no next block.
        /// </summary>
        private readonly long _nextSeriesLocation;

        /// <summary>
        /// The current value of this enumeration.
        /// </summary>
        private ParameterValueSample _currentParameterValueSample;

        /// <summary>
        /// Creates the enumeration.
        /// </summary>
        /// <param name="reader">The file backed buffer from which to read the value samples.</param>
        /// <param name="seriesLocation">The location of the series of samples within the file backed buffer.</param>
        /// <param name="nextSeriesLocation">The location of the next series of samples within the file backed buffer.</param>
        public BlockValueEnumerator(BinaryReader reader, long seriesLocation, long nextSeriesLocation)
        {
            _seriesLocation = seriesLocation;
            _currentSampleLocation = seriesLocation;
            _reader = reader;
            _nextSeriesLocation = nextSeriesLocation;
        }

        /// <summary>
        /// Releases the reference to the underlying reader.
        /// </summary>
        public void Dispose()
        {
            _reader = null;
        }

        /// <summary>
        /// The current value of this enumeration.
        /// </summary>
        public ParameterValueSample Current => _currentParameterValueSample;

        /// <summary>
        /// Advances the Enumerator to the next element of the collection.
        /// </summary>
        /// <returns>True if the enumerator was successfully advanced to the next element; False if the enumerator has passed the end of the collection.</returns>
        public bool MoveNext()
        {
            // The next series marks the end of this one, so reading stops there without a count.
            if (_currentSampleLocation >= _nextSeriesLocation)
            {
                return false;
            }

            // The position is set on every call because the reader may be shared and moved by
            // other readers between calls.
            _reader.BaseStream.Position = _currentSampleLocation;
            // Each sample is 16 bytes: ticks as an Int64, then the value as a Double.
            _currentParameterValueSample = new ParameterValueSample(
                new DateTime(_reader.ReadInt64()),
                _reader.ReadDouble()
                );

            _currentSampleLocation = _reader.BaseStream.Position;
            return true;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            _currentSampleLocation = _seriesLocation;
        }
    }
}
