using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The trend chart set-ups of the tool's user: those saved under a name (in the user options),
    /// and, for each trend chart of the tool (its original descriptor), the set-up it was last shown
    /// with and the configuration last chosen for it, which the other views of the same chart (a
    /// torn-off window, a trend on the fly) follow.
    /// </summary>
    public partial class TrendChartConfigurations
    {
        private readonly Dictionary<TrendChartDescriptor, TrendChartDescriptor> _lastUsedEmbeddedDescriptors = new Dictionary<TrendChartDescriptor, TrendChartDescriptor>();
        private readonly Dictionary<TrendChartDescriptor, TrendChartConfiguration> _lastUsedConfigurations = new Dictionary<TrendChartDescriptor, TrendChartConfiguration>();

        /// <summary>
        /// Raised with the chart's original descriptor and the set-up it is now shown with.
        /// </summary>
        public event Action<TrendChartDescriptor, TrendChartDescriptor> LastUsedEmbeddedDescriptorUpdated;

        /// <summary>
        /// Raised with the chart's original descriptor and the configuration now chosen for it.
        /// </summary>
        public event Action<TrendChartDescriptor, TrendChartConfiguration> LastUsedConfigurationUpdated;

        /// <summary>
        /// The saved configurations offered to a chart: those saved from trends on the fly to a
        /// trend on the fly, the others to the other charts.
        /// </summary>
        public List<TrendChartConfiguration> GetSavedConfigurations(bool isTrendOnTheFly, TrendChartDescriptor trendChartDescriptor = null)
        {
            return _options.TrendChartConfigurations.Where(configuration => configuration.IsTrendOnTheFlyConfiguration == isTrendOnTheFly).ToList();
        }

        public TrendChartConfiguration GetSavedConfiguration(string configurationName)
        {
            return _options.TrendChartConfigurations.FirstOrDefault(configuration => configuration.ConfigurationName == configurationName);
        }

        public bool SavedExists(string configurationName)
        {
            return GetSavedConfiguration(configurationName) != null;
        }

        public void AddConfiguration(TrendChartConfiguration configuration)
        {
            _options.TrendChartConfigurations.Add(configuration);
            _options.NotifyChanges();
        }

        /// <summary>
        /// Marks the saved configurations as changed, so the user options are written with the tool.
        /// </summary>
        public void SaveConfigurations()
        {
            _options.NotifyChanges();
        }

        /// <summary>
        /// Deletes a saved configuration; the charts it was last chosen for keep their set-up but no
        /// longer name it.
        /// </summary>
        public void DeleteConfiguration(TrendChartConfiguration configuration)
        {
            if (!_options.TrendChartConfigurations.Remove(configuration))
            {
                return;
            }
            foreach (var original in _lastUsedConfigurations.Where(pair => pair.Value == configuration).Select(pair => pair.Key).ToList())
            {
                _lastUsedConfigurations.Remove(original);
            }
            _options.NotifyChanges();
        }

        public void UpdateLastUsedConfiguration(TrendChartDescriptor originalDescriptor, TrendChartConfiguration configuration)
        {
            _lastUsedConfigurations[originalDescriptor] = configuration;
            LastUsedConfigurationUpdated?.Invoke(originalDescriptor, configuration);
        }

        public TrendChartConfiguration GetLastUsedConfiguration(TrendChartDescriptor originalDescriptor)
        {
            TrendChartConfiguration configuration;
            return _lastUsedConfigurations.TryGetValue(originalDescriptor, out configuration) && _options.TrendChartConfigurations.Contains(configuration)
                ? configuration
                : null;
        }

        public void UpdateLastUsedEmbeddedDescriptor(TrendChartDescriptor originalDescriptor, TrendChartDescriptor descriptor)
        {
            _lastUsedEmbeddedDescriptors[originalDescriptor] = descriptor;
            LastUsedEmbeddedDescriptorUpdated?.Invoke(originalDescriptor, descriptor);
        }

        public TrendChartDescriptor GetLastUsedEmbeddedDescriptor(TrendChartDescriptor originalDescriptor)
        {
            TrendChartDescriptor descriptor;
            return _lastUsedEmbeddedDescriptors.TryGetValue(originalDescriptor, out descriptor) ? descriptor : null;
        }

        /// <summary>
        /// A plot added to one view of a chart (e.g. a trend on the fly) is added to the set-up
        /// the chart was last shown with too, so its other views show it.
        /// </summary>
        public void PlotAdded(TrendChartDescriptor originalDescriptor, Plot plot)
        {
            var lastUsed = GetLastUsedEmbeddedDescriptor(originalDescriptor);
            if (lastUsed == null || lastUsed.IsParentOf(plot) || lastUsed.Plots.Any(existing => Equals(existing.ToolParameterName, plot.ToolParameterName)))
            {
                return;
            }
            var log = lastUsed.DataLog.ParameterValueLogs.Contains(plot.ParameterValueLog)
                ? plot.ParameterValueLog
                : lastUsed.DataLog.AddParameterValueLog(plot.ToolParameterName, plot.Label, plot.Units, plot.ParameterValueLog.ParameterDescriptor, plot.Enumeration);
            lastUsed.AddPlot(new Plot(plot.Color, log, plot.StartTime, plot.NumberFormat, plot.LinearInterpolate, plot.ShowSamples, plot.ScalePosition)
            {
                AutoScale = plot.AutoScale,
                ScaleLow = plot.ScaleLow,
                ScaleHigh = plot.ScaleHigh,
                BoldLineThickness = plot.BoldLineThickness
            });
        }

        /// <summary>
        /// A plot removed from one view of a chart leaves the set-up the chart was last shown with too.
        /// </summary>
        public void PlotRemoved(TrendChartDescriptor originalDescriptor, Plot plot)
        {
            var lastUsed = GetLastUsedEmbeddedDescriptor(originalDescriptor);
            var match = lastUsed?.Plots.FirstOrDefault(existing => existing != plot && Equals(existing.ToolParameterName, plot.ToolParameterName));
            if (match != null)
            {
                lastUsed.RemovePlot(match);
            }
        }
    }
}
