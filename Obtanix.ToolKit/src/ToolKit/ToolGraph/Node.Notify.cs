using Obtanix.DataAccess;

namespace Obtanix.ToolKit.ToolGraph
{
    public abstract partial class Node
    {
        /// <summary>
        /// Tells the listeners of the sub-graph about a change once the current work on the
        /// synchronization context is done (at once when there is none), so a change made while
        /// the graph is being notified does not re-enter its listeners.
        /// </summary>
        protected void BeginNotifySubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            var context = SynchronizationContextProvider.Singleton.Context;
            if (context == null)
            {
                SignalSubGraphChanged(node, changeType);
                return;
            }
            context.Post(state => SignalSubGraphChanged(node, changeType), null);
        }
    }
}
