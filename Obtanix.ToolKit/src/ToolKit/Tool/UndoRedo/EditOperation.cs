/*
 * Undoes and redoes a change to one named property by setting it through reflection on the
 * descriptor object: the old value is set on Undo and the new value on Redo. PropertyName is what
 * ChangeHistory compares when it merges rapid edits into one entry. Because NewValue can be set,
 * the value that Redo applies can be replaced after the operation is created.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    [ExcludeFromCodeCoverage]
    public class EditOperation<T> : IEditOperation<T>, INonGenericEditOperation
    {
        private readonly object _descriptor;
        
        // The name of the property that is being changed
        private readonly string _propertyName;
        
        // The old value for the property that's being changed
        private readonly T _oldValue;
        
        // The new property for the property being changed
        private T _newValue;

        public EditOperation(
            object descriptor, 
            string propertyName, 
            T oldValue, 
            T newValue)
        {
            _descriptor = descriptor;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public T NewValue
        {
            get
            {
                return _newValue;
            }
            set
            {
                _newValue = value;
            }
        }

        public string PropertyName => _propertyName;

        public void Undo()
        {
            // The property is looked up on the descriptor's runtime type by name on every call. If
            // no public property has that name, GetProperty returns null and the call throws,
            // which ChangeHistory then reports as an UndoRedoException.
            _descriptor.GetType().GetProperty(_propertyName).SetValue(_descriptor, _oldValue, null);
        }

        public void Redo()
        {
            _descriptor.GetType().GetProperty(_propertyName).SetValue(_descriptor, _newValue, null);
        }

        public override string ToString()
        {
            // Both values are formatted with their own ToString, so types that do not override it
            // show their type names.
            return $"Change {_propertyName} from {_oldValue} to {_newValue}";
        }
    }
}
