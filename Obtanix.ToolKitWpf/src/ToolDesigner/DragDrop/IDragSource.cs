using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    /// <summary>
    /// Source side of a designer drag and drop; pairs with IDropTarget.
    /// </summary>
    public interface IDragSource
    {
        /// <summary>
        /// Get the suppoted drag drop effects
        /// </summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// Get the data to drag.
        /// </summary>
        /// <param name="elementDragged">Element to drag data from</param>
        /// <param name="dragStartPoint">Point relative to the drag scope</param>
        /// <returns>Data to drag</returns>
        IDataObject GetDraggableObject(Point dragStartPoint, FrameworkElement elementDragged);

        /// <summary>
        /// Determines whether the drag element is draggable, i.e. wheter <see cref="GetDraggableObject"/>
        /// creates valid data
        /// </summary>
        /// <param name="dragElement">Element to drag</param>
        /// <returns>True, if element is draggable, false else</returns>
        bool IsDraggable(FrameworkElement dragElement);

        /// <summary>
        /// Capture the (mouse) input to this drag handler.
        /// </summary>
        /// <returns>True if mouse is captured, false if another drag handler has already capture the mouse.</returns>
        bool CaptureMouse();

        /// <summary>
        /// Release the (mouse) input captured by the drag handler.
        /// </summary>
        void ReleaseMouseCapture();

        /// <summary>
        /// Called when a drag operation has failed.
        /// Usually a drag operation fails when there is no target element to receive drop within the drag scope.
        /// </summary>
        /// <param name="draggedDataObject">Data of the dragged object</param>
        void DragFailed(IDataObject draggedDataObject);
    }
}
