using System.Collections.Generic;

namespace Obtanix.ToolKit.ToolGraph
{
    /// <summary>
    /// The children of a node in their order: for pages the page order, for controls the z-order
    /// (first is at the back).
    /// </summary>
    public class SortedNodeCollection : List<IToolGraphNode>
    {
        public SortedNodeCollection()
        {
        }

        public SortedNodeCollection(IEnumerable<IToolGraphNode> nodes)
            : base(nodes)
        {
        }
    }
}
