using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// A name space of the settings tree of a generic settings editor panel.
    /// </summary>
    public class GenericSettingsEditorFolderNode : FolderTreeNode
    {
        public GenericSettingsEditorFolderNode(string name, TreeNode parent) : base(name, parent)
        {
        }
    }
}
