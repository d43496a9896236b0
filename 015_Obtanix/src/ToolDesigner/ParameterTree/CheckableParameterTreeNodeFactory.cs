using Obtanix.DataAccess;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// Makes the checkable tree node of one setting (in the trees where settings are picked).
    /// </summary>
    public class CheckableParameterTreeNodeFactory
    {
        public CheckableParameterTreeNodeFactory(IParameter parameter)
        {
            Parameter = parameter;
        }

        public IParameter Parameter { get; }
    }
}
