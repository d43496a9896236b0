/*
 * An undoable change whose new value can be read and replaced.
 */
namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public interface IEditOperation<T> : IChangeOperation
    {
        T NewValue { get; set; }
    }
}
