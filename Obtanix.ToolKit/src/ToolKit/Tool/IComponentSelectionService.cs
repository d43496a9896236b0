using System;
using System.Collections.Generic;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Selects the control at the end of a path of nodes (outermost first) in a designer, e.g.
    /// when it is picked in the tool tree or a search result.
    /// </summary>
    public interface IComponentSelectionService
    {
        /// <summary>
        /// selectionFinished is called once the control is selected (its designer may be built
        /// later), or when it cannot be.
        /// </summary>
        void SelectComponent(Stack<IToolGraphNode> selectionStack, Action selectionFinished);

        void DeselectComponent(Stack<IToolGraphNode> selectionStack);

        void ClearSelection();
    }
}
