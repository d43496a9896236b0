using Obtanix.DataAccess;
using Obtanix.ToolDesigner.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Makes the checkable tree node of one setting (in the trees where settings are picked).
    /// </summary>
    public class CheckableParameterTreeNodeFactory : IParameterTreeNodeFactory
    {
        public CheckableParameterTreeNodeFactory(IParameter parameter)
        {
            Parameter = parameter;
        }

        public IParameter Parameter { get; }

        public TreeNode Build(string name, TreeNode parent)
        {
            return new CheckableParameterTreeNode(name, parent, Parameter);
        }
    }
}
