using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.ToolGraph
{
    public abstract partial class Node
    {
        /// <summary>
        /// The nodes of this node's graph that are of type T.
        /// </summary>
        public IEnumerable<T> GetAllNodesInGraph<T>()
        {
            return GetAllNodesInGraph().OfType<T>();
        }
    }
}
