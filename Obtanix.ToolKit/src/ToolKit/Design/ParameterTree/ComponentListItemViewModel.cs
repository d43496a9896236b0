using System.Windows.Forms;
using Obtanix.ToolKit.WpfUtility.DragDrop;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// An entry of the components offered for a parameter (or of the components that show none):
    /// its name, its image and the toolbox item it is placed with. A drag carries a copy of the
    /// toolbox item, so that the entry can be placed again.
    /// </summary>
    public class ComponentListItemViewModel : IDraggableObjectProvider
    {
        public ComponentListItemViewModel(string componentName, string imageSource, ToolKitToolboxItem toolboxItem)
            : this(componentName, imageSource)
        {
            ToolboxItem = toolboxItem;
        }

        protected ComponentListItemViewModel(string componentName, string imageSource)
        {
            ComponentName = componentName;
            ImageSource = imageSource;
        }

        public string ComponentName { get; }

        public string ImageSource { get; }

        public ToolKitToolboxItem ToolboxItem { get; }

        public DataObject GetDraggableObject()
        {
            return new DataObject(new ToolKitToolboxItem(ToolboxItem));
        }
    }
}
