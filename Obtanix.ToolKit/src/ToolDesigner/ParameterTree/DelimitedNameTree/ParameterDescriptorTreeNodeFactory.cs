using Obtanix.Sid;

namespace Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree
{
    /// <summary>
    /// Makes the node of a parameter descriptor in a parameter tree.
    /// </summary>
    public class ParameterDescriptorTreeNodeFactory : IParameterTreeNodeFactory
    {
        private readonly IParameterDescriptor _parameterDescriptor;

        public ParameterDescriptorTreeNodeFactory(IParameterDescriptor parameterDescriptor)
        {
            _parameterDescriptor = parameterDescriptor;
        }

        public TreeNode Build(string name, TreeNode parent)
        {
            return new ParameterDescriptorTreeNode(name, parent, _parameterDescriptor);
        }
    }
}
