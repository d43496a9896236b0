using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// One block of a data log file: the samples logged between two flushes, one series per
    /// parameter id, and the events of that time.
    /// </summary>
    /// <remarks>
    /// Layout at <see cref="Location"/>: start ticks, end ticks and end location (Int64 each); the
    /// series count (Int32) and per series its parameter id (Int32), first sample location and end
    /// location (Int64 each); the event count (Int32) and per event its kind (Int32) and ticks
    /// (Int64); then the samples, 16 bytes each (ticks as Int64, value as Double).
    /// </remarks>
    internal class Block
    {
        private const int SampleSize = 8 + 8;

        private readonly BinaryReader _reader;
        private readonly Dictionary<int, KeyValuePair<long, long>> _series = new Dictionary<int, KeyValuePair<long, long>>();
        private readonly List<DataLogBuffer.EventInstance> _events = new List<DataLogBuffer.EventInstance>();

        /// <summary>
        /// Reads the block at the location an index entry gives; the reader's position is kept, so
        /// the index can go on reading its entries.
        /// </summary>
        public Block(BinaryReader reader, DateTime startTime, long location)
        {
            _reader = reader;
            var position = reader.BaseStream.Position;
            reader.BaseStream.Position = location;
            ReadHeader();
            reader.BaseStream.Position = position;
            if (StartTime != startTime)
            {
                throw new InvalidDataException("The block index does not match the block at " + location + ".");
            }
        }

        /// <summary>
        /// Writes a block of the given series and events at <paramref name="blockLocation"/>.
        /// </summary>
        public Block(BinaryWriter writer, BinaryReader reader, long blockLocation, Dictionary<int, List<ParameterValueSample>> sampleSeries, List<DataLogBuffer.EventInstance> events)
        {
            _reader = reader;
            Location = blockLocation;
            var allTimes = sampleSeries.Values.SelectMany(series => series.Select(sample => sample.Time))
                .Concat(events.Select(e => e.Time)).ToList();
            StartTime = allTimes.Count == 0 ? DataLogBuffer.DataLogMinDate : allTimes.Min();
            EndTime = allTimes.Count == 0 ? StartTime : allTimes.Max();

            long headerSize = 8 + 8 + 8 + 4 + sampleSeries.Count * (4 + 8 + 8) + 4 + events.Count * (4 + 8);
            long seriesLocation = blockLocation + headerSize;
            foreach (var series in sampleSeries)
            {
                long end = seriesLocation + (long)series.Value.Count * SampleSize;
                _series.Add(series.Key, new KeyValuePair<long, long>(seriesLocation, end));
                seriesLocation = end;
            }
            EndLocation = seriesLocation;
            _events.AddRange(events);

            writer.BaseStream.Position = blockLocation;
            writer.Write(StartTime.Ticks);
            writer.Write(EndTime.Ticks);
            writer.Write(EndLocation);
            writer.Write(_series.Count);
            foreach (var series in _series)
            {
                writer.Write(series.Key);
                writer.Write(series.Value.Key);
                writer.Write(series.Value.Value);
            }
            writer.Write(_events.Count);
            foreach (var e in _events)
            {
                writer.Write((int)e.LoggedEvent);
                writer.Write(e.Time.Ticks);
            }
            foreach (var series in sampleSeries)
            {
                foreach (var sample in series.Value)
                {
                    writer.Write(sample.Time.Ticks);
                    writer.Write(sample.Value);
                }
            }
            writer.Flush();
        }

        private Block(BinaryReader reader)
        {
            _reader = reader;
            ReadHeader();
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public long Location { get; private set; }

        /// <summary>
        /// The location just past the block's last sample.
        /// </summary>
        public long EndLocation { get; private set; }

        /// <summary>
        /// Reads the block at the reader's position, for rebuilding a lost index; null when no
        /// whole block is there.
        /// </summary>
        public static Block Recover(BinaryReader reader)
        {
            try
            {
                var block = new Block(reader);
                return block.EndLocation <= reader.BaseStream.Length ? block : null;
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// The parameter's samples in this block, or null when the block holds none of it.
        /// </summary>
        public IParameterValueSampleEnumerator GetValueSampleEnumerator(int paramId)
        {
            KeyValuePair<long, long> series;
            return _series.TryGetValue(paramId, out series) ? new BlockValueEnumerator(_reader, series.Key, series.Value) : null;
        }

        public void ForEachSample(int paramId, DateTime startTime, DateTime endTime, Action<ParameterValueSample> action)
        {
            using (var enumerator = (BlockValueEnumerator)GetValueSampleEnumerator(paramId))
            {
                while (enumerator != null && enumerator.MoveNext())
                {
                    if (enumerator.Current.Time >= startTime && enumerator.Current.Time <= endTime)
                    {
                        action(enumerator.Current);
                    }
                }
            }
        }

        public void ForEachSample(DateTime startTime, DateTime endTime, ParameterValueSampleIdDelegate action)
        {
            foreach (var paramId in _series.Keys.ToList())
            {
                ForEachSample(paramId, startTime, endTime, sample => action(paramId, sample));
            }
        }

        public void ForEachEvent(DateTime startTime, DateTime endTime, Action<DataLogBuffer.EventInstance> action)
        {
            foreach (var e in _events.Where(e => e.Time >= startTime && e.Time <= endTime))
            {
                action(e);
            }
        }

        private void ReadHeader()
        {
            Location = _reader.BaseStream.Position;
            StartTime = ReadTime();
            EndTime = ReadTime();
            EndLocation = _reader.ReadInt64();
            int seriesCount = _reader.ReadInt32();
            if (seriesCount < 0 || EndLocation <= Location || EndTime < StartTime)
            {
                throw new InvalidDataException("No data log block at " + Location + ".");
            }
            for (int i = 0; i < seriesCount; i++)
            {
                int paramId = _reader.ReadInt32();
                long start = _reader.ReadInt64();
                long end = _reader.ReadInt64();
                if (start < Location || end < start || end > EndLocation || (end - start) % SampleSize != 0)
                {
                    throw new InvalidDataException("Damaged data log block at " + Location + ".");
                }
                _series[paramId] = new KeyValuePair<long, long>(start, end);
            }
            int eventCount = _reader.ReadInt32();
            if (eventCount < 0)
            {
                throw new InvalidDataException("Damaged data log block at " + Location + ".");
            }
            for (int i = 0; i < eventCount; i++)
            {
                var kind = (DataLogBuffer.Event)_reader.ReadInt32();
                _events.Add(new DataLogBuffer.EventInstance(kind, ReadTime()));
            }
        }

        private DateTime ReadTime()
        {
            long ticks = _reader.ReadInt64();
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            {
                throw new InvalidDataException("No data log block at " + _reader.BaseStream.Position + ".");
            }
            return new DateTime(ticks);
        }
    }
}
