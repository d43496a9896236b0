/*
 * Tree node for a graph node that can hold other nodes. If the graph node already has children, a
 * placeholder child is added at construction, presumably so the tree can show the node as
 * expandable. Paste puts an accepted node first among the children. Before that, a pasted control
 * is moved diagonally until its location differs from every existing control sibling.
 */
using System;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class ContainerTreeNode : ToolGraphTreeNode
	{
		/// <summary>
		/// Step in both X and Y, applied each time a pasted control lands on a sibling's location.
		/// </summary>
		private const int ControlPasteOffset = 5;

		public ContainerTreeNode(ToolTreeFactory toolTreeFactory, VisualAttributes visualAttributes, Node graphNode, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, visualAttributes, graphNode, parent, selectionService, userInteraction)
		{
			// Only a placeholder is added here; the real child nodes are not built in the
			// constructor.
			if (graphNode.Children.Count > 0)
			{
				AddDummyTreeNode();
			}
		}

		public ContainerTreeNode(ToolTreeFactory toolTreeFactory, Func<string> displayNameProvider, Node graphNode, string imageResourceKey, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(toolTreeFactory, displayNameProvider, graphNode, imageResourceKey, parent, selectionService, userInteraction)
		{
			if (graphNode.Children.Count > 0)
			{
				AddDummyTreeNode();
			}
		}

		public override void Paste(IToolGraphNode node)
		{
			// Nodes the graph node refuses as children are ignored without any message.
			if (GraphNode.CanParent(node))
			{
				if (node is IControlDescriptor descriptor)
				{
					// This runs before InsertChild. Once the control is inserted, it would sit on
					// its own location on every pass of the check.
					SetUniqueControlLocation(GraphNode, descriptor);
					// The undo/redo AddOperation is recorded with the same parent and index 0 that
					// InsertChild uses next.
					AddChangeOperation(new AddOperation(GraphNode, node, 0));
				}
				// Index 0 places the pasted node first among the children.
				GraphNode.InsertChild(node, 0);
			}
		}

		protected void SetUniqueControlLocation(IToolGraphNode parentNode, IControlDescriptor descriptor)
		{
			foreach (IControlDescriptor child in parentNode.Children.OfType<IControlDescriptor>())
			{
				if (descriptor.Location == child.Location)
				{
					// Example: a control pasted at (10,10) next to a sibling at (10,10) moves to
					// (15,15). If another sibling sits at (15,15), the recursive call moves it on
					// to (20,20).
					descriptor.Location = new SerializablePoint(descriptor.Location.X + ControlPasteOffset, descriptor.Location.Y + ControlPasteOffset);
					// Rescans all siblings after each shift, because the new location may collide
					// with a sibling already passed in this loop.
					SetUniqueControlLocation(parentNode, descriptor);
					return;
				}
			}
		}
	}
}
