using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Edits the value for a string using a text box. </summary>
    public class MultilineStringEditor : PropertyEditorBase
    {
        /// <summary> Initializes a new instance of the <see cref="MultilineStringEditor" /> class. </summary>
        public MultilineStringEditor()
        { 
            // Multiline editing is defined entirely by this template.
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["MultilineStringEditorTemplate"];
        }
    }
}
