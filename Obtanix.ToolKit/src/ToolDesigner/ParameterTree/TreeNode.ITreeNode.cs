using Obtanix.ToolKit;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// The nodes of the parameter trees are shown in the multi-selection tree view.
    /// </summary>
    public partial class TreeNode : ITreeNode
    {
    }
}
