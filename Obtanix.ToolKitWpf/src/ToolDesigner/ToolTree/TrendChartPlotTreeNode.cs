/*
 * Shows one plot of a trend chart as a tree node. It is named by the plot's label, or by its tool
 * parameter name when the label is null. A PropertyChanged subscription taken in the constructor
 * and dropped in Dispose refreshes the name. The node neither copies nor accepts pasted nodes.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of one plot of a trend chart, named after its label.
    /// </summary>
    public class TrendChartPlotTreeNode : ToolGraphTreeNode
    {
        private readonly Plot _plot;

        public TrendChartPlotTreeNode(ToolTreeFactory toolTreeFactory, Plot plot, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => plot.Label?.ToString() ?? plot.ToolParameterName?.ToString(), plot, "TrendChartTreeXAML", parent, selectionService, userInteraction)
        {
            _plot = plot;
            _plot.PropertyChanged += PlotChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _plot.PropertyChanged -= PlotChanged;
        }

        public override bool IsCopySupported => false;

        public override bool CanPaste(IToolGraphNode node) => false;

        private void PlotChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Label change raises Name; other plot property changes leave the shown name as
            // it is.
            if (e.PropertyName == nameof(Plot.Label))
            {
                SignalPropertyChanged(nameof(Name));
            }
        }
    }
}
