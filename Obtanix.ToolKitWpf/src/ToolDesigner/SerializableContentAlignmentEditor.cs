using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Edits the value for a object property using a expandable alignment picker </summary>
    public class SerializableContentAlignmentEditor : PropertyEditorBase
    {
        /// <summary> Initializes a new instance of the <see cref="SerializableContentAlignmentEditor" /> class. </summary>
        public SerializableContentAlignmentEditor() : base()
        { 
            // The template key really does contain "Editor" twice and must match the dictionary
            // entry exactly.
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["SerializableContentAlignmentEditorEditorTemplate"];
        }
    }
}
