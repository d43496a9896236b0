/*
 * Keeps a trend chart's "Plots" collection node in step with the chart. Its child nodes are
 * reordered whenever the chart reports a new plot order. A deleted plot is removed through the
 * chart as one grouped change. Selecting or deselecting the collection node is reported to the
 * selection service. The ChildrenOrderChanged subscription made in the constructor is dropped in
 * Dispose.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// The "Plots" collection of a trend chart. Plots are added by dropping parameters on the
    /// chart, so none is created here; the nodes follow the order of the chart's plots.
    /// </summary>
    public class TrendChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        private readonly TrendChartDescriptor _trendChartDescriptor;
        private readonly ToolKitSelectionService _toolKitSelectionService;

        public TrendChartChildCollectionTreeNode(TrendChartDescriptor trendChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService)
            : base(trendChartDescriptor, parent, nodeName, childNodeType)
        {
            _trendChartDescriptor = trendChartDescriptor;
            _toolKitSelectionService = selectionService;
            _trendChartDescriptor.ChildrenOrderChanged += TrendChartDescriptorChildrenOrderChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _trendChartDescriptor.ChildrenOrderChanged -= TrendChartDescriptorChildrenOrderChanged;
        }

        /// <summary>
        /// The menu offers no "add" here.
        /// </summary>
        public override bool IsCreateNewSupported => false;

        /// <summary>
        /// A plot leaves the chart with its log (when no other plot shows that parameter).
        /// </summary>
        public override void Delete(ToolTreeNode node)
        {
            if (node is ToolGraphTreeNode toolGraphTreeNode && toolGraphTreeNode.GraphNode is Plot plot)
            {
                // RemovePlot's changes are gathered between Begin and End into one operation named
                // "Remove plot".
                _trendChartDescriptor.BeginAggregatingChangeOperations("Remove plot");
                _trendChartDescriptor.RemovePlot(plot);
                _trendChartDescriptor.EndAggregatingChangeOperations();
                return;
            }
            // Nodes that are not plots fall back to the base collection's deletion.
            base.Delete(node);
        }

        private void TrendChartDescriptorChildrenOrderChanged()
        {
            // Nodes are packed to the front in plot order. With plots [B, A] and nodes [A, B], B
            // moves from 1 to 0, giving [B, A], and A stays at 1. A plot with no node is skipped
            // and does not advance the index.
            int visualIndex = 0;
            foreach (var plot in _trendChartDescriptor.Plots)
            {
                var childTreeNode = ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == plot);
                if (childTreeNode == null)
                {
                    continue;
                }
                ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), visualIndex);
                ++visualIndex;
            }
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            if (IsSelected)
            {
                // The collection node itself becomes the service's selection, mirroring the tree's
                // state both ways.
                _toolKitSelectionService.Select(this, null);
            }
            else
            {
                _toolKitSelectionService.Deselect(this);
            }
        }
    }
}
