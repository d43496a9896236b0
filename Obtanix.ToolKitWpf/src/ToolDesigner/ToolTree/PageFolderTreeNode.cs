/*
 * Represents a page folder in the designer tree and turns tree commands into edits on the folder's
 * descriptor and its page container list. Adding, pasting and inserting change only the
 * descriptor. Several commands listen to the child node collection for the length of one call, so
 * that the child added as a result becomes selected. While the node lives, a type-description
 * provider for the nearest enclosing view is attached to the descriptor instance, and Dispose
 * removes it. Deleting a page or subfolder leaves the folder itself selected.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    public class PageFolderTreeNode : ContainerTreeNode
    {
        private readonly PageFolderDescriptor _pageFolderDescriptor;
        private readonly ToolDocument _toolDocument;

        public PageFolderTreeNode(ToolTreeFactory toolTreeFactory, PageFolderDescriptor pageFolderDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction) :
            base(toolTreeFactory, new VisualAttributes(() => { return pageFolderDescriptor.DisplayName; }), pageFolderDescriptor, parent, selectionService, userInteraction)
        {
            _pageFolderDescriptor = pageFolderDescriptor;
            _toolDocument = toolDocument;

            PopulateChildNodes();

            // Registers the factory of the nearest ancestor view as a type-description provider
            // for this folder's descriptor instance. Type information queried for that descriptor
            // then comes from that view's factory. Dispose repeats the same lookup to remove it.
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryForView(GetParentView()), PageFolderDescriptor);
        }

        public override void Dispose()
        {
            base.Dispose();

            TypeDescriptor.RemoveProvider(TypeDescriptorFactoryProvider.GetFactoryForView(GetParentView()), PageFolderDescriptor);
        }

        public PageFolderDescriptor PageFolderDescriptor => _pageFolderDescriptor;
        public override string ImageResourceKey
        {
            get
            {
                // The icon shows an open folder while the node is expanded and a closed one
                // otherwise.
                if (IsExpanded)
                {
                    return "OpenFolderTreeXAML";
                }

                return "ClosedFolderTreeXAML";
            }
        }
        public override string CreateNewCommandToolTip => "Add new page to folder";
        public override string CreateNewCommandImageResourceKey => "AddPageTreeXAML";
        public override bool IsCreateNewSupported => true;

        public override void MoveUp(ToolTreeNode toolTreeNode)
        {
            // The node is cast to ToolGraphTreeNode, and the reorder is made among the
            // descriptor's children, not in the tree node list.
            _pageFolderDescriptor.MoveChildUp(((ToolGraphTreeNode)toolTreeNode).GraphNode);
        }

        public override void MoveDown(ToolTreeNode toolTreeNode)
        {
            _pageFolderDescriptor.MoveChildDown(((ToolGraphTreeNode)toolTreeNode).GraphNode);
        }

        public override bool IsInsertBeforeSupported => true;
        public override string CreateInsertBeforeCommandToolTip => "Insert new page folder before selected item";
        public override string CreateInsertBeforeCommandImageResourceKey => "InsertPageFolderBeforeTreeXAML";

        public override void InsertBefore(ToolTreeNode toolTreeNode)
        {
            // A node that is not a ToolGraphTreeNode makes this a no-op. Otherwise its graph node
            // is treated as an IPageContainer, and a new entry is inserted in front of it.
            ToolGraphTreeNode selectedNode = toolTreeNode as ToolGraphTreeNode;
            if (selectedNode != null)
            {
                _pageFolderDescriptor.PageContainers.InsertNewBefore((IPageContainer)selectedNode.GraphNode);
            }
        }

        public override bool IsInsertAfterSupported => true;
        public override string CreateInsertAfterCommandToolTip => "Insert new page folder after selected item";
        public override string CreateInsertAfterCommandImageResourceKey => "InsertPageFolderAfterTreeXAML";

        public override void InsertAfter(ToolTreeNode toolTreeNode)
        {
            ToolGraphTreeNode selectedNode = toolTreeNode as ToolGraphTreeNode;
            if (selectedNode != null)
            {
                _pageFolderDescriptor.PageContainers.InsertNewAfter((IPageContainer)selectedNode.GraphNode, null);
            }
        }

        public override void Paste(IToolGraphNode node)
        {
            // The handler is attached only for this call so the child added by the paste gets
            // selected. It is detached afterwards so later additions do not move the selection.
            // Node types other than pages and folders add nothing.
            ChildNodes.CollectionChanged += ChildrenChanged;

            if (node is Page page)
            {
                _pageFolderDescriptor.PageContainers.AddPage(page);
            }
            else if (node is PageFolderDescriptor pageFolderDescriptor)
            {
                _pageFolderDescriptor.PageContainers.AddFolder(pageFolderDescriptor);
            }

            ChildNodes.CollectionChanged -= ChildrenChanged;
        }

        public override bool CanPaste(IToolGraphNode node)
        {
            return node is Page || node is PageFolderDescriptor;
        }

        public override void AddChangeOperation(IChangeOperation changeOperation)
        {
            // Change operations for this branch are recorded on the folder's descriptor.
            _pageFolderDescriptor.AddChangeOperation(changeOperation);
        }

        public override void CreateNewSubItem()
        {
            // Uses the same temporary subscription as Paste, so the node of the new page becomes
            // the selection.
            ChildNodes.CollectionChanged += ChildrenChanged;
            _pageFolderDescriptor.PageContainers.AddPage();
            ChildNodes.CollectionChanged -= ChildrenChanged;
        }

        public override bool IsCreateNewFolderSupported => true;

        public override void CreateNewSubFolder()
        {
            ChildNodes.CollectionChanged += ChildrenChanged;
            _pageFolderDescriptor.PageContainers.AddFolder();
            ChildNodes.CollectionChanged -= ChildrenChanged;
        }

        public override bool IsDeleteSupported => true;

        public override void Delete(ToolTreeNode node)
        {
            // Only page and folder nodes are deleted. Any other node returns early, which also
            // leaves the selection unchanged.
            if (node is PageTreeNode pageTreeNode)
            {
                _pageFolderDescriptor.PageContainers.Delete(pageTreeNode.Page);
            }
            else if (node is PageFolderTreeNode pageFolderTreeNode)
            {
                _pageFolderDescriptor.PageContainers.Delete(pageFolderTreeNode.PageFolderDescriptor);
            }
            else
            {
                return;
            }

            IsSelected = true;
        }

        public override bool IsSharingSupported => true;

        public override void Share()
        {
            base.Share();

            // The view model is disposed as soon as ShowDialog returns.
            using (SharingSelectionViewModel sharingSelectionViewModel = new SharingSelectionViewModel(_toolDocument, _pageFolderDescriptor, UserInteraction))
            {
                UserInteraction.ShowDialog(sharingSelectionViewModel);
            }
        }

        #region Helper Methods

        void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions move the selection. The folder is deselected and the child at the
            // reported start index is selected. For example, a page added as the fourth child
            // reports NewStartingIndex 3, and the node at index 3 is selected.
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            IsSelected = false;
            ChildNodes[e.NewStartingIndex].IsSelected = true;
        }

        private BaseView GetParentView()
        {
            return GetParentView(Parent);
        }

        /// <summary>
        /// Walks up from the given node to the first tree node whose graph node is a BaseView, and
        /// returns null once the root is passed without a match. Take a folder inside folder F1
        /// inside view node V: the search starts at F1, which is no view, then moves to V and
        /// returns V's view.
        /// </summary>
        private BaseView GetParentView(ToolTreeNode parentTreeNode)
        {
            if (parentTreeNode is ToolGraphTreeNode graphTreeNode
                && graphTreeNode.GraphNode is BaseView baseView)
            {
                return baseView;
            }

            if (parentTreeNode.Parent == null)
            {
                return null;
            }

            return GetParentView(parentTreeNode.Parent);
        }

        #endregion
    }
}
