/*
 * Undoes and redoes a bounds change on a rotatable control. Instead of setting the property, it
 * passes the bounds to the node's UndoRedoBoundsChange, and the base class's Undo and Redo are not
 * called. Undo applies the stored old bounds. Redo applies the base class's NewValue, so a
 * replaced NewValue is what gets reapplied.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditRotatableControlDescriptorBoundsOperation : EditBoundsOperation
    {
        private readonly IRotatableControlDescriptor _node;
        private readonly SerializableBounds _oldValue;
        private SerializableBounds _newValue;

        public EditRotatableControlDescriptorBoundsOperation(IRotatableControlDescriptor node, string propertyName, SerializableBounds oldValue, SerializableBounds newValue)
            : base(node, propertyName, oldValue, newValue)
        {
            _node = node;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public override void Undo()
        {
            _node.UndoRedoBoundsChange(_oldValue);
        }

        public override void Redo()
        {
            _node.UndoRedoBoundsChange(NewValue);
        }
    }
}
