/*
 * Extends tool graph search info with page and view names that separate hits inside an offline
 * editor from hits in an ordinary view. PageName and ViewName both depend on whether the parent
 * stack holds an OfflineEditorButtonDescriptor. When it does, they use a page container that sits
 * beneath such a button.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.Search
{
    public class PageContainerToolGraphNodeSearchInfo : ToolGraphNodeSearchInfo
    {
        public PageContainerToolGraphNodeSearchInfo(IToolGraphNode nodeToBeSearched, Stack<IToolGraphNode> parents)
            :base(nodeToBeSearched, parents)
        {
            
        }

        public override string PageName
        {
            get
            {
                // The first match is tested with 'is', so this branch is taken exactly when any
                // parent is an OfflineEditorButtonDescriptor.
                if (_parents.FirstOrDefault(parent => parent is OfflineEditorButtonDescriptor) is OfflineEditorButtonDescriptor)
                {
                    // Takes the last page container, in stack enumeration order, that lies beneath
                    // an offline editor button; if there is none, the page name is empty.
                    var pageContainer = _parents.LastOrDefault(parent => parent is IPageContainer && parent.IsParentAtAnyLevelOfType(typeof(OfflineEditorButtonDescriptor))) as IPageContainer;
                    return pageContainer != null ? OfflineEditor.PageContainerHierarchy.ToString(pageContainer) : string.Empty;
                }
                else
                {
                    // Outside an offline editor, the last page container of any kind in the stack
                    // is used.
                    return View.PageContainerHierarchy.ToString(_parents.OfType<IPageContainer>().LastOrDefault());
                }
            }
        }

        public IPageContainer OfflineEditorPageContainer
        {
            get
            {
                if (OfflineEditor == null)
                {
                    return null;
                }

                // Falls back to the searched node itself when no parent qualifies and the node is
                // a page container.
                return _parents.LastOrDefault(parent => parent is IPageContainer && parent.IsParentAtAnyLevelOfType(typeof(OfflineEditorButtonDescriptor))) as IPageContainer ??
                    NodeToBeSearched as IPageContainer;
            }
        }

        public override string ViewName
        {
            get
            {
                // With no offline editor page container, only the view name is returned. Otherwise
                // the view name, page hierarchy and editor button text are joined with spaced '|'
                // separators, as in "View | Page | Button".
                return OfflineEditorPageContainer == null ? 
                    View?.Name.ToString() :
                    string.Format("{0} {1} {2} {3} {4}", View?.Name, '|', View.PageContainerHierarchy.ToString(Page), '|', OfflineEditor.ButtonText);
            }
        }
    }
}
