/*
 * Undoes and redoes changes to an Animation property through the reflection-based EditOperation,
 * and describes them by animation name. A null or empty name shows as "(none)", so clearing an
 * animation named Blink reads "Change Animation from Blink to (none)".
 */
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditAnimationOperation : EditOperation<Animation>
    {
        private Animation _oldValue;

        public EditAnimationOperation(Node node, string propertyName, Animation oldValue, Animation newValue)
            : base(node, propertyName, oldValue, newValue)
        {
            _oldValue = oldValue;
        }

        public override string ToString()
        {
            string oldName = string.IsNullOrEmpty(_oldValue.Name) ? "(none)" : _oldValue.Name;
            string newName = string.IsNullOrEmpty(NewValue.Name) ? "(none)" : NewValue.Name;
            return "Change " + PropertyName + " from " + oldName + " to " + newName;
        }
    }
}
