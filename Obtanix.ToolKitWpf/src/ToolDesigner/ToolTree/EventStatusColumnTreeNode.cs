/*
 * Shows one event status column as a tree node. The label comes from the column's header text and
 * the icon is fixed. A type description provider is registered on the column instance. Columns
 * cannot be copied, and no paste is accepted onto them.
 */
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class EventStatusColumnTreeNode : ToolGraphTreeNode
	{
		private readonly EventStatusColumn _eventStatusColumn;

		public EventStatusColumnTreeNode(ToolTreeFactory toolTreeFactory, EventStatusColumn eventStatusColumn, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, () => eventStatusColumn.HeaderText.ToString(), eventStatusColumn, "BellTreeXAML", parent, selectionService, userInteraction)
		{
			_eventStatusColumn = eventStatusColumn;

			// The provider is added for this column object only, not for its type.
			TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(null, null, 1), eventStatusColumn);
		}

		public override bool IsCopySupported => false;
		
		public override bool CanPaste(IToolGraphNode node) => false;
	}
}
