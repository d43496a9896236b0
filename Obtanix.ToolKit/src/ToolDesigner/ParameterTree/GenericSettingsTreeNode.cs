using System.Collections.Generic;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A name space of the generic settings editor's tree: the editor controls of the settings
    /// that stand directly in it, shown together when the node is selected.
    /// </summary>
    public class GenericSettingsTreeNode : FolderTreeNode
    {
        public GenericSettingsTreeNode(string name, TreeNode parent) : base(name, parent)
        {
        }

        public List<IControlDescriptor> ControlDescriptors { get; } = new List<IControlDescriptor>();
    }
}
