/*
 * Keeps the list of data blocks in a log file, along with each block's start time and file offset.
 * The list is filled either from the stored index or, through Recover, by walking the blocks
 * themselves from just past the 16-byte header. Time-range queries rely on the blocks being in
 * ascending time order. They skip blocks that end before the start time and stop at the first
 * block that begins after the end time. Write stores the index right after the last block and
 * updates the header to point at it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    internal class BlockIndex
    {
        private readonly BinaryReader _reader;
        private readonly Header _header;
        private List<Block> _blocks = new List<Block>();

        public BlockIndex(BinaryReader reader, Header header)
        {
            _reader = reader;
            _header = header;

            // A stored location of zero means no index has been written yet, so the list stays
            // empty.
            if (_header.BlockIndexLocation != 0)
            {
                reader.BaseStream.Position = _header.BlockIndexLocation;
                // The index runs up to the parameter info section, and each entry is 16 bytes. For
                // example, an index at 1000 with parameter info at 1048 gives three entries.
                while (reader.BaseStream.Position < _header.ParameterInfoLocation)
                {
                    // C# evaluates arguments left to right, so the start ticks are read before the
                    // block location, matching the order in which Write stores them.
                    _blocks.Add(new Block(_reader, new DateTime(_reader.ReadInt64()), _reader.ReadInt64()));
                }
            }
        }

        /// <summary>
        /// Creates an empty index without reading the stored index from the file.
        /// </summary>
        private BlockIndex(BinaryReader reader, Header header, bool skipStoredIndex)
        {
            _reader = reader;
            _header = header;
        }

        /// <summary>
        /// The stored index is ignored here. Each recovered block is added, and the scan jumps to
        /// that block's EndLocation to read the next one. The scan stops at the end of the stream
        /// or when Block.Recover returns null.
        /// </summary>
        public static BlockIndex Recover(BinaryReader reader, Header header)
        {
            var retval = new BlockIndex(reader, header, true);

            // Next Block Start Location
            reader.BaseStream.Position = 16;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var bi = Block.Recover(reader);
                if (bi == null)
                {
                    break;
                }

                retval._blocks.Add(bi);
                reader.BaseStream.Position = bi.EndLocation;
            }

            return retval;
        }

        /// <code>true</code> if there are any blocks in this block index;
        /// <code>false</code> if there are zero blocks.
        public bool HasBlocks => _blocks.Count > 0;

        /// <summary>
        /// The last block in this block index, or <code>null</code> if there are
        /// no blocks in this block index.
        /// </summary>
        public Block LastBlock => HasBlocks ? _blocks[_blocks.Count - 1] : null;

        /// <summary>
        /// The <code>StartTime</code> of the first block
        /// in this block index.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">
        /// If there are no blocks.
        /// </exception>
        public DateTime OriginalStartTime => _blocks[0].StartTime;

        /// <summary>
        /// The <code>EndTime</code> of the last block in this block index.
        /// </summary>
        /// <exception cref="NullReferenceException">
        /// If there are no blocks.
        /// </exception>
        public DateTime StopTime => LastBlock.EndTime;

        /// <summary>
        /// The new block is appended at the end, so callers must add blocks in time order for the
        /// range queries to keep working.
        /// </summary>
        public Block Add(BinaryWriter writer, long blockLocation, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            var block = new Block(writer, _reader, blockLocation, sampleSeries, events);
            _blocks.Add(block);
            return block;
        }

        /// <summary>
        /// Each parameter gets exactly one combined provider, even if no block overlaps the range.
        /// A block counts as overlapping when the two ranges touch at the ends. For example, a
        /// block spanning 10:00–10:05 matches a query starting at 10:04 with a 2 minute duration.
        /// </summary>
        public List<IParameterValueSampleProvider> GetExportingParameterValueSampleProviders(DateTime startTime, TimeSpan duration, Dictionary<DataLogParameterDescriptor, int> parameters, string dataLogSourceName, TimeSpan overlayShift)
        {
            var endTime = startTime + duration;
            var providers = new List<IParameterValueSampleProvider>();
            foreach (KeyValuePair<DataLogParameterDescriptor, int> fp in parameters)
            {
                var originalEnumerators = new List<IParameterValueSampleProvider>();
                foreach (var block in _blocks)
                {
                    if (startTime <= block.EndTime && block.StartTime <= endTime)
                    {
                        // A null enumerator means the block holds no series for this parameter id,
                        // so that block is left out.
                        var valueEnumerator = block.GetValueSampleEnumerator(fp.Value);
                        if (valueEnumerator != null)
                        {
                            originalEnumerators.Add(
                                new DataLogBufferValueSampleProvider(valueEnumerator, fp.Key, dataLogSourceName, overlayShift, startTime, endTime, false));
                        }
                    }
                }

                providers.Add(new DataLogValueSampleProvider(originalEnumerators.ToArray()));
            }

            return providers;
        }

        public void ForEachSample(DateTime startTime, DateTime endTime, int paramId, Action<ParameterValueSample> action)
        {
            if (!HasBlocks) return;

            // FindIndex returns the first block ending at or after startTime. For example, with
            // blocks ending at 10:05, 10:10 and 10:15 and a start of 10:07, scanning begins at the
            // second block.
            var blockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);
            if (blockIndex < 0)
                return;
            // The loop ends at the first block that starts after endTime, because later blocks
            // start later still.
            for (var i = blockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; i++)
            {
                _blocks[i].ForEachSample(paramId, startTime, endTime, action);
            }
        }

        public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
        {
            if (!HasBlocks) return;

            var blockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);
            if (blockIndex < 0)
                return;
            for (var i = blockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; i++)
            {
                _blocks[i].ForEachSample(startTime, endTime, action);
            }
        }

        public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
        {
            if (!HasBlocks) return;

            var blockIndex = _blocks.FindIndex(block => block.EndTime >= startTime);
            if (blockIndex < 0)
                return;
            for (var i = blockIndex; i < _blocks.Count && _blocks[i].StartTime <= endTime; i++)
            {
                _blocks[i].ForEachEvent(startTime, endTime, action);
            }
        }

        public void Write(BinaryWriter writer, Header header)
        {
            // The index goes immediately after the last block's data. With no blocks it goes at
            // 16, just past the header.
            header.BlockIndexLocation = HasBlocks
                ? LastBlock.EndLocation
                : 16; // The first two variables, the block index and parameter info location.

            writer.BaseStream.Position = _header.BlockIndexLocation;
            // Each entry is written as start ticks followed by location, which is the same layout
            // the reading constructor expects.
            foreach (var block in _blocks)
            {
                writer.Write(block.StartTime.Ticks);
                writer.Write(block.Location);
            }

            writer.Flush();
        }
    }
}
