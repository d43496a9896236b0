/*
 * Presents an online view in the tool tree and passes the tree's editing commands on to the view's
 * page containers. The context menu reads the Is...Supported flags and tooltips here, then calls
 * the matching method with the node the user picked. New pages and folders are appended, new items
 * are inserted beside a selected page or folder, and pages or folders are deleted, moved or pasted
 * through OnlineView. Child nodes are built once, at the end of the constructor.
 */
using System;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of an online view: its pages and page folders are listed beneath it; pages and
    /// folders are added, inserted, moved and deleted here.
    /// </summary>
    public class OnlineViewTreeNode : ToolGraphTreeNode
    {
        private readonly IServiceProvider _serviceProvider;

        public OnlineViewTreeNode(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, OnlineView onlineView, ToolKitSelectionService selectionService,
            IServiceProvider serviceProvider, ToolTreeNode parent, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => onlineView.Name?.ToString(), onlineView, "WindowTreeXAML", parent, selectionService, userInteraction)
        {
            OnlineView = onlineView;
            ToolDocument = toolDocument;
            _serviceProvider = serviceProvider;
            // Children are built last, once OnlineView, ToolDocument and the service provider are
            // set.
            PopulateChildNodes();
        }

        public OnlineView OnlineView { get; }

        public ToolDocument ToolDocument { get; }

        public override string CreateNewCommandToolTip => "Add new page";
        public override string CreateNewCommandImageResourceKey => "AddPageTreeXAML";
        public override bool IsCreateNewSupported => true;

        public override void CreateNewSubItem()
        {
            // The empty overload makes a fresh page. Paste below uses the overload that takes an
            // existing page.
            OnlineView.PageContainers.AddPage();
        }

        public override bool IsCreateNewFolderSupported => true;

        public override void CreateNewSubFolder()
        {
            OnlineView.PageContainers.AddFolder();
        }

        public override bool IsInsertBeforeSupported => true;
        public override string CreateInsertBeforeCommandToolTip => "Insert new page folder before selected item";
        public override string CreateInsertBeforeCommandImageResourceKey => "InsertPageFolderBeforeTreeXAML";

        public override void InsertBefore(ToolTreeNode node)
        {
            // Only a page or folder node marks a place to insert beside; for any other node
            // nothing is added.
            if (node is ToolGraphTreeNode selected && selected.GraphNode is IPageContainer pageContainer)
            {
                OnlineView.PageContainers.InsertNewBefore(pageContainer);
            }
        }

        public override bool IsInsertAfterSupported => true;
        public override string CreateInsertAfterCommandToolTip => "Insert new page folder after selected item";
        public override string CreateInsertAfterCommandImageResourceKey => "InsertPageFolderAfterTreeXAML";

        public override void InsertAfter(ToolTreeNode node)
        {
            if (node is ToolGraphTreeNode selected && selected.GraphNode is IPageContainer pageContainer)
            {
                OnlineView.PageContainers.InsertNewAfter(pageContainer, null);
            }
        }

        public override bool IsDeleteSupported => true;

        /// <summary>
        /// Deletes a page or folder of the view; the view itself is deleted by the views node.
        /// </summary>
        public override void Delete(ToolTreeNode node)
        {
            // A child page or folder is removed, and selection then moves to this view node. The
            // early return keeps the view itself from being deleted.
            if (node is ToolGraphTreeNode child && child.GraphNode is IPageContainer pageContainer)
            {
                OnlineView.PageContainers.Delete(pageContainer);
                IsSelected = true;
                return;
            }
            // Any node that is not a page container means the request is about this view, so the
            // parent node deletes it. With no parent nothing happens.
            Parent?.Delete(this);
        }

        public override void MoveUp(ToolTreeNode node)
        {
            // The cast throws if the node is not a ToolGraphTreeNode; the view decides whether the
            // child can move.
            OnlineView.MoveChildUp(((ToolGraphTreeNode)node).GraphNode);
        }

        public override void MoveDown(ToolTreeNode node)
        {
            OnlineView.MoveChildDown(((ToolGraphTreeNode)node).GraphNode);
        }

        public override bool CanPaste(IToolGraphNode node)
        {
            // Paste accepts the same two types, so a node passing this check is always added.
            return node is Page || node is PageFolderDescriptor;
        }

        public override void Paste(IToolGraphNode node)
        {
            if (node is Page page)
            {
                OnlineView.PageContainers.AddPage(page);
            }
            else if (node is PageFolderDescriptor pageFolder)
            {
                OnlineView.PageContainers.AddFolder(pageFolder);
            }
        }
    }
}
