/*
 * Gives LookupTable3DView elements design-time behaviour: the base Designer handles selection and
 * dragging, and the selection adorner allows width-only resizing. The designer listens to its
 * table node's swap-indices events and brackets each swap between BeginAggregatingChangeOperations
 * and EndAggregatingChangeOperations on the parent designer. That way the changes made during one
 * swap are gathered under one aggregate. Subscriptions made in the constructor are removed again
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using FrameworkElement = System.Windows.FrameworkElement;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// This class provides all of the logic for handling the design
    /// time behaviors of <see cref="LookupTable3DView"/>.
    /// </summary>
    public class LookupTable3DViewDesigner : Designer
    {
        //*****************************************************************************

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTable3DViewDesigner"/> class.
        /// </summary>
        public LookupTable3DViewDesigner(FrameworkElement element,
            SelectionService selectionService,
            IContainerDesigner parentDesigner,
            Stack<IToolGraphNode> parentStack,
            IDragSource dragSource,
            IServiceProvider serviceProvider) :
            base(element, selectionService, parentDesigner, parentStack, dragSource, serviceProvider, SelectionAdorner.ResizeDirection.WidthOnly)
        {
            // TableNode casts GraphNode to LookupTable3DDescriptor, so the node behind this
            // designer must be of that type or the cast throws here.
            TableNode.SwapIndicesChanging += LookupTable3DSwapIndicesChanging;
            TableNode.SwapIndicesChanged += LookupTable3DSwapIndicesChanged;
        }

        //*****************************************************************************
        public override void Dispose()
        {
            // Guarded because TableNode is null when GraphNode is null; the handlers are removed
            // so the node's events no longer reach a disposed designer.
            if (TableNode != null)
            {
                TableNode.SwapIndicesChanging -= LookupTable3DSwapIndicesChanging;
                TableNode.SwapIndicesChanged -= LookupTable3DSwapIndicesChanged;
            }

            base.Dispose();
        }

        //*****************************************************************************
        private LookupTable3DDescriptor TableNode { get { return (LookupTable3DDescriptor)GraphNode; } }

        //*****************************************************************************
        private void LookupTable3DSwapIndicesChanging()
        {
            // With no parent designer the swap is simply not aggregated; otherwise the aggregate
            // stays open until the matching changed event closes it.
            ParentDesigner?.BeginAggregatingChangeOperations("Swap Table Indices");
        }

        //*****************************************************************************
        private void LookupTable3DSwapIndicesChanged()
        {
            ParentDesigner?.EndAggregatingChangeOperations();
        }

        //*****************************************************************************
    }
}
