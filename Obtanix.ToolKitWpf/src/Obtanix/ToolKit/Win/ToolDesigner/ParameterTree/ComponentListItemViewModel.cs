/*
 * Holds a toolbox item for one component list entry. Each call to GetDraggableObject wraps a new
 * ToolKitToolboxItem, built from the stored one, in a Windows Forms DataObject.
 */
namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    using Design.ParameterTree;

    public class ComponentListItemViewModel : Design.ParameterTree.ComponentListItemViewModel, DragDrop.IDraggableObjectProvider
    {
        private readonly ToolKitToolboxItem _toolboxItem;

        public ComponentListItemViewModel(string componentName, string imageSource, ToolKitToolboxItem toolboxItem)
            : base(componentName, imageSource)
        {
            _toolboxItem = toolboxItem;
        }

        /// <summary>
        /// A new item is built on every call, so the stored item itself is never placed in the drag
        /// data.
        /// </summary>
        public System.Windows.Forms.DataObject GetDraggableObject()
        {
            return new System.Windows.Forms.DataObject(new ToolKitToolboxItem(_toolboxItem));
        }
    }
}
