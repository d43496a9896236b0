using Obtanix.Sid;

namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// The node of one parameter (its descriptor) in a tree of parameters by their dotted names.
    /// </summary>
    public class ParameterDescriptorTreeNode : TreeNode
    {
        public ParameterDescriptorTreeNode(string name, TreeNode parent, IParameterDescriptor parameterDescriptor) : base(name, parent)
        {
            ParameterDescriptor = parameterDescriptor;
        }

        public IParameterDescriptor ParameterDescriptor { get; }
    }
}
