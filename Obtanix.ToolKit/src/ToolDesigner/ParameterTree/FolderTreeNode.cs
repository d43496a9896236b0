namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A tree node that stands for a part of the dotted parameter names (a name space) and holds
    /// the nodes below it.
    /// </summary>
    public class FolderTreeNode : TreeNode
    {
        public FolderTreeNode(string name, TreeNode parent) : base(name, parent)
        {
        }
    }
}
