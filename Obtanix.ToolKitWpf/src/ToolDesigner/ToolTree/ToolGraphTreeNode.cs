/*
 * Mirrors one tool graph node as a lazily built node in the designer's tool tree and keeps the two
 * in step. The constructor subscribes to the graph node's child, order, sharing and property
 * events, and Dispose removes those subscriptions. The child add, remove and reorder handlers do
 * nothing until PopulateChildNodes has replaced the placeholder DummyTreeNode with children built
 * by the tool tree factory. Selection flows both ways: a selected tree node pushes graph nodes
 * onto a stack while walking up through its parents and hands the stack to the selection service,
 * and the designer's stack is popped on the way down through SynchronizeSelection or Deselect.
 * Delete, move and paste calls act on this node's graph children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	/// <summary>
	/// Acts as the container for its child tree nodes, so Delete, MoveUp and MoveDown are called on
	/// the parent with the child and change the parent's graph node.
	/// </summary>
	public class ToolGraphTreeNode : ToolTreeNode, IDesignerSelection
	{
		private readonly ToolTreeFactory _toolTreeFactory;
		private readonly IToolGraphNode _graphNode;
		/// <summary>
		/// Set once by PopulateChildNodes and never cleared; until then the graph event handlers
		/// skip updates, because the children will be built from the current graph when the node is
		/// first populated.
		/// </summary>
		private bool _childNodesPopulated;
		/// <summary>
		/// True only while SynchronizeSelection applies the designer's selection, so
		/// OnSelectionChanged does not send that same selection back to the selection service.
		/// </summary>
		private bool _synchronizingSelectionWithDesigner;
		
		#region Construction and Finalization
		public ToolGraphTreeNode(ToolTreeFactory toolTreeFactory, VisualAttributes visualAttributes,
			IToolGraphNode graphNode, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: this(toolTreeFactory, visualAttributes.DisplayNameProvider, graphNode, visualAttributes.ImageResourceKey, parent, selectionService, userInteraction)
		{
		}

		public ToolGraphTreeNode(ToolTreeFactory toolTreeFactory, Func<string> displayNameProvider, IToolGraphNode graphNode, string imageResourceKey, 
			ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(displayNameProvider, imageResourceKey, parent)
		{
			_toolTreeFactory = toolTreeFactory;
			_graphNode = graphNode;
			UserInteraction = userInteraction;

			ToolKitSelectionService = selectionService;

			// Dispose must remove each of these subscriptions, or the graph node keeps this tree
			// node reachable and keeps calling its handlers.
			_graphNode.ChildAdded += GraphNodeChildAdded;
			_graphNode.ChildRemoved += GraphNodeChildRemoved;
			_graphNode.SharingChanged += GraphNodeSharingChanged;
            
			_graphNode.ChildrenOrderChanged += GraphNodeChildrenOrderChanged;
			
			_graphNode.PropertyChanged += GraphNodeChanged;
		}

		public override void Dispose()
		{
			_graphNode.ChildAdded -= GraphNodeChildAdded;
			_graphNode.ChildRemoved -= GraphNodeChildRemoved;
			_graphNode.SharingChanged -= GraphNodeSharingChanged;
			_graphNode.ChildrenOrderChanged -= GraphNodeChildrenOrderChanged;
			_graphNode.PropertyChanged -= GraphNodeChanged;

			base.Dispose();
		}
		#endregion

		public IToolGraphNode GraphNode
		{
			get { return _graphNode; }
		}

		/// <summary>
		/// True when this node or any graph ancestor is shared, so children of a shared node also
		/// show as shared.
		/// </summary>
		public override bool IsShared
		{
			get { return _graphNode.IsSharedAtAnyLevel; }
		}

		/// <summary>
		/// The node's own sharing takes precedence over inherited sharing; null means no sharing
		/// image is shown.
		/// </summary>
		public override string SharingImageResourceKey
		{
			get
			{
				if (_graphNode.IsShared)
				{
					return "SharingTreeXAML";
				}

				if (_graphNode.IsSharedAtAnyLevel)
				{
					return "ParentSharingTreeXAML";
				}

				return null;
			}
		}

		public override string SharingToolTip
		{
			get
			{
				string nodeType = GraphNode is IPageContainer ? "Page/Folder" : "Component";
				if (GraphNode.IsShared)
				{
					return nodeType + " is shared";
				}

				if (GraphNode.IsSharedAtAnyLevel)
				{
					return nodeType + " has a parent that is shared";
				}

				return null;
			}
		}
		
		protected IUserInteraction UserInteraction
		{
			get;
		}

		protected ToolKitSelectionService ToolKitSelectionService
		{
			get;
		}

		public override bool IsExpanded
		{
			get { return base.IsExpanded; }
			// Children are populated before the expanded state is applied, so expanding shows real
			// children instead of the placeholder; collapsing also calls PopulateChildNodes, which
			// returns at once after the first run.
			set
			{
				PopulateChildNodes();
				base.IsExpanded = value;
			}
		}

		public override bool IsDeleteSupported
		{
			// A selected node defers to its parent, which owns the child collection; otherwise
			// only selected ToolGraphTreeNode children are checked, and they are checked together
			// in one CanRemoveChildren call.
			get
			{
				if (IsSelected)
				{
					return Parent.IsDeleteSupported;
				}

				var selectedChildren = ChildNodes.Where(node => (node.IsSelected) && (node is ToolGraphTreeNode)).ToList();
				return _graphNode.CanRemoveChildren(selectedChildren.ConvertAll(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode).ToArray());
			}
		}

		public override bool IsCreateNewSupported
		{
			get { return false; }
		}

		public override void Delete(ToolTreeNode node)
		{
			// Non-graph nodes are ignored; an offline settings editor button first closes its
			// editor, then the child is removed from this graph node and this node becomes the
			// selected node.
			if (!(node is ToolGraphTreeNode graphTreeNode))
			{
				return;
			}

			if (node is OfflineSettingsEditorButtonTreeNode)
			{
				ToolKitSelectionService.CloseOfflineSettingsEditor((OfflineEditorButtonDescriptor)graphTreeNode.GraphNode);
			}

			_graphNode.RemoveChild(graphTreeNode.GraphNode);

			IsSelected = true;
		}

		public override bool IsMoveUpSupported
		{
			// Every selected child must be able to move up: FirstOrDefault returns the first child
			// that cannot, and null means none blocks the move, so with no selected children the
			// result is true. Each selected child must be a ToolGraphTreeNode, since it is cast.
			get
			{
				if (IsSelected)
				{
					return Parent.IsMoveUpSupported;
				}

				var selectedChildren = ChildNodes.Where(node => node.IsSelected).ToList();
				return selectedChildren.FirstOrDefault(node => !_graphNode.CanMoveChildUp(((ToolGraphTreeNode)node).GraphNode)) == null;
			}
		}

		public override void MoveUp(ToolTreeNode node)
		{
			// Only the graph changes here; the tree children are reordered by
			// GraphNodeChildrenOrderChanged.
			var graphNode = ((ToolGraphTreeNode)node).GraphNode;
			_graphNode.MoveChildUp(graphNode);
		}

		public override bool IsMoveDownSupported
		{
			// Same all-children rule as IsMoveUpSupported, using CanMoveChildDown.
			get
			{
				if (IsSelected)
				{
					return Parent.IsMoveDownSupported;
				}

				var selectedChildren = ChildNodes.Where(node => node.IsSelected).ToList();
				return selectedChildren.FirstOrDefault(node => !_graphNode.CanMoveChildDown(((ToolGraphTreeNode)node).GraphNode)) == null;
			}
		}

		public override void MoveDown(ToolTreeNode node)
		{
			var graphNode = ((ToolGraphTreeNode)node).GraphNode;
			_graphNode.MoveChildDown(graphNode);
		}

		/// <summary>
		/// Each IDesignerSelection parent pushes its own graph node, and the first parent that is
		/// null or not an IDesignerSelection ends the walk, so the outermost ancestor is on top.
		/// Example: for A &gt; B &gt; C, selecting C pushes C, B, A, and A is popped first.
		/// </summary>
		public void NavigateTo(Stack<IToolGraphNode> navigationStack)
		{
			navigationStack.Push(_graphNode);

			if ((Parent == null) || (!(Parent is IDesignerSelection)))
			{
				ToolKitSelectionService.NavigateToAndSelect(navigationStack, initiatedOutsideToolTree: false);
				return;
			}

			((IDesignerSelection)Parent).NavigateTo(navigationStack);
		}

		/// <summary>
		/// Same upward walk as NavigateTo, but ends by asking the selection service to clear the
		/// selection at that path.
		/// </summary>
		public void ClearSelection(Stack<IToolGraphNode> navigationStack)
		{
			navigationStack.Push(_graphNode);

			if ((Parent == null) || (!(Parent is IDesignerSelection)))
			{
				ToolKitSelectionService.ClearSelection(navigationStack);
				return;
			}

			((IDesignerSelection)Parent).ClearSelection(navigationStack);
		}

		/// <summary>
		/// Consumes a stack with the outermost node on top: it returns false unless the top is this
		/// graph node, and otherwise pops it. An empty stack then selects this node; any other
		/// stack populates the children and offers the remainder to each IDesignerSelection child
		/// until one accepts it.
		/// </summary>
		public bool SynchronizeSelection(Stack<IToolGraphNode> selectionStack)
		{
			if (selectionStack.Count == 0 || (selectionStack.Peek() != _graphNode))
			{
				return false;
			}

			selectionStack.Pop();

			if (selectionStack.Count == 0)
			{
				// This node, or the tree node for offline settings parameters, needs to be selected
				_synchronizingSelectionWithDesigner = true;
				// Setting IsExpanded also populates this node's children through its setter.
				IsSelected = true;
				IsExpanded = true;
				_synchronizingSelectionWithDesigner = false;
				return true;
			}

			// Make sure we are populated
			PopulateChildNodes();

			// Ask the child nodes to synchronize selection
			return ChildNodes.Any(childNode => (childNode is IDesignerSelection designerSelectionNode) && designerSelectionNode.SynchronizeSelection(selectionStack));
		}

		/// <summary>
		/// Mirror of SynchronizeSelection for clearing, but it does not call PopulateChildNodes, so
		/// only children that already exist are searched.
		/// </summary>
		public bool Deselect(Stack<IToolGraphNode> selectionStack)
		{
			if (selectionStack.Count == 0 || selectionStack.Peek() != _graphNode)
			{
				return false;
			}

			selectionStack.Pop();

			// If we're the last node in the stack then deselect this object
			if (selectionStack.Count == 0)
			{
				IsSelected = false;
				return true;
			}

			// Ask the child nodes to deselect
			return ChildNodes.Any(childNode => (childNode is IDesignerSelection designerSelectionNode) && designerSelectionNode.Deselect(selectionStack));
		}

		public override bool IsCopySupported
		{
			get
			{
				// Don't allow copying toolPropertiesPanelDescriptors
				if (_graphNode is ToolPropertiesPanelDescriptor)
				{
					return false;
				}

				return true;
			}
		}

		public override void Paste(IToolGraphNode node)
		{
			// Make sure we can parent
			if (_graphNode.CanParent(node))
			{
				// Insert as child
				_graphNode.InsertChild(node, 0);
			}
		}

		public override bool CanPaste(IToolGraphNode node)
		{
			return _graphNode.CanParent(node);
		}

		protected override void OnSelectionChanged()
		{
			// User-made tree selection is sent to the designer: selecting starts an upward
			// NavigateTo with a new stack, and deselecting starts an upward ClearSelection.
			if (_synchronizingSelectionWithDesigner)
			{
				return;
			}
			
			if (IsSelected)
			{
				NavigateTo(new Stack<IToolGraphNode>());
				return;
			}

			ClearSelection(new Stack<IToolGraphNode>());
		}

		private void GraphNodeChildRemoved(IToolGraphNode childNode)
		{
			if (!_childNodesPopulated)
			{
				// No need to update since it hasn't been populated
				return;
			}
			
			// A direct child tree node is removed when one matches. Otherwise each child
			// collection node is asked in turn, and FirstOrDefault stops at the first one whose
			// RemoveGraphNodeChild returns true. Its result is discarded and the call is made only
			// for that removal.
			var removedTreeNode = ChildNodes.FirstOrDefault(childTreeNode => (childTreeNode is ToolGraphTreeNode) && ((ToolGraphTreeNode)childTreeNode).GraphNode == childNode);
			if (removedTreeNode != null)
			{
				ChildNodes.Remove(removedTreeNode);
				}
			else
			{
				ChildNodes.FirstOrDefault(childTreeNode => childTreeNode is ToolGraphNodeChildCollectionTreeNode && ((ToolGraphNodeChildCollectionTreeNode)childTreeNode).RemoveGraphNodeChild(childNode));
			}
		}

		protected virtual void GraphNodeChildAdded(IToolGraphNode childNode)
		{
			if (!_childNodesPopulated)
			{
				// No need to update since it hasn't been populated
				return;
			}

			// The new tree node must exist before the selection service reapplies current
			// selections, so that it can be selected.
			_toolTreeFactory.AddChildNode(this, childNode);

			ToolKitSelectionService.SynchronizeToolTreeWithCurrentSelections();
		}

		/// <summary>
		/// The bool argument is ignored; the three sharing properties all derive from the same
		/// graph flags, so each is refreshed.
		/// </summary>
		private void GraphNodeSharingChanged(bool obj)
		{
			SignalPropertyChanged("IsShared");
			SignalPropertyChanged("SharingImageResourceKey");
			SignalPropertyChanged("SharingToolTip");
		}

		protected virtual void GraphNodeChildrenOrderChanged()
		{
			if (!_childNodesPopulated)
			{
				// No need to update since it hasn't been populated
				return;
			}
            
			// Matched tree nodes are moved to the front in graph order, and unmatched nodes end up
			// after them. Example: tree X, A, B, C with graph order C, A, B gives C, X, A, B, then
			// C, A, X, B, then C, A, B, X.
			var destinationIndex = 0;
			foreach (var graphNode in _graphNode.Children)
			{
				// Tree children that are not graph tree nodes, such as child collection nodes,
				// are not matched.
				var movedTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(toolGraphTreeNode => (toolGraphTreeNode is ToolGraphTreeNode) && ((ToolGraphTreeNode)toolGraphTreeNode).GraphNode == graphNode);
				if (movedTreeNode != null)
				{
					ChildNodes.Move(ChildNodes.IndexOf(movedTreeNode), destinationIndex);
					destinationIndex++;
				}
			}
		}

		/// <summary>
		/// The placeholder makes the node appear to have children before they are built;
		/// PopulateChildNodes removes it.
		/// </summary>
		protected void AddDummyTreeNode()
		{
			// Add a dummy tree node
			ChildNodes.Add(new DummyTreeNode(this));
		}

		/// <summary>
		/// Runs once per node. It removes the first DummyTreeNode, then the factory adds the real
		/// children.
		/// </summary>
		protected virtual void PopulateChildNodes()
		{
			if (_childNodesPopulated)
			{
				// Already populated
				return;
			}

			// Remove dummy tree node
			var dummyTreeNode = ChildNodes.FirstOrDefault(treeNode => treeNode is DummyTreeNode);
			if (dummyTreeNode != null)
			{
				ChildNodes.Remove(dummyTreeNode);
			}

			// Add child tree nodes
			_toolTreeFactory.AddChildNodes(this);

			// Because the flag is set last, the child event handlers stay inert while the factory
			// builds the children.
			_childNodesPopulated = true;
		}
		
		/// <summary>
		/// A change to any property of the graph node is reported as a Name change, so the shown
		/// name is refreshed.
		/// </summary>
		private void GraphNodeChanged(object sender, PropertyChangedEventArgs e)
		{
			SignalPropertyChanged("Name");
		}

		#region VisualAttributes class
		/// <summary>
		/// Carries the display-name provider and image resource key for the shorter constructor; a
		/// default instance gives an empty name and an empty image key.
		/// </summary>
		public class VisualAttributes
		{
			internal string ImageResourceKey = string.Empty;
			internal Func<string> DisplayNameProvider = () => string.Empty;

			public VisualAttributes()
			{
			}

			public VisualAttributes(Func<string> displayNameProvider, string imageResourceKey = null)
			{
				DisplayNameProvider = displayNameProvider;
				ImageResourceKey = imageResourceKey;
			}

			public VisualAttributes(IVisualAttributesProvider visualAttributesProvider)
			{
				// The provider's DisplayName is read each time the delegate runs, but the image
				// key is copied once here.
				DisplayNameProvider = () => visualAttributesProvider.DisplayName;
				ImageResourceKey = visualAttributesProvider.ImageResourceKey;
			}
		}
		#endregion
	}
}
