namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// Makes the name-space nodes of a parameter tree.
    /// </summary>
    public class FolderTreeNodeFactory : IParameterTreeNodeFactory
    {
        public TreeNode Build(string name, TreeNode parent)
        {
            return new FolderTreeNode(name, parent);
        }
    }
}
