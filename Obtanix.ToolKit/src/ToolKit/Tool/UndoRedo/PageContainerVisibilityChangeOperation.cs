/*
 * Undoes and redoes changes to the visibility map that a page container has in a visibility
 * configuration. An add removes the map on undo, a remove puts the old map back, and a replace
 * swaps between the old and new maps. The factory methods are the only way to create one. The
 * constructor itself records the operation in the change history when the container is a Page;
 * other containers record nothing. Each factory call therefore also pushes onto that history,
 * unless an undo or redo is running.
 */
namespace Obtanix.ToolKit.Tool.UndoRedo
{
    internal class PageContainerVisibilityChangeOperation : IChangeOperation
    {
        private readonly PageContainersVisibilityConfiguration _configuration;
        private readonly IPageContainer _pageContainer;
        private readonly PageContainerVisibilityMap _newMap;
        private readonly PageContainerVisibilityMap _oldMap;
        private readonly OperationType _operationType;

        private enum OperationType
        {
            Add,
            Remove,
            Replace
        }

        internal static PageContainerVisibilityChangeOperation CreateAddOperation(PageContainersVisibilityConfiguration configuration, IPageContainer pageContainer, PageContainerVisibilityMap newMap)
        {
            // An add has no previous map; Undo removes the entry instead of restoring one.
            return new PageContainerVisibilityChangeOperation(configuration, pageContainer, newMap: newMap, oldMap: null, operationType: OperationType.Add);
        }

        internal static PageContainerVisibilityChangeOperation CreateRemoveOperation(PageContainersVisibilityConfiguration configuration, IPageContainer pageContainer, PageContainerVisibilityMap removedMap)
        {
            // A remove has no new map; Redo removes the entry again.
            return new PageContainerVisibilityChangeOperation(configuration, pageContainer, newMap: null, oldMap: removedMap, operationType: OperationType.Remove);
        }

        internal static PageContainerVisibilityChangeOperation CreateReplaceOperation(PageContainersVisibilityConfiguration configuration, IPageContainer pageContainer,
            PageContainerVisibilityMap newMap, PageContainerVisibilityMap oldMap)
        {
            // Passed by position, in the constructor's old-then-new order.
            return new PageContainerVisibilityChangeOperation(configuration, pageContainer, oldMap, newMap, OperationType.Replace);
        }

        private PageContainerVisibilityChangeOperation(PageContainersVisibilityConfiguration configuration, IPageContainer pageContainer,
            PageContainerVisibilityMap oldMap, PageContainerVisibilityMap newMap, OperationType operationType)
        {
            _configuration = configuration;
            _pageContainer = pageContainer;
            _newMap = newMap;
            _oldMap = oldMap;
            _operationType = operationType;

            if(_pageContainer is Page page)
            {
                page.ChangeHistory.AddChangeOperation(this);
            }
        }

        public void Redo()
        {
            // Add and Replace both redo by writing the new map, since AddOrReplace covers both
            // cases.
            if(_operationType == OperationType.Remove)
            {
                _configuration.RemovePageContainerVisibilityMap(_pageContainer);
            }
            else
            {
                _configuration.AddOrReplacePageContainerVisibilityMap(_pageContainer, _newMap);
            }
        }

        public void Undo()
        {
            // Remove and Replace both undo by writing the old map back.
            if(_operationType == OperationType.Add)
            {
                _configuration.RemovePageContainerVisibilityMap(_pageContainer);
            }
            else
            {
                _configuration.AddOrReplacePageContainerVisibilityMap(_pageContainer, _oldMap);
            }
        }

        public override string ToString()
        {
            return "Change Page Visibility Configuration";
        }
    }
}
