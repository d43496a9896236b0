/*
 * Undoes and redoes gradient property changes through EditOperation and labels them by what
 * changed. If either the primary or the secondary color differs, the label ends in "color", with "
 * and type" added when the two gradients' runtime types also differ. Otherwise the label ends in
 * "type". NewValue is read when the label is built, so later updates to it change the text.
 */
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditGradientOperation : EditOperation<SerializableGradient>
    {
        private SerializableGradient _oldValue;

        public EditGradientOperation(Node node, string propertyName, SerializableGradient oldValue, SerializableGradient newValue) : base(node, propertyName, oldValue, newValue) {
            _oldValue = oldValue;
        }

        public override string ToString()
        {
            string changeMessage = $"Change {PropertyName} {_oldValue} type";
            if (!_oldValue.PrimaryColor.Equals(NewValue.PrimaryColor) || !_oldValue.SecondaryColor.Equals(NewValue.SecondaryColor))
            {
                changeMessage = $"Change {PropertyName} {_oldValue} color";
                if (_oldValue.GetType() != NewValue.GetType())
                {
                    changeMessage += " and type";
                }
            }
            return changeMessage;
        }
    }
}
