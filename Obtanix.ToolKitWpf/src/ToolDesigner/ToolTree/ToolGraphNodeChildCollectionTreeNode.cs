/*
 * Abstract folder node that groups the graph children of one parent Node without standing for a
 * graph node itself. Delete and move requests, and selection navigation through
 * IDesignerSelection, are forwarded to the parent tree node. The folder itself decides, by asking
 * the parent graph node, whether the selected children may be removed. Selection sync from the
 * designer fans out to its children, and RemoveGraphNodeChild drops and disposes the tree node of
 * a removed graph child.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public abstract class ToolGraphNodeChildCollectionTreeNode : ToolTreeNode, IDesignerSelection
	{
        private readonly Node _parentGraphNode;

        public ToolGraphNodeChildCollectionTreeNode(Node parentGraphNode, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(() => nodeName, null, parent)
        {
            _parentGraphNode = parentGraphNode;
            ChildNodeType = childNodeType;
        }

		public Type ChildNodeType
		{
			get;
		}

        public override string ImageResourceKey
        {
            get
            {
                if (!IsExpanded)
                {
                    return "ClosedFolderTreeXAML";
                }

                return "OpenFolderTreeXAML";
            }
        }

        public override bool IsDeleteSupported
        {
            get
            {
                // A selected folder itself cannot be deleted.
                if (IsSelected)
                {
                    return false;
                }

                // Only selected children that are ToolGraphTreeNodes are passed to
                // CanRemoveChildren on the parent graph node.
                List<ToolTreeNode> deletionCandidates = ChildNodes.Where(node => node.IsSelected && node is ToolGraphTreeNode).ToList();                
                return _parentGraphNode.CanRemoveChildren(deletionCandidates.ConvertAll(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode).ToArray());
            }
        }

        public override void Delete(ToolTreeNode node)
        {
            Parent.Delete(node);
        }

        public override bool IsCreateNewSupported
		{
			get
			{
				// Creation is offered only with the folder itself selected, and then the parent
				// decides.
				if (!IsSelected)
				{
					return false;
				}
				return Parent.IsCreateNewSupported;
			}
		}

		/// <summary>
		/// Moving applies to selected children, so it is off while the folder itself is selected.
		/// </summary>
		public override bool IsMoveUpSupported => !IsSelected && Parent.IsMoveUpSupported;

        public override void MoveUp(ToolTreeNode node)
        {
			Parent.MoveUp(node);
        }

        public override bool IsMoveDownSupported => !IsSelected && Parent.IsMoveDownSupported;

		public override void MoveDown(ToolTreeNode node)
        {
			Parent.MoveDown(node);
        }

        public override void UserSelectionInDesignerChanged()
		{
			base.UserSelectionInDesignerChanged();
			IsSelected = false;
		}

		protected override void OnSelectionChanged()
		{
			if (IsSelected)
			{
				// A fresh empty stack is handed to the parent, which does the navigation; the
				// folder pushes no graph node of its own.
				NavigateTo(new Stack<IToolGraphNode>());
			}
			else
			{
				ClearSelection(new Stack<IToolGraphNode>());
			}
		}

		public void NavigateTo(Stack<IToolGraphNode> navigationStack)
		{
			(Parent as IDesignerSelection).NavigateTo(navigationStack);
		}

		public void ClearSelection(Stack<IToolGraphNode> navigationStack)
		{
			(Parent as IDesignerSelection).ClearSelection(navigationStack);
		}

		public bool SynchronizeSelection(Stack<IToolGraphNode> selectionStack)
		{
			// Any stops at the first child that reports a match, so later children are not
			// visited.
			return ChildNodes.Any(childNode => childNode is IDesignerSelection && ((IDesignerSelection)childNode).SynchronizeSelection(selectionStack));
		}

		public bool Deselect(Stack<IToolGraphNode> selectionStack)
		{
			return ChildNodes.Any(childNode => childNode is IDesignerSelection && ((IDesignerSelection)childNode).Deselect(selectionStack));
		}

		public bool RemoveGraphNodeChild(IToolGraphNode childNode)
		{
			ToolTreeNode childTreeNode = ChildNodes.FirstOrDefault(treeNode => treeNode is ToolGraphTreeNode && ((ToolGraphTreeNode)treeNode).GraphNode == childNode);

			if (childTreeNode != null)
			{
				ChildNodes.Remove(childTreeNode);
				childTreeNode.Dispose();
			}

			// Returns false when no child tree node shows that graph node.
			return childTreeNode != null;
		}
	}
}
