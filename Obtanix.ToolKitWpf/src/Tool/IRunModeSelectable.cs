/*
 * Maps a mouse event to the graph nodes it selects, and announces changed node selections through
 * an event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    public interface IRunModeSelectable
    {
        event Action<IEnumerable<Node>> SelectedNodesChanged;

        IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e);
    }
}
