/*
 * Drag source that hooks mouse events on an adorner element but measures the drag start point in a
 * container's coordinates and runs the system drag from that container. The base class handles the
 * press, the move threshold and the release. This subclass changes only where the start point
 * comes from and which element starts the drag.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class ContainerDragSourceAdapter : DragSourceAdapter
    {
        private readonly FrameworkElement _containerElement;
        private readonly Point            _adornerOffset;

        public ContainerDragSourceAdapter(FrameworkElement adornerElement, IDragSource dragSource, FrameworkElement containerElement, Point adornerOffset)
            : base(adornerElement, dragSource)
        {
            _containerElement = containerElement;
            _adornerOffset = adornerOffset;
        }

        internal override void DragSourceElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragSourceElementMouseLeftButtonDown(sender, e);

            // Example: a press at (120, 80) in the container with an adorner offset of (20, 10)
            // stores (100, 70), replacing the start point the base call just set.
            Point startLocation = e.GetPosition(_containerElement);
            startLocation.Offset(-_adornerOffset.X, -_adornerOffset.Y);
            this.DragStartLocation = startLocation;
        }

        protected override DragDropEffects DoDragDrop(FrameworkElement draggedElement, IDataObject dragObject, IDragSource dragSource)
        {
            try
            {
                return global::System.Windows.DragDrop.DoDragDrop(_containerElement, dragObject, dragSource.SupportedEffects);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ContainerDragSourceAdapter.DoDragDrop failed: " + ex.Message);
                return DragDropEffects.None;
            }
        }
    }
}
