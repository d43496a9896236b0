using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Completes controls pasted from the clipboard once they stand in the tool: the clipboard
    /// reads them as a file is read, and like the nodes of an opened tool each node of a pasted
    /// control is told that reading has finished, now that it has its parents.
    /// </summary>
    internal static class PasteAdapter
    {
        public static void FinishPasteOperation(IToolGraphNode pasteTarget, IControlDescriptor[] pastedDescriptors)
        {
            if (pasteTarget == null || pastedDescriptors == null)
            {
                return;
            }
            foreach (var pastedNode in pastedDescriptors)
            {
                if (!(pastedNode is IToolGraphNode graphNode) || !pasteTarget.Children.Contains(graphNode))
                {
                    continue;
                }
                graphNode.ForEachNodeInGraph<IToolGraphNode>(node =>
                {
                    node.DeserializationFinished();
                    return true;
                });
            }
        }
    }
}
