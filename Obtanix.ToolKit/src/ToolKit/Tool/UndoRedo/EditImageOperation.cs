/*
 * Records a change to a node's image property for undo and redo, and describes that change by the
 * names of the old and new images.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditImageOperation : EditOperation<SerializableImage>
    {
        /// <summary>
        /// Kept here so ToString can name the previous image.
        /// </summary>
        private SerializableImage _oldValue;
        public EditImageOperation(Node node, string propertyName, SerializableImage oldValue, SerializableImage newValue)
            : base(node, propertyName, oldValue, newValue)
        {
            _oldValue = oldValue;
        }
        public override string ToString()
        {
            // An empty or null name shows as "(none)", so clearing a property named Icon from
            // "Logo" reads "Change Icon from Logo to (none)".
            string fromValue = String.IsNullOrEmpty(_oldValue.Name) ? "(none)" : _oldValue.Name;
            string toValue = String.IsNullOrEmpty(NewValue.Name) ? "(none)" : NewValue.Name;
            return "Change " + PropertyName +
                " from " + fromValue +
                " to " + toValue;
        }

    }
}
