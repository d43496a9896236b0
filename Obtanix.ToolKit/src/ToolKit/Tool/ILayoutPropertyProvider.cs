using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control placed in a grid layout, which keeps its row and column settings here.
    /// </summary>
    public interface ILayoutPropertyProvider : IToolGraphNode
    {
        object LayoutProperties { get; set; }
    }
}
