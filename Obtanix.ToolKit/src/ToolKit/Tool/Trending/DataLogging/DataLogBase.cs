using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitCore.Tool.Serialization.Json.Converters;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// A data log: the parameter value logs of the parameters it records and the buffer the
    /// samples go to. While logging is enabled the logs are registered as parameter document
    /// users, so each value a device reports is stored; the buffer comes from the buffer provider,
    /// in memory or in the file named by <see cref="FileName"/>.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class DataLogBase : Node
    {
        /// <summary>
        /// Where the samples go while logging.
        /// </summary>
        public enum LoggingState
        {
            NotLogging,
            InMemory,
            ToFile,
            Error,

            /// <summary>
            /// The names the trend chart gives the same states.
            /// </summary>
            OnTheFly = InMemory,
            Complete = ToFile,
            DiskError = Error
        }

        [JsonProperty("ParameterValueLogs")]
        [JsonConverter(typeof(ParameterValueLogCollectionJsonConverter))]
        private ParameterValueLogCollection _parameterValueLogs;

        [JsonProperty("DataLogBufferProvider")]
        private DataLogBufferProvider _dataLogBufferProvider;

        [JsonProperty("FileName")]
        private string _fileName;

        [JsonProperty("MaxSampleCount")]
        private int? _maxSampleCount;

        [NonSerialized]
        private DataLogBuffer _dataLogBuffer;

        [NonSerialized]
        private LoggingState _state = LoggingState.NotLogging;

        [NonSerialized]
        private ParameterDocumentUserRegistry _registry;

        [NonSerialized]
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        [NonSerialized]
        private bool _loggingEnabled;

        [field: NonSerialized]
        public event Action<LoggingState> LoggingStateChanged;

        protected DataLogBase(DataLogBufferProvider dataLogBufferProvider)
        {
            _dataLogBufferProvider = dataLogBufferProvider ?? new DataLogBufferProvider(true);
            _parameterValueLogs = new ParameterValueLogCollection(this);
        }

        protected DataLogBase()
        {
        }

        protected DataLogBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _dataLogBufferProvider = info.Get<DataLogBufferProvider>("_dataLogBufferProvider");
            _fileName = info.GetString("_fileName");
            if (info.Exists("_maxSampleCount"))
            {
                _maxSampleCount = info.Get<int?>("_maxSampleCount");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_dataLogBufferProvider", _dataLogBufferProvider);
            info.AddValue("_fileName", _fileName);
            info.AddValue("_maxSampleCount", _maxSampleCount);
        }

        /// <summary>
        /// The binary form keeps the logs only as children; they are collected again here.
        /// </summary>
        [OnDeserialized]
        private void DataLogDeserialized(StreamingContext context)
        {
            if (_parameterValueLogs == null)
            {
                _parameterValueLogs = new ParameterValueLogCollection(this);
                foreach (var log in Children.OfType<ParameterValueLog>())
                {
                    _parameterValueLogs.Add(log);
                }
            }
            if (_dataLogBufferProvider == null)
            {
                _dataLogBufferProvider = new DataLogBufferProvider(true);
            }
        }

        public ParameterValueLogCollection ParameterValueLogs => _parameterValueLogs;

        public DataLogBufferProvider DataLogBufferProvider => _dataLogBufferProvider;

        /// <summary>
        /// The file the samples are written to while logging; none keeps them in memory. A change
        /// takes effect the next time logging starts.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                SignalPropertyChanged(nameof(FileName));
            }
        }

        /// <summary>
        /// How many samples per parameter a log in memory keeps; none keeps all.
        /// </summary>
        public int? MaxSampleCount
        {
            get { return _maxSampleCount; }
            set
            {
                _maxSampleCount = value;
                if (_dataLogBuffer != null)
                {
                    _dataLogBuffer.MaxSampleCount = value;
                }
                SignalPropertyChanged(nameof(MaxSampleCount));
            }
        }

        /// <summary>
        /// The buffer the samples are stored in; null until logging first started.
        /// </summary>
        public DataLogBuffer DataLogBuffer => _dataLogBuffer;

        public LoggingState State => _state;

        public virtual DateTime OriginalStartTime => _dataLogBuffer?.OriginalStartTime ?? DataLogBuffer.DataLogMinDate;

        public virtual DateTime LastUpdateTime => _dataLogBuffer?.LastUpdateTime ?? DataLogBuffer.DataLogMinDate;

        public bool IsDateTimeStampedData => _dataLogBuffer?.IsDateTimeStampedData ?? true;

        /// <summary>
        /// Gives the logs the registry through which they get the devices' parameters; logging,
        /// once enabled, registers them there. While logging, the logs move to the new registry
        /// and the samples logged so far stay.
        /// </summary>
        public void Activate(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            if (ReferenceEquals(registry, _registry))
            {
                _pollingGroupProvider = pollingGroupProvider;
                return;
            }
            if (_loggingEnabled)
            {
                UnregisterLogs();
            }
            _registry = registry;
            _pollingGroupProvider = pollingGroupProvider;
            if (_loggingEnabled && _registry != null)
            {
                foreach (var log in _parameterValueLogs)
                {
                    log.Register(_registry, _pollingGroupProvider);
                }
            }
        }

        /// <summary>
        /// Starting opens the buffer (a file when <see cref="FileName"/> names one, else memory)
        /// and registers every log; stopping unregisters them, ending each series with a gap.
        /// The samples stay in the buffer.
        /// </summary>
        public virtual bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            set
            {
                if (value == _loggingEnabled)
                {
                    return;
                }
                if (value)
                {
                    StartLogging();
                }
                else
                {
                    StopLogging();
                }
            }
        }

        /// <summary>
        /// Adds a log for the parameter, or gives the one it already has; a log added while
        /// logging starts logging at once.
        /// </summary>
        public ParameterValueLog AddParameterValueLog(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, ParameterDescriptor parameterDescriptor,
            LocalizedEnumeration enumeration)
        {
            var existing = _parameterValueLogs[toolParameterName];
            if (existing != null)
            {
                return existing;
            }
            var log = new ParameterValueLog(toolParameterName, label, units ?? new LocalizedString(parameterDescriptor?.Units ?? string.Empty), parameterDescriptor,
                enumeration ?? LocalizedEnumeration.NullLocalizedEnumeration);
            _parameterValueLogs.Add(log);
            if (_dataLogBuffer != null)
            {
                log.SetDataLogBuffer(_dataLogBuffer);
            }
            if (_loggingEnabled && _registry != null)
            {
                log.Register(_registry, _pollingGroupProvider);
            }
            SignalPropertyChanged(nameof(ParameterValueLogs));
            return log;
        }

        /// <summary>
        /// The units are those of the parameter.
        /// </summary>
        public ParameterValueLog AddParameterValueLog(LocalizedString label, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, LocalizedEnumeration enumeration)
        {
            return AddParameterValueLog(toolParameterName, label, new LocalizedString(parameterDescriptor?.Units ?? string.Empty), parameterDescriptor, enumeration);
        }

        public void RemoveParameterValueLog(ParameterValueLog parameterValueLog)
        {
            if (!_parameterValueLogs.Contains(parameterValueLog))
            {
                return;
            }
            if (_loggingEnabled && _registry != null && _registry.IsRegistered(parameterValueLog))
            {
                parameterValueLog.Unregister(_registry);
            }
            _parameterValueLogs.Remove(parameterValueLog);
            SignalPropertyChanged(nameof(ParameterValueLogs));
        }

        /// <summary>
        /// The samples of a parameter held in memory, oldest first.
        /// </summary>
        public virtual IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            return _dataLogBuffer?.GetAllSamples(toolParameterName) ?? Enumerable.Empty<ParameterValueSample>();
        }

        /// <summary>
        /// Takes a buffer that holds samples already (a log file opened for reading): each of its
        /// parameters gets a log reading from it.
        /// </summary>
        protected void UseDataLogBuffer(DataLogBuffer buffer)
        {
            _dataLogBuffer?.Dispose();
            _dataLogBuffer = buffer;
            foreach (var descriptor in buffer.DataLogParameterDescriptors)
            {
                AddParameterValueLog(descriptor.Name, new LocalizedString(descriptor.Label), new LocalizedString(descriptor.Units ?? string.Empty), descriptor.Descriptor,
                    LocalizedEnumeration.Get(descriptor.Descriptor));
            }
            foreach (var log in _parameterValueLogs)
            {
                log.SetDataLogBuffer(buffer);
            }
        }

        public override void Dispose()
        {
            LoggingEnabled = false;
            _dataLogBuffer?.Dispose();
            _dataLogBuffer = null;
            base.Dispose();
        }

        private void StartLogging()
        {
            _dataLogBufferProvider.FileNameProvider = () => _fileName;
            try
            {
                _dataLogBuffer?.Dispose();
                _dataLogBuffer = _dataLogBufferProvider.CreateDataLogBuffer(false, true, CancellationToken.None, StorageFailed, _maxSampleCount);
            }
            catch (Exception)
            {
                SetState(LoggingState.Error);
                throw;
            }
            foreach (var log in _parameterValueLogs)
            {
                log.SetDataLogBuffer(_dataLogBuffer);
                if (_registry != null)
                {
                    log.Register(_registry, _pollingGroupProvider);
                }
            }
            _loggingEnabled = true;
            SetState(_dataLogBuffer.FilePath != null ? LoggingState.ToFile : LoggingState.InMemory);
        }

        private void StopLogging()
        {
            _loggingEnabled = false;
            UnregisterLogs();
            SetState(LoggingState.NotLogging);
        }

        private void UnregisterLogs()
        {
            if (_registry != null)
            {
                foreach (var log in _parameterValueLogs.Where(log => _registry.IsRegistered(log)))
                {
                    log.Unregister(_registry);
                }
            }
        }

        private void StorageFailed(Exception exception)
        {
            SetState(LoggingState.Error);
        }

        private void SetState(LoggingState state)
        {
            if (_state == state)
            {
                return;
            }
            _state = state;
            LoggingStateChanged?.Invoke(state);
            SignalPropertyChanged(nameof(State));
        }
    }
}
