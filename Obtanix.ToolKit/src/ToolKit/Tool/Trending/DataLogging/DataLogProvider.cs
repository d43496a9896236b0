using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The data logging of an open tool: it gives new trend charts their data log and watches the
    /// data logs of all the trend charts of the tool's online views, reporting where the tool
    /// logs to as a whole (the application's DataLoggingState, shown in the status bar): an
    /// error in any log, else a file any log writes, else memory, else nothing. One is made per
    /// open tool and disposed with it.
    /// </summary>
    public class DataLogProvider : IDisposable
    {
        private readonly ToolDocument _toolDocument;
        private readonly Action<DataLogBase.LoggingState> _loggingStateChanged;
        private readonly HashSet<DataLogBase> _dataLogs = new HashSet<DataLogBase>();
        private readonly List<OnlineView> _views = new List<OnlineView>();
        private bool _disposed;

        /// <summary>
        /// loggingStateChanged is told each change of the tool's state (it may be null).
        /// </summary>
        public DataLogProvider(ToolDocument toolDocument, Action<DataLogBase.LoggingState> loggingStateChanged)
        {
            _toolDocument = toolDocument ?? throw new ArgumentNullException(nameof(toolDocument));
            _loggingStateChanged = loggingStateChanged;
            _toolDocument.OnlineViewsChanged += OnlineViewsChanged;
            OnlineViewsChanged();
        }

        /// <summary>
        /// Where the tool's data logs log to, as a whole.
        /// </summary>
        public DataLogBase.LoggingState LoggingState { get; private set; } = DataLogBase.LoggingState.NotLogging;

        /// <summary>
        /// The data logs of the tool's trend charts, and those made here.
        /// </summary>
        public IEnumerable<DataLogBase> DataLogs => _dataLogs;

        /// <summary>
        /// A data log for a new trend chart of the tool, logging to memory or, once given a file
        /// name, to a file in the data log directory. Its state counts at once.
        /// </summary>
        public DataLogBase CreateDataLog()
        {
            var dataLog = new ToolKitDataLog(new DataLogBufferProvider(true));
            Watch(dataLog);
            return dataLog;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _toolDocument.OnlineViewsChanged -= OnlineViewsChanged;
            foreach (var view in _views)
            {
                view.SubGraphChanged -= ViewSubGraphChanged;
            }
            _views.Clear();
            foreach (var dataLog in _dataLogs)
            {
                dataLog.LoggingStateChanged -= DataLogStateChanged;
            }
            _dataLogs.Clear();
        }

        private void OnlineViewsChanged()
        {
            foreach (var view in _views)
            {
                view.SubGraphChanged -= ViewSubGraphChanged;
            }
            _views.Clear();
            _views.AddRange(_toolDocument.OnlineViews);
            foreach (var view in _views)
            {
                view.SubGraphChanged += ViewSubGraphChanged;
            }
            FindDataLogs();
        }

        private void ViewSubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            if (changeType != NodeChangeType.PropertyChanged)
            {
                FindDataLogs();
            }
        }

        /// <summary>
        /// Watches the data log of every trend chart of the online views.
        /// </summary>
        private void FindDataLogs()
        {
            foreach (var view in _views)
            {
                view.ForEachNodeInGraph<TrendChartDescriptor>(chart =>
                {
                    if (chart.DataLog != null)
                    {
                        Watch(chart.DataLog);
                    }
                    return true;
                });
            }
            UpdateLoggingState();
        }

        private void Watch(DataLogBase dataLog)
        {
            if (_dataLogs.Add(dataLog))
            {
                dataLog.LoggingStateChanged += DataLogStateChanged;
            }
        }

        private void DataLogStateChanged(DataLogBase.LoggingState state)
        {
            UpdateLoggingState();
        }

        private void UpdateLoggingState()
        {
            var states = _dataLogs.Select(dataLog => dataLog.State).ToList();
            var state = states.Contains(DataLogBase.LoggingState.Error) ? DataLogBase.LoggingState.Error
                : states.Contains(DataLogBase.LoggingState.ToFile) ? DataLogBase.LoggingState.ToFile
                : states.Contains(DataLogBase.LoggingState.InMemory) ? DataLogBase.LoggingState.InMemory
                : DataLogBase.LoggingState.NotLogging;
            if (state == LoggingState)
            {
                return;
            }
            LoggingState = state;
            _loggingStateChanged?.Invoke(state);
        }
    }
}
