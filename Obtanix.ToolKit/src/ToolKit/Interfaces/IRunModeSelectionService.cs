using System;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Interfaces
{
    /// <summary>
    /// The components selected on the page in run mode (e.g. to copy their values).
    /// </summary>
    public interface IRunModeSelectionService
    {
        /// <summary>
        /// Raised with the selection after it changed.
        /// </summary>
        event Action<Node[]> SelectionChanged;

        Node[] SelectedNodes { get; }

        int SelectedCount { get; }

        void AddSelection(Node node);

        void ClearAllSelections();
    }
}
