using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.BinaryDataLog
{
    /// <summary>
    /// A data log kept in a binary file: the 16-byte <see cref="Header"/>, the blocks of samples
    /// one after another, the <see cref="BlockIndex"/> behind the last block, and behind the index
    /// the parameter info (the logged parameters by id). Samples gather in memory and go to the file
    /// as a block every <see cref="SamplesPerBlock"/> samples, when they are read, and on Dispose.
    /// An existing file opened without appending is read only.
    /// </summary>
    public class BinaryDataLogBuffer : DataLogBuffer
    {
        public const int SamplesPerBlock = 1000;

        private readonly FileStream _stream;
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;
        private readonly Header _header;
        private readonly BlockIndex _blockIndex;
        private readonly Dictionary<ToolParameterName, int> _parameterIds = new Dictionary<ToolParameterName, int>();
        private int _pendingSampleCount;

        public BinaryDataLogBuffer(string filePath, CancellationToken cancellationToken, Action<Exception> onStorageFailure, bool openAppend)
            : base(onStorageFailure)
        {
            FilePath = filePath;
            bool exists = File.Exists(filePath) && new FileInfo(filePath).Length > 0;
            bool readOnly = exists && !openAppend;
            _stream = readOnly
                ? new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            try
            {
                _reader = new BinaryReader(_stream);
                _writer = readOnly ? null : new BinaryWriter(_stream);
                if (!exists)
                {
                    _header = new Header(_writer);
                    _blockIndex = new BlockIndex(_reader, _header);
                    return;
                }

                _header = new Header(_writer, _reader);
                // A zero index location means the last flush did not finish: the blocks are found
                // by walking them.
                _blockIndex = _header.BlockIndexLocation == 0 ? BlockIndex.Recover(_reader, _header) : new BlockIndex(_reader, _header);
                cancellationToken.ThrowIfCancellationRequested();
                ReadParameterInfo();
                if (_blockIndex.HasBlocks)
                {
                    LastUpdateTime = _blockIndex.StopTime;
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is SerializationException || e is InvalidCastException)
            {
                _stream.Dispose();
                throw new PartialDataLogFileException();
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        public override string FilePath { get; }

        public override DateTime OriginalStartTime
        {
            get
            {
                lock (SyncRoot)
                {
                    return _blockIndex.HasBlocks ? _blockIndex.OriginalStartTime : OldestSampleTime;
                }
            }
        }

        public override IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            lock (SyncRoot)
            {
                Flush();
                var samples = new List<ParameterValueSample>();
                int paramId;
                if (_parameterIds.TryGetValue(toolParameterName, out paramId))
                {
                    _blockIndex.ForEachSample(DateTime.MinValue, DateTime.MaxValue, paramId, samples.Add);
                }
                samples.AddRange(base.GetAllSamples(toolParameterName));
                return samples;
            }
        }

        /// <summary>
        /// Without plot names, every logged parameter is exported. A charted provider of the same
        /// parameter gives the label and units; parameters with no sample in range are left out.
        /// </summary>
        public override List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, TimeSpan duration, string dataLogSourceName, TimeSpan overlayShift,
            ToolParameterName[] plotNames, List<IParameterValueSampleProvider> chartedSampleProviders)
        {
            lock (SyncRoot)
            {
                Flush();
                var logged = DataLogParameterDescriptors.ToDictionary(descriptor => descriptor.Name);
                var parameters = new Dictionary<DataLogParameterDescriptor, int>();
                foreach (var name in plotNames ?? logged.Keys.ToArray())
                {
                    int paramId;
                    IDataLogParameterDescriptor loggedDescriptor;
                    if (!_parameterIds.TryGetValue(name, out paramId) || !logged.TryGetValue(name, out loggedDescriptor))
                    {
                        continue;
                    }
                    var charted = chartedSampleProviders?.Select(provider => provider.DataLogParameterDescriptor)
                        .FirstOrDefault(descriptor => descriptor != null && Equals(descriptor.Name, name));
                    parameters.Add(new DataLogParameterDescriptor(name, loggedDescriptor.Descriptor, charted?.Label ?? loggedDescriptor.Label,
                        charted?.Units ?? loggedDescriptor.Units, charted?.ValueDataType), paramId);
                }

                return _blockIndex.GetExportingParameterValueSampleProviders(startTime, duration, parameters, dataLogSourceName, overlayShift)
                    .Where(provider => provider.DataLogParameterDescriptor != null)
                    .ToList();
            }
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            if (_writer == null)
            {
                throw new NotSupportedException("The data log " + FilePath + " is open for reading only.");
            }
            if (++_pendingSampleCount >= SamplesPerBlock)
            {
                lock (SyncRoot)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Writes what is held in memory as a new block, then the index and the parameter info.
        /// </summary>
        private void Flush()
        {
            if (_writer == null)
            {
                return;
            }
            List<EventInstance> events;
            var taken = TakeSamples(out events);
            _pendingSampleCount = 0;
            var series = new Dictionary<int, List<ParameterValueSample>>();
            foreach (var pair in taken.Where(pair => pair.Value.Count > 0))
            {
                series.Add(GetParameterId(pair.Key), pair.Value);
            }
            if (series.Count == 0 && events.Count == 0 && _header.ParameterInfoLocation != 0)
            {
                return;
            }

            long location = _blockIndex.HasBlocks ? _blockIndex.LastBlock.EndLocation : Header.Size;
            // Until the index is written again, the header tells that it is not valid.
            _header.BlockIndexLocation = 0;
            if (series.Count > 0 || events.Count > 0)
            {
                _blockIndex.Add(_writer, location, series, events);
            }
            _blockIndex.Write(_writer, _header);
            // The parameter info follows the index directly: the index is read up to it.
            WriteParameterInfo(_stream.Position);
        }

        private int GetParameterId(ToolParameterName name)
        {
            int paramId;
            if (!_parameterIds.TryGetValue(name, out paramId))
            {
                paramId = _parameterIds.Count;
                _parameterIds.Add(name, paramId);
            }
            return paramId;
        }

        private void WriteParameterInfo(long location)
        {
            var info = new Dictionary<int, LoggedParameterDescriptor>();
            foreach (var descriptor in DataLogParameterDescriptors.Cast<LoggedParameterDescriptor>())
            {
                info[GetParameterId(descriptor.Name)] = descriptor;
            }
            _stream.Position = location;
            new BinaryFormatter().Serialize(_stream, info);
            long end = _stream.Position;
            _header.ParameterInfoLocation = location;
            _stream.SetLength(end);
            _stream.Flush();
        }

        private void ReadParameterInfo()
        {
            if (_header.ParameterInfoLocation <= 0 || _header.ParameterInfoLocation >= _stream.Length)
            {
                throw new InvalidDataException("The data log has no parameter info.");
            }
            _stream.Position = _header.ParameterInfoLocation;
            var info = (Dictionary<int, LoggedParameterDescriptor>)new BinaryFormatter().Deserialize(_stream);
            foreach (var entry in info)
            {
                _parameterIds[entry.Value.Name] = entry.Key;
                Add(entry.Value.Name, entry.Value.Descriptor);
            }
        }

        /// <summary>
        /// Writes what is still in memory and closes the file.
        /// </summary>
        public override void Dispose()
        {
            lock (SyncRoot)
            {
                if (_writer != null && _stream.CanWrite)
                {
                    Flush();
                }
                _stream.Dispose();
            }
        }
    }
}
