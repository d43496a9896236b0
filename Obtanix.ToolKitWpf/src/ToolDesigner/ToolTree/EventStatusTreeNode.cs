using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	/// <summary>
	/// Tree node for an event-status control. Its collection children are built by outside event
	/// handlers, not by PopulateChildNodes.
	/// </summary>
	public class EventStatusTreeNode : ToolGraphTreeNode
	{
		private readonly EventStatusControlDescriptor _eventStatusDescriptor;
	
		public EventStatusTreeNode(ToolTreeFactory toolTreeFactory, EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, new VisualAttributes(eventStatusDescriptor), eventStatusDescriptor, parent, selectionService, userInteraction)
		{
			_eventStatusDescriptor = eventStatusDescriptor;
		}
		
		protected override void GraphNodeChildrenOrderChanged()
		{
			// Don't respond the GraphNodeChildrenOrderChanged in the base class. 
			// The EventStatus treenode doesn't have child collection treenodes, so refreshing won't work.
		}

		
		public override bool IsMoveDownSupported
		{
			get
			{
				if (IsSelected)
				{
					// When the control node itself is selected, moving it is a question for its
					// parent.
					return Parent.IsMoveDownSupported;
				}

				// Moving is allowed only when every selected column can move; an empty selection
				// allows it.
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

		// This property returns the selected nodes from within all child collection treenodes not the child collection treenodes
		private List<ToolGraphTreeNode> SelectedChildCollectionTreeNodes
		{
			get
			{
				List<ToolGraphTreeNode> selectedChildren = new List<ToolGraphTreeNode>();

				foreach (ToolTreeNode childCollectionTreeNode in ChildNodes)
				{
					selectedChildren.AddRange(childCollectionTreeNode.ChildNodes.Where(node => node.IsSelected).Cast<ToolGraphTreeNode>());
				}
				
				return selectedChildren;
			}
		}

		protected override void PopulateChildNodes() 
		{
			// Don't do anything.  
			// The populated child nodes added using event handlers in the calling code.
		}
	}
}
