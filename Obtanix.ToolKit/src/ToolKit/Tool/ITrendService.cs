using System;
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Adds parameters to a trend chart: the trend shown on the fly or one of the tool's trend
    /// charts, named by the chart.
    /// </summary>
    public interface ITrendService
    {
        event Action AvailableTrendChartsChanged;

        bool CanAddToTrend(IEnumerable<ToolParameterName> toolParameterNames);

        IEnumerable<string> GetAvailableTrendCharts();

        void AddToTrend(IEnumerable<TrendServicePlotInfo> plots, string trendChart = null);

        /// <summary>
        /// Shows the trend chart in a window of its own at the given screen position; with
        /// disposeDataLog the window takes over the chart's data log.
        /// </summary>
        void ShowInTearoffWindow(double leftWindowPosition, double topWindowPosition, TrendChartDescriptor trendChartDescriptor, bool disposeDataLog = false);
    }
}
