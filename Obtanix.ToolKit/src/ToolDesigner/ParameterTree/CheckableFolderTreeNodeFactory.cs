using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Makes the checkable name-space nodes of the trees where settings are picked.
    /// </summary>
    public class CheckableFolderTreeNodeFactory : IParameterTreeNodeFactory
    {
        public TreeNode Build(string name, TreeNode parent)
        {
            return new CheckableFolderTreeNode(name, parent);
        }
    }
}
