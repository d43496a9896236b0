/*
 * Copies a bar-chart child collection node's tree selection into the ToolKitSelectionService, so
 * other panels listening to that service see the node.
 */
using System;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ToolTree;
using Obtanix.ToolKit.Tool.BarChart;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
	public class BarChartChildCollectionTreeNode : Design.ToolTree.BarChartChildCollectionTreeNode
	{
		private readonly ToolKitSelectionService _toolKitSelectionService;

		public BarChartChildCollectionTreeNode(BarChartDescriptor barChartDescriptor, string nodeName, Type childNodeType, ToolTreeNode parent, ToolKitSelectionService selectionService)
				: base(barChartDescriptor, parent, nodeName, childNodeType)
		{
			_toolKitSelectionService = selectionService;
		}

		protected override void OnSelectionChanged()
		{
			// The base handler runs first; IsSelected is then read to choose Select or Deselect.
			base.OnSelectionChanged();

			if (IsSelected)
			{
				// The node itself is what gets selected, with null as the second argument.
				_toolKitSelectionService.Select(this, null);
			}
			else
			{
				_toolKitSelectionService.Deselect(this);
			}
		}
	}
}
