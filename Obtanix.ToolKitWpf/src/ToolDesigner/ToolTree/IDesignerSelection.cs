using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
    /// <summary>
    /// Keeps the designer selection in step with the tool tree through navigation stacks.
    /// </summary>
    internal interface IDesignerSelection
    {
        /// <summary>
        /// The stack holds the node path starting at the tool node.
        /// </summary>
        void NavigateTo(Stack<IToolGraphNode> navigationStack);

        void ClearSelection(Stack<IToolGraphNode> navigationStack);

        /// <summary>
        /// Synchronizes the selection
        /// </summary>
        /// <param name="selectionStack">Navigation stack containing object hierarchy starting with tool node</param>
        /// <returns>True, if selection is applied, false, if there isn't an object appropriate for this selection.</returns>
        bool SynchronizeSelection(Stack<IToolGraphNode> selectionStack);

        /// <summary>
        /// Returns false when the stack does not match any selected object.
        /// </summary>
        bool Deselect(Stack<IToolGraphNode> selectionStack);
    }
}
