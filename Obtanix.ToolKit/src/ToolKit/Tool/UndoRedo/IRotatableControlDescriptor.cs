namespace Obtanix.ToolKit.Tool.UndoRedo
{
    /// <summary>
    /// A control that can be turned: its bounds are those of the turned control, so undo and redo
    /// hand them back to the control to apply rather than setting location and size directly.
    /// </summary>
    public interface IRotatableControlDescriptor : IControlDescriptor
    {
        void UndoRedoBoundsChange(SerializableBounds bounds);
    }
}
