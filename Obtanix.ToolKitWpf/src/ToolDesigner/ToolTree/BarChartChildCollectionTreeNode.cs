/*
 * A tree node for one kind of bar chart child, picked by ChildNodeType: bars, thresholds or
 * reference lines. It creates new thresholds or reference lines on the chart descriptor. It
 * reorders its child tree nodes whenever the chart reports a change in the order of its children.
 * It also passes its own tree selection on to the toolkit selection service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// One collection of a bar chart (its bars, thresholds or reference lines). A new threshold or
    /// reference line is made here; bars come from parameters dropped on the chart. The nodes
    /// follow the order of the chart's children of their kind.
    /// </summary>
    public class BarChartChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        private readonly BarChartDescriptor _barChartDescriptor;
        private readonly ToolKitSelectionService _toolKitSelectionService;

        public BarChartChildCollectionTreeNode(BarChartDescriptor barChartDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService)
            : base(barChartDescriptor, parent, nodeName, childNodeType)
        {
            _barChartDescriptor = barChartDescriptor;
            _toolKitSelectionService = selectionService;
            // Paired with the unsubscribe in Dispose, so a disposed node no longer reorders or
            // stays referenced by the descriptor.
            _barChartDescriptor.ChildrenOrderChanged += BarChartDescriptorChildrenOrderChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _barChartDescriptor.ChildrenOrderChanged -= BarChartDescriptorChildrenOrderChanged;
        }

        /// <summary>
        /// Bars can never be created here, whatever the base allows.
        /// </summary>
        public override bool IsCreateNewSupported => ChildNodeType != typeof(BarChartBarTreeNode) && base.IsCreateNewSupported;

        /// <summary>
        /// For the bar collection, this call does nothing.
        /// </summary>
        public override void CreateNewSubItem()
        {
            if (ChildNodeType == typeof(BarChartThresholdTreeNode))
            {
                _barChartDescriptor.AddChild(new Threshold());
            }
            else if (ChildNodeType == typeof(BarChartReferenceLineTreeNode))
            {
                _barChartDescriptor.AddChild(new ReferenceLine());
            }
        }

        /// <summary>
        /// Any child type other than bar or threshold falls through to reference lines.
        /// </summary>
        private IEnumerable<IToolGraphNode> ChildrenOfKind
        {
            get
            {
                if (ChildNodeType == typeof(BarChartBarTreeNode))
                {
                    return _barChartDescriptor.Children.OfType<Bar>();
                }
                if (ChildNodeType == typeof(BarChartThresholdTreeNode))
                {
                    return _barChartDescriptor.Children.OfType<Threshold>();
                }
                return _barChartDescriptor.Children.OfType<ReferenceLine>();
            }
        }

        private void BarChartDescriptorChildrenOrderChanged()
        {
            // Walks the chart's children of this kind in chart order and moves each matching tree
            // node to the next slot. For example, with chart children [bar b1, threshold t1, bar
            // b2], the bar collection sees b1 and b2 and moves their nodes to indices 0 and 1.
            int visualIndex = 0;
            foreach (var graphNode in ChildrenOfKind)
            {
                // Assumes every child tree node is a ToolGraphTreeNode, or the cast throws.
                var childTreeNode = ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == graphNode);
                // A graph node without a tree node is skipped and takes no slot, so the moved
                // nodes stay packed from index 0.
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
            // The base runs first. The selection service then follows the node's IsSelected,
            // selecting this node when it is selected and deselecting it otherwise.
            base.OnSelectionChanged();
            if (IsSelected)
            {
                _toolKitSelectionService.Select(this, null);
            }
            else
            {
                _toolKitSelectionService.Deselect(this);
            }
        }
    }
}
