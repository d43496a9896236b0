/*
 * Records a control's bounds before and after a move or resize. Undo and Redo write the stored
 * bounds straight back to the control's descriptor.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    /// <summary>
    /// A move or resize of a control: undo and redo put back the whole bounds, location and size
    /// together.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EditBoundsOperation : EditOperation<SerializableBounds>, INonGenericEditOperation
    {
        /// <summary>
        /// The descriptor and both bounds are kept as given, and Undo and Redo read only these
        /// fields.
        /// </summary>
        private readonly IControlDescriptor _descriptor;
        private readonly SerializableBounds _oldValue;
        private readonly SerializableBounds _newValue;

        public EditBoundsOperation(IControlDescriptor descriptor, string propertyName, SerializableBounds oldValue, SerializableBounds newValue)
            : base(descriptor, propertyName, oldValue, newValue)
        {
            _descriptor = descriptor;
            PropertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public string PropertyName { get; }

        public virtual void Undo()
        {
            // Location and size are set together from the same stored bounds, so no mix of old and
            // new is left.
            _descriptor.Location = _oldValue.Location;
            _descriptor.Size = _oldValue.Size;
        }

        public virtual void Redo()
        {
            _descriptor.Location = _newValue.Location;
            _descriptor.Size = _newValue.Size;
        }

        public override string ToString()
        {
            // The undo and redo lists show this text, for example "Change Bounds" for a property
            // named Bounds.
            return "Change " + PropertyName;
        }
    }
}
