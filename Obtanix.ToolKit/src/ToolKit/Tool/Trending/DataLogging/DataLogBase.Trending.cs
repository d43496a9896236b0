using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The data log as a trend chart uses it: whether its devices are connected (any of its logs
    /// logging), clearing the samples, and the samples of its logs for an export.
    /// </summary>
    public abstract partial class DataLogBase
    {
        [NonSerialized]
        private Action<bool> _connectionStatusChanged;

        [NonSerialized]
        private bool _isConnected;

        /// <summary>
        /// Raised with true when the first of the logs starts logging (its device connected) and
        /// with false when the last one stops.
        /// </summary>
        public event Action<bool> ConnectionStatusChanged
        {
            add
            {
                if (_connectionStatusChanged == null)
                {
                    ChildAdded += LogAdded;
                    ChildRemoved += LogRemoved;
                    foreach (var log in _parameterValueLogs)
                    {
                        log.StateChanged += LogStateChanged;
                    }
                    _isConnected = IsAnyLogEnabled();
                }
                _connectionStatusChanged += value;
            }
            remove
            {
                _connectionStatusChanged -= value;
                if (_connectionStatusChanged == null)
                {
                    ChildAdded -= LogAdded;
                    ChildRemoved -= LogRemoved;
                    foreach (var log in _parameterValueLogs)
                    {
                        log.StateChanged -= LogStateChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Raised after <see cref="Clear"/> dropped the samples.
        /// </summary>
        [field: NonSerialized]
        public event Action DataLogCleared;

        /// <summary>
        /// True when the samples are held in memory, where the oldest give way to new ones once
        /// the buffer is full; false when they go to a file.
        /// </summary>
        public bool IsCircularBuffer => _dataLogBuffer != null ? _dataLogBuffer.FilePath == null : string.IsNullOrEmpty(_fileName);

        /// <summary>
        /// True when there are samples to export.
        /// </summary>
        public bool ExportAllowed => _dataLogBuffer != null && _parameterValueLogs.Count > 0;

        /// <summary>
        /// Providers of the samples of all the logs over the range, for an export; the charted
        /// providers are those a chart already has for some of them.
        /// </summary>
        public List<IParameterValueSampleProvider> GetAllParameterValueSampleProviders(DateTime startTime, TimeSpan duration, string dataLogSourceName,
            TimeSpan overlayShift, List<IParameterValueSampleProvider> chartedSampleProviders)
        {
            if (_dataLogBuffer == null)
            {
                return new List<IParameterValueSampleProvider>();
            }
            return _dataLogBuffer.GetParameterValueSampleProviders(startTime, duration, dataLogSourceName, overlayShift,
                _parameterValueLogs.Select(log => log.ToolParameterName).ToArray(),
                chartedSampleProviders ?? new List<IParameterValueSampleProvider>());
        }

        /// <summary>
        /// Drops the samples logged so far: a log that is logging goes on in a new buffer (a log
        /// file is started again).
        /// </summary>
        public void Clear()
        {
            bool wasLogging = _loggingEnabled;
            if (wasLogging)
            {
                StopLogging();
            }
            _dataLogBuffer?.Dispose();
            _dataLogBuffer = null;
            if (wasLogging)
            {
                StartLogging();
            }
            DataLogCleared?.Invoke();
            SignalPropertyChanged(nameof(LastUpdateTime));
        }

        private bool IsAnyLogEnabled()
        {
            return _parameterValueLogs.Any(log => log.State == ParameterValueLog.ParameterValueLogState.Enabled);
        }

        private void LogAdded(IToolGraphNode child)
        {
            if (child is ParameterValueLog log)
            {
                log.StateChanged += LogStateChanged;
                LogStateChanged(log.State);
            }
        }

        private void LogRemoved(IToolGraphNode child)
        {
            if (child is ParameterValueLog log)
            {
                log.StateChanged -= LogStateChanged;
                LogStateChanged(log.State);
            }
        }

        private void LogStateChanged(ParameterValueLog.ParameterValueLogState state)
        {
            bool isConnected = IsAnyLogEnabled();
            if (isConnected == _isConnected)
            {
                return;
            }
            _isConnected = isConnected;
            _connectionStatusChanged?.Invoke(isConnected);
        }
    }
}
