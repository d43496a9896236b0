using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Tree node of a page: its controls are listed beneath it, and pasted controls land on it.
    /// </summary>
    public class PageTreeNode : ContainerTreeNode
    {
        public PageTreeNode(ToolTreeFactory toolTreeFactory, Page page, ToolTreeNode parent, ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => page.DisplayName, page, "PageTreeXAML", parent, selectionService, userInteraction)
        {
            Page = page;
            ToolDocument = toolDocument;
        }

        public Page Page { get; }

        /// <summary>
        /// The tool the page is in.
        /// </summary>
        public ToolDocument ToolDocument { get; }

        /// <summary>
        /// A page is changed as one undo history of its own.
        /// </summary>
        public override void AddChangeOperation(Obtanix.ToolKit.Tool.UndoRedo.IChangeOperation changeOperation)
        {
            Page.AddChangeOperation(changeOperation);
        }
    }
}
