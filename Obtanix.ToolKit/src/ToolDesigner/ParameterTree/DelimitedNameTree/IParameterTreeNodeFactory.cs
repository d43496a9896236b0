namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// Makes the tree node for one part of a dotted parameter name: a folder for a name space, or
    /// the node of the parameter for the last part. Null leaves the part out of the tree.
    /// </summary>
    public interface IParameterTreeNodeFactory
    {
        TreeNode Build(string name, TreeNode parent);
    }
}
