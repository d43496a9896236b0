using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary> Edit the value for a page. </summary>
    public class PageEditor : PropertyEditorBase
    {
        /// <summary> Initializes a new instance of the <see cref="PageEditor" /> class. </summary>
        public PageEditor()
        { 
            // Page editing is defined entirely by this template.
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["PageEditorTemplate"];
        }
    }
}
