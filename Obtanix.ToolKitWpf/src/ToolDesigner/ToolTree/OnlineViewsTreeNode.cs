/*
 * Shows a document's online views as a tree branch titled "Views" and keeps it in step with the
 * document. The constructor subscribes to the document's view-added and view-removed events and
 * builds one child node per existing view, and Dispose unsubscribes. The add and delete commands
 * only call into the document. The resulting events are what change the child list, so the tree
 * follows the document rather than editing itself. This node's own selection is mirrored into the
 * shared selection service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    public class OnlineViewsTreeNode : ToolTreeNode
    {
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;
        private readonly IUserInteraction _userInteraction;
        private readonly IServiceProvider _serviceProvider;
        private readonly Window _owner;
        private readonly ToolTreeFactory _toolTreeFactory;

        public OnlineViewsTreeNode(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider, Window owner)
            : base(() => { return "Views"; }, "WindowsTreeXAML")
        {
            _toolTreeFactory = toolTreeFactory;
            _toolDocument = toolDocument;
            _selectionService = selectionService;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _owner = owner;

            // After construction, these handlers are the only place children are added or removed.
            // Dispose detaches them again so the document stops calling into a disposed node.
            _toolDocument.OnlineViewAdded += OnlineViewAdded;
            _toolDocument.OnlineViewRemoved += OnlineViewRemoved;

            InitializeTree();
        }

        public override void Dispose()
        {
            base.Dispose();

            _toolDocument.OnlineViewAdded -= OnlineViewAdded;
            _toolDocument.OnlineViewRemoved -= OnlineViewRemoved;
        }

        public override string CreateNewCommandToolTip => "Add new view";
        public override string CreateNewCommandImageResourceKey => "AddWindowTreeXAML";

        public override void CreateNewSubItem()
        {
            // No child is added here. The document raises OnlineViewAdded, and that handler
            // creates the node.
            _toolDocument.AddOnlineView();
        }

        /// <summary>
        /// Deletion is allowed only when the document agrees it can remove every view behind the
        /// selected children. Each selected child is treated as an OnlineViewTreeNode to reach its
        /// view.
        /// </summary>
        public override bool IsDeleteSupported => _toolDocument.CanRemoveOnlineViews(SelectedChildren.ConvertAll(treeNode => ((OnlineViewTreeNode)treeNode).OnlineView).ToArray());

        public override void Delete(ToolTreeNode node)
        {
            // Nodes of any other type are ignored. As with adding, the child node itself is taken
            // out later by the OnlineViewRemoved handler.
            if(!(node is OnlineViewTreeNode childNode))
            {
                return;
            }

            _toolDocument.RemoveOnlineView(childNode.OnlineView);
        }

        public override bool IsImportViewsSupported => true;

        public override void ImportViews()
        {
            using (var viewModel = new ImportViewsViewModel(_toolDocument, _serviceProvider))
            {
                _userInteraction.ShowDialog(viewModel);
            }
        }

        public override bool IsMoveUpSupported => false;
        public override bool IsMoveDownSupported => false;

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();

            // After the base class handles a selection made in the designer, this branch clears
            // its own tree selection.
            IsSelected = false;
        }

        private OnlineViewTreeNode CreateOnlineViewTreeNode(OnlineView view, ToolKitSelectionService selectionService, ToolDocument toolDocument)
        {
            return new OnlineViewTreeNode(_toolTreeFactory, toolDocument, view, selectionService, _serviceProvider, this, UserInteraction);
        }

        protected override void OnSelectionChanged()
        {
            // Adds or removes this node itself in the shared selection service, following its
            // IsSelected flag.
            if (IsSelected)
            {
                _selectionService.Select(this);
            }
            else
            {
                _selectionService.Deselect(this);
            }
        }

        protected ToolKitSelectionService SelectionService => _selectionService;
        protected IUserInteraction UserInteraction => _userInteraction;

        protected void InitializeTree()
        {
            foreach(OnlineView onlineView in _toolDocument.OnlineViews)
            {
                ChildNodes.Add(CreateOnlineViewTreeNode(onlineView, SelectionService, _toolDocument));
            }
        }

        private void OnlineViewRemoved(OnlineView view)
        {
            ToolTreeNode removed = null;

            // Looks for the child whose graph node is the removed view, stopping at the first
            // match.
            foreach(ToolTreeNode node in ChildNodes)
            {
                if(node is ToolGraphTreeNode graphNode && graphNode.GraphNode == view)
                {
                    removed = node;
                    break;
                }
            }

            ChildNodes.Remove(removed);
            // The child is disposed only after it has left the list. Selection then moves to this
            // branch.
            removed.Dispose();

            IsSelected = true;
        }

        private void OnlineViewAdded(OnlineView view)
        {
            ChildNodes.Add(CreateOnlineViewTreeNode(view, SelectionService, _toolDocument));
            // Expanding the branch makes the new view's node visible.
            IsExpanded = true;
        }
    }
}
