using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Makes the name-space nodes of the settings tree of a generic settings editor panel.
    /// </summary>
    public class GenericSettingsEditorFolderNodeFactory : IParameterTreeNodeFactory
    {
        public TreeNode Build(string name, TreeNode parent)
        {
            return new GenericSettingsEditorFolderNode(name, parent);
        }
    }
}
