namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A node of a tree in which settings are picked by ticking them.
    /// </summary>
    public interface ICheckableTreeNode
    {
        bool IsChecked { get; set; }
    }
}
