using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    /// <summary>
    /// Target side of a designer drag; preview and highlight adorners must be removed after the
    /// drag ends.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Test whether or not data can be dropped on target
        /// </summary>
        /// <param name="dataObject">Data object</param>
        /// <returns>True if the object can be dropped on the target, false else</returns>
        bool AllowDrop(IDataObject dataObject);

        /// <summary>
        /// Create preview object which shows where the element will be inserted.
        /// </summary>
        void CreateDropPreviewAdorner(DragEventArgs e);

        /// <summary>
        /// Shows this drop target is selected by highlighting it.
        /// </summary>
        void CreateHighlightAdorner(DragEventArgs e);

        /// <summary>
        /// Called when a drag event occurs. Forwards argument and updates the adorners.
        /// </summary>
        /// <param name="e">Drag event arguments</param>
        void OnDragOver(object sender, DragEventArgs e);

        /// <summary>
        /// Perform drop on current drop target.
        /// </summary>
        /// <param name="e">Drag event arguments</param>
        void Drop(DragEventArgs e);

        /// <summary>
        /// Removes drop preview
        /// </summary>
        void RemoveDropPreviewAdorner();

        /// <summary>
        /// Removes the highlighting.
        /// </summary>
        void RemoveHighlightAdorner();
    }
}
