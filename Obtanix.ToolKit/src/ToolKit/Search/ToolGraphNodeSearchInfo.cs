using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// A node found by search, with the path of parents that led to it (outermost on top, as the
    /// search engine and the validation rules copy their walk's stack), from which the page and
    /// the view it appears on are known.
    /// </summary>
    public class ToolGraphNodeSearchInfo
    {
        protected readonly Stack<IToolGraphNode> _parents;

        public ToolGraphNodeSearchInfo(IToolGraphNode nodeToBeSearched, Stack<IToolGraphNode> parents)
        {
            NodeToBeSearched = nodeToBeSearched;
            _parents = parents ?? new Stack<IToolGraphNode>();
        }

        public IToolGraphNode NodeToBeSearched { get; }

        public Stack<IToolGraphNode> Parents => _parents;

        /// <summary>
        /// The page (or page folder) nearest to the node, the node itself when it is one.
        /// </summary>
        public IPageContainer Page => NodeToBeSearched as IPageContainer ?? _parents.OfType<IPageContainer>().LastOrDefault();

        /// <summary>
        /// The view the node is on, the node itself when it is a view.
        /// </summary>
        public BaseView View => NodeToBeSearched as BaseView ?? _parents.OfType<BaseView>().FirstOrDefault();

        /// <summary>
        /// The offline editor button the node is in, the node itself when it is one; null when
        /// the node is on no offline editor's pages.
        /// </summary>
        public OfflineEditorButtonDescriptor OfflineEditor => NodeToBeSearched as OfflineEditorButtonDescriptor ?? _parents.OfType<OfflineEditorButtonDescriptor>().FirstOrDefault();

        public virtual string PageName => Page?.Name?.ToString();

        public virtual string ViewName => View?.Name?.ToString();
    }
}
