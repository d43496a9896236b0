using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of a trend chart; its plots are listed in the "Plots" collection beneath it.
    /// </summary>
    public class TrendChartTreeNode : ToolGraphTreeNode
    {
        public TrendChartTreeNode(ToolTreeFactory toolTreeFactory, TrendChartDescriptor trendChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => trendChartDescriptor.DisplayName, trendChartDescriptor, trendChartDescriptor.ImageResourceKey, parent, selectionService, userInteraction)
        {
        }

        /// <summary>
        /// The plots are ordered by the collection node, which follows the chart's children.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        public override bool IsMoveDownSupported => IsSelected ? Parent.IsMoveDownSupported : SelectedPlotTreeNodes.All(node => GraphNode.CanMoveChildDown(node.GraphNode));

        public override bool IsMoveUpSupported => IsSelected ? Parent.IsMoveUpSupported : SelectedPlotTreeNodes.All(node => GraphNode.CanMoveChildUp(node.GraphNode));

        public override bool IsCreateNewSupported => !IsSelected || Parent.IsCreateNewSupported;

        private List<ToolGraphTreeNode> SelectedPlotTreeNodes
        {
            get
            {
                return ChildNodes.SelectMany(collection => collection.ChildNodes).Where(node => node.IsSelected).Cast<ToolGraphTreeNode>().ToList();
            }
        }
    }
}
