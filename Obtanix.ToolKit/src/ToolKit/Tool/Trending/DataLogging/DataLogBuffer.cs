using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The samples of the logged parameters, one time-ordered series per parameter, plus the events
    /// (such as a security lockout) that explain gaps. Each stored sample is handed to the
    /// parameter's listeners and to the storage of the derived buffer (SampleAdded).
    /// </summary>
    public abstract class DataLogBuffer : IDisposable
    {
        #region Events

        public enum Event
        {
            SecurityLockout
        }

        /// <summary>
        /// An event of the log and when it happened.
        /// </summary>
        public class EventInstance
        {
            public EventInstance(Event loggedEvent, DateTime time)
            {
                LoggedEvent = loggedEvent;
                Time = time;
            }

            public Event LoggedEvent { get; }

            public DateTime Time { get; }
        }

        #endregion

        /// <summary>
        /// The date that data without date stamps (times in seconds from the start) is placed on.
        /// </summary>
        public static readonly DateTime DataLogMinDate = new DateTime(1900, 1, 1);

        private readonly object _lock = new object();
        private readonly Action<Exception> _onStorageFailure;
        private readonly Dictionary<ToolParameterName, LoggedParameterDescriptor> _descriptors = new Dictionary<ToolParameterName, LoggedParameterDescriptor>();
        private readonly Dictionary<ToolParameterName, List<ParameterValueSample>> _samples = new Dictionary<ToolParameterName, List<ParameterValueSample>>();
        private readonly Dictionary<ToolParameterName, Action<ParameterValueSample>> _listeners = new Dictionary<ToolParameterName, Action<ParameterValueSample>>();
        private readonly List<EventInstance> _events = new List<EventInstance>();

        /// <param name="onStorageFailure">Told when storing a sample fails; without it the failure is thrown.</param>
        protected DataLogBuffer(Action<Exception> onStorageFailure)
        {
            _onStorageFailure = onStorageFailure;
            LastUpdateTime = DataLogMinDate;
        }

        /// <summary>
        /// The lock that guards the series; a derived buffer guards its storage with it too.
        /// </summary>
        protected object SyncRoot => _lock;

        /// <summary>
        /// When set, each series keeps only its newest samples up to this count.
        /// </summary>
        public int? MaxSampleCount { get; set; }

        /// <summary>
        /// The time of the newest sample stored.
        /// </summary>
        public DateTime LastUpdateTime { get; protected set; }

        /// <summary>
        /// The time of the oldest sample still held in memory; LastUpdateTime when none is.
        /// </summary>
        public DateTime OldestSampleTime
        {
            get
            {
                lock (_lock)
                {
                    var firstTimes = _samples.Values.Where(series => series.Count > 0).Select(series => series[0].Time).ToList();
                    return firstTimes.Count == 0 ? LastUpdateTime : firstTimes.Min();
                }
            }
        }

        /// <summary>
        /// When logging began.
        /// </summary>
        public abstract DateTime OriginalStartTime { get; }

        /// <summary>
        /// The file behind the log, or null for a log held in memory.
        /// </summary>
        public virtual string FilePath => null;

        public virtual bool IsDateTimeStampedData => true;

        public virtual IEnumerable<IDataLogParameterDescriptor> DataLogParameterDescriptors
        {
            get
            {
                lock (_lock)
                {
                    return _descriptors.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Starts a series for the parameter, or gives a series started without a descriptor its
        /// descriptor.
        /// </summary>
        public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor)
        {
            lock (_lock)
            {
                LoggedParameterDescriptor existing;
                if (!_descriptors.TryGetValue(toolParameterName, out existing) || (existing.Descriptor == null && descriptor != null))
                {
                    _descriptors[toolParameterName] = new LoggedParameterDescriptor(toolParameterName, descriptor);
                }
                if (!_samples.ContainsKey(toolParameterName))
                {
                    _samples.Add(toolParameterName, new List<ParameterValueSample>());
                }
            }
        }

        public void AddValueLoggedListener(ToolParameterName toolParameterName, Action<ParameterValueSample> listener)
        {
            lock (_lock)
            {
                Action<ParameterValueSample> listeners;
                _listeners.TryGetValue(toolParameterName, out listeners);
                _listeners[toolParameterName] = listeners + listener;
            }
        }

        public void RemoveValueLoggedListener(ToolParameterName toolParameterName, Action<ParameterValueSample> listener)
        {
            lock (_lock)
            {
                Action<ParameterValueSample> listeners;
                if (_listeners.TryGetValue(toolParameterName, out listeners))
                {
                    _listeners[toolParameterName] = listeners - listener;
                }
            }
        }

        /// <summary>
        /// Appends the sample to the parameter's series (starting one if needed) and tells the
        /// parameter's listeners.
        /// </summary>
        public void StoreValue(ToolParameterName toolParameterName, ParameterValueSample sample)
        {
            Action<ParameterValueSample> listeners;
            lock (_lock)
            {
                List<ParameterValueSample> series;
                if (!_samples.TryGetValue(toolParameterName, out series))
                {
                    Add(toolParameterName, null);
                    series = _samples[toolParameterName];
                }
                series.Add(sample);
                if (MaxSampleCount.HasValue && series.Count > MaxSampleCount.Value)
                {
                    series.RemoveRange(0, series.Count - MaxSampleCount.Value);
                }
                if (sample.Time > LastUpdateTime)
                {
                    LastUpdateTime = sample.Time;
                }
                try
                {
                    SampleAdded(series);
                }
                catch (IOException e) when (_onStorageFailure != null)
                {
                    _onStorageFailure(e);
                }
                _listeners.TryGetValue(toolParameterName, out listeners);
            }
            listeners?.Invoke(sample);
        }

        public void LogEvent(EventInstance eventInstance)
        {
            lock (_lock)
            {
                _events.Add(eventInstance);
            }
        }

        /// <summary>
        /// The parameter's samples held in memory, oldest first.
        /// </summary>
        public virtual IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            lock (_lock)
            {
                List<ParameterValueSample> series;
                return _samples.TryGetValue(toolParameterName, out series) ? series.ToList() : new List<ParameterValueSample>();
            }
        }

        /// <summary>
        /// Providers for the export of the named parameters over the range; the charted providers
        /// are those the chart already has for them.
        /// </summary>
        public abstract List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, TimeSpan duration, string dataLogSourceName,
            TimeSpan overlayShift, ToolParameterName[] plotNames, List<IParameterValueSampleProvider> chartedSampleProviders);

        /// <summary>
        /// Called with the series a sample was just added to.
        /// </summary>
        protected abstract void SampleAdded(List<ParameterValueSample> parameterValueSamples);

        /// <summary>
        /// Takes the samples and events held in memory, leaving the series empty; for a buffer
        /// that moves them to its storage.
        /// </summary>
        protected Dictionary<ToolParameterName, List<ParameterValueSample>> TakeSamples(out List<EventInstance> events)
        {
            lock (_lock)
            {
                var taken = _samples.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                foreach (var series in _samples.Values)
                {
                    series.Clear();
                }
                events = _events.ToList();
                _events.Clear();
                return taken;
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
