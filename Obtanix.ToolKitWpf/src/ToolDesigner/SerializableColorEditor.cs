using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Edits the value for a object property using a expandable color picker </summary>
    public class SerializableColorEditor : PropertyEditorBase
    {
        /// <summary> Initializes a new instance of the <see cref="SerializableColorEditor" /> class. </summary>
        public SerializableColorEditor()
        { 
            // The editor's whole appearance comes from this shared template key, so the key must
            // exist in the dictionary or construction fails.
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["SerializableColorEditorTemplate"];
        }
    }
}
