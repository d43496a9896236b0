using System.Windows;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The view model encapsulating a singular Y-axis on a plot.
    /// </summary>
    public class HiddenVerticalAxisViewModel : BaseVerticalAxisViewModel
    {
        private readonly Plot _plot;

        /// <summary>
        /// Only auto-ranges the plot's data; nothing is drawn, so several plots can share one
        /// surface with independent Y scaling.
        /// </summary>
        public HiddenVerticalAxisViewModel(Plot plot)
        {
            _plot = plot;
            DrawMajorBands = false;
            DrawMinorTicks = false;
            DrawLabels = false;
            DrawMajorTicks = false;
            DrawMajorGridLines = false;
            DrawMinorGridLines = false;
            // Series must use the same parameter name as their YAxisId to bind to this axis.
            Id = $"{plot.ToolParameterName}";
            // Adds 7.5% headroom above and below the data so the extreme points are not clipped.
            GrowBy = new DoubleRange(0.075, 0.075);
            AutoRange = AutoRange.Always;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Determines if a specific <see cref="HiddenVerticalAxisViewModel"/> is for a parameter.
        /// </summary>
        /// <param name="plot">The parameter to check against.</param>
        /// <returns>True if the axis is for the specific parameter. False, otherwise.</returns>
        public override bool IsForPlot(Plot plot)
        {
            // Uses Plot.Equals, so the match depends on how Plot defines equality.
            return plot.Equals(_plot);
        }
    }
}
