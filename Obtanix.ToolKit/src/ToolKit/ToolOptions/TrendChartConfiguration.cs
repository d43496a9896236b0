using System.Linq;
using Newtonsoft.Json;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// A trend chart set-up the user saved under a name (its plots, time span, sample rate, storage
    /// and legend), kept in the tool's user options; one saved from a trend on the fly is offered
    /// to trends on the fly only.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TrendChartConfiguration
    {
        public TrendChartConfiguration(string configurationName, bool isTrendOnTheFlyConfiguration, TrendChartDescriptor trendChartDescriptor)
        {
            ConfigurationName = configurationName;
            IsTrendOnTheFlyConfiguration = isTrendOnTheFlyConfiguration;
            TrendChartDescriptor = trendChartDescriptor;
        }

        [JsonConstructor]
        protected TrendChartConfiguration()
        {
        }

        [JsonProperty("ConfigurationName")]
        public string ConfigurationName { get; set; }

        [JsonProperty("IsTrendOnTheFlyConfiguration")]
        public bool IsTrendOnTheFlyConfiguration { get; set; }

        [JsonProperty("TrendChartDescriptor")]
        public TrendChartDescriptor TrendChartDescriptor { get; set; }

        /// <summary>
        /// True when the chart differs from the configuration in anything the configuration keeps:
        /// the time span, sample rate, capacity, storage file, legend height, or the plots (which,
        /// in which order, and how each is drawn).
        /// </summary>
        public bool HasConfigurationChanges(TrendChartDescriptor trendChartDescriptor)
        {
            var saved = TrendChartDescriptor;
            if (saved == null || trendChartDescriptor == null)
            {
                return !ReferenceEquals(saved, trendChartDescriptor);
            }
            if (saved.TimeSpan != trendChartDescriptor.TimeSpan
                || saved.SampleRate != trendChartDescriptor.SampleRate
                || saved.Capacity != trendChartDescriptor.Capacity
                || saved.LegendHeight != trendChartDescriptor.LegendHeight
                || !string.Equals(saved.FileName ?? string.Empty, trendChartDescriptor.FileName ?? string.Empty))
            {
                return true;
            }
            var savedPlots = saved.Plots;
            var plots = trendChartDescriptor.Plots;
            return savedPlots.Count != plots.Count || savedPlots.Zip(plots, (savedPlot, plot) => !SamePlot(savedPlot, plot)).Any(differs => differs);
        }

        public override string ToString()
        {
            return ConfigurationName;
        }

        private static bool SamePlot(Plot saved, Plot plot)
        {
            return Equals(saved.ToolParameterName, plot.ToolParameterName)
                && Equals(saved.Color, plot.Color)
                && saved.AutoScale == plot.AutoScale
                && saved.ScaleLow == plot.ScaleLow
                && saved.ScaleHigh == plot.ScaleHigh
                && saved.LinearInterpolate == plot.LinearInterpolate
                && saved.ShowSamples == plot.ShowSamples
                && saved.BoldLineThickness == plot.BoldLineThickness
                && saved.ScalePosition == plot.ScalePosition
                && saved.LabelOrientation == plot.LabelOrientation
                && Equals(saved.NumberFormat.ToString(), plot.NumberFormat.ToString())
                && Equals(saved.Label?.ToString(), plot.Label?.ToString())
                && Equals(saved.Units?.ToString(), plot.Units?.ToString());
        }
    }
}
