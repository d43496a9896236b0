/*
 * Shows a bar chart as a tree node whose children are child collection nodes, one holding bars and
 * one holding thresholds, per the comment below. Move and create-new availability depends on what
 * is selected. If the chart node itself is selected, the question goes to the parent. Otherwise
 * the answer comes from the selected items inside the child collections, which
 * SelectedChildCollectionTreeNodes gathers. The node also exposes the bar colour as a WPF Color.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class BarChartTreeNode : ToolGraphTreeNode
	{
		private readonly BarChartDescriptor _barChartDescriptor;

		public BarChartTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, new VisualAttributes(barChartDescriptor), barChartDescriptor, parent, selectionService, userInteraction)
		{
			_barChartDescriptor = barChartDescriptor;
		}

		protected override void GraphNodeChildrenOrderChanged()
		{
			// Don't respond the GraphNodeChildrenOrderChanged in the base class. 
			// The BarChart treenode doesn't have child collection treenodes, so refreshing won't work.
		}

		/// <summary>
		/// Copies the descriptor's BarColor channel by channel into a System.Windows.Media.Color,
		/// keeping alpha, for use by WPF bindings.
		/// </summary>
		public Color Color => Color.FromArgb(_barChartDescriptor.BarColor.A, _barChartDescriptor.BarColor.R, _barChartDescriptor.BarColor.G, _barChartDescriptor.BarColor.B);
		
		public override bool IsMoveDownSupported
		{
			get
			{
				// When the chart node itself is selected, the move concerns the chart among its
				// siblings, so the parent decides.
				if (IsSelected)
				{
					return Parent.IsMoveDownSupported;
				}

				// True only if no selected bar or threshold refuses to move down. With nothing
				// selected inside the collections, FirstOrDefault returns null and the result is
				// true.
				return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildDown(node.GraphNode)) == null;
			}
		}

		public override bool IsMoveUpSupported
		{
			get
			{
				if (IsSelected)
				{
					return Parent.IsMoveUpSupported;
				}

				return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildUp(node.GraphNode)) == null;
			}
		}

		public override bool IsCreateNewSupported
		{
			get
			{
				if (IsSelected)
				{
					return Parent.IsCreateNewSupported;
				}

				// Here the selected children are the collection nodes themselves, not the items
				// inside them.
				List<ToolTreeNode> selectedChildren = ChildNodes.Where(node => node.IsSelected).ToList();
				// Create-new is allowed only when at least one collection node is selected and
				// none of them holds bars. Every selected child is cast to
				// BarChartChildCollectionTreeNode, so children of another type would throw here.
				return selectedChildren.Count != 0 && selectedChildren
					   .FirstOrDefault(node => ((BarChartChildCollectionTreeNode)node).ChildNodeType == typeof(BarChartBarTreeNode)) == null;
			}
		}
		
		// This property returns the selected nodes from within all child collection treenodes (i.e. the bar and threshold collections) not the child collection treenodes
		private List<ToolGraphTreeNode> SelectedChildCollectionTreeNodes
		{
			get
			{
				// Builds a new list on every read, so callers get a snapshot of the current
				// selection.
				List<ToolGraphTreeNode> selectedChildren = new List<ToolGraphTreeNode>();

				foreach (ToolTreeNode childCollectionTreeNode in ChildNodes)
				{
					selectedChildren.AddRange(childCollectionTreeNode.ChildNodes.Where(node => node.IsSelected).Cast<ToolGraphTreeNode>());
				}
				
				return selectedChildren;
			}
		}
	}
}
