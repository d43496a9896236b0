using System;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{

	/// <summary>
	/// Holds the columns of an event-status control so they can be ordered by themselves. The tree
	/// nodes follow the order of the data model.
	/// </summary>
	public class EventStatusChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
	{
		private readonly EventStatusControlDescriptor _eventStatusDescriptor;
		private readonly Type _childNodeType;
		private readonly ToolKitSelectionService _toolKitSelectionService;

		public EventStatusChildCollectionTreeNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType, ToolKitSelectionService selectionService)
			: base(eventStatusDescriptor, parent, nodeName, childNodeType)
		{
			_eventStatusDescriptor = eventStatusDescriptor;
			_childNodeType = childNodeType;
			_eventStatusDescriptor.ChildrenOrderChanged += EventStatusDescriptorChildrenOrderChanged;
			_toolKitSelectionService = selectionService;
		}

		public override void Dispose()
		{
			base.Dispose();
			_eventStatusDescriptor.ChildrenOrderChanged -= EventStatusDescriptorChildrenOrderChanged;
		}

		public override bool IsCreateNewSupported => false;

		public override bool IsDeleteSupported => false;

		protected override void OnSelectionChanged()
		{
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

		/// <summary>
		/// This node is the child node holder that holds the list of columns so that they can be ordered on thier own, 
		/// when the correspongind data model order changes, the order of the tree nodes will be updated.
		/// </summary>
		private void EventStatusDescriptorChildrenOrderChanged()
		{
			// Each tree node matched to a model child moves to the next index in turn. Model
			// children with no tree node are skipped, so the matched nodes are packed to the front
			// in model order.
			int i = 0;
			foreach (var child in _eventStatusDescriptor.Children)
			{
				// Assumes every child is a ToolGraphTreeNode; any other type throws when cast.
				var matchingTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(deviceTreeNode => ((ToolGraphTreeNode)deviceTreeNode).GraphNode == child);
				if (matchingTreeNode != null)
				{
					ChildNodes.Move(ChildNodes.IndexOf(matchingTreeNode), i);
					i++;
				}
			}
		}
	}
}
