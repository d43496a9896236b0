using System.Windows.Forms;

namespace Obtanix.ToolKit.WpfUtility.DragDrop
{
    /// <summary>
    /// Provides a common interface for any wpf class to allow
    /// for dragging from wpf to non wpf applications/objects.
    /// </summary>
    internal interface IDraggableObjectProvider
    {
        /// <summary>
        /// Returns a WinForms DataObject because the drag runs through WinForms DoDragDrop.
        /// </summary>
        DataObject GetDraggableObject();
    }
}
