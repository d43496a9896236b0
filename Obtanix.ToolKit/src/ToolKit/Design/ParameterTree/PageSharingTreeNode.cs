/*
 * Represents a page in the sharing tree, labelled by the page's name.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class PageSharingTreeNode : SharingTreeNode
    {
        private readonly Page _page;

        public PageSharingTreeNode(Page page, Node sharedNode) : base(page.Name.ToString(), page, sharedNode)
        {
            _page = page;
        }

        public override bool AllowShare
        {
            // The page itself decides whether this particular shared node may be shared.
            get { return _page.AllowShare(SharedNode); }
        }
    }
}
