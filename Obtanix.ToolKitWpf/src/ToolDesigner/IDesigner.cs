/*
 * Base contract for a designer: checks which control descriptor it handles, exposes its tool graph
 * node, refreshes adorners, toggles drag-drop adorners and is disposable.
 */
using System;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public interface IDesigner : IDisposable
    {
        void RefreshAdorners();

        bool DesignsFor(IControlDescriptor controlDescriptor);

        void PrepareForDrag(Action requestToCopyOnDragChanged);

        void EnableDragDropAdorner();

        void DisableDragDropAdorner();

        IToolGraphNode GraphNode { get; }
    }
}
