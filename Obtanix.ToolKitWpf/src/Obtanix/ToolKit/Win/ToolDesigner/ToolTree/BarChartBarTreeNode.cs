/*
 * Gives each bar node's bar its own type description: a TypeDescriptorFactory provider is
 * registered for that bar instance only.
 */
using Obtanix.Drawing.TypeDescriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ToolTree;
using Obtanix.ToolKit.Tool.BarChart;
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
	public class BarChartBarTreeNode : Design.ToolTree.BarChartBarTreeNode
	{
		public BarChartBarTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, Bar bar, ToolTreeNode parent, ToolKitSelectionService selectionService,
			IUserInteraction userInteraction, IServiceProvider serviceProvider)
				: base(toolTreeFactory, barChartDescriptor, bar, parent, selectionService, userInteraction)
		{
			// Registered per instance, so other Bar objects keep their default descriptors.
			TypeDescriptor.AddProvider(new TypeDescriptorFactory(), bar);
		}
	}
}
