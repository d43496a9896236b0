using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Shows values through SliderEditorTemplate from the shared template dictionary.
    /// </summary>
    public class SliderEditor : PropertyEditorBase
    {
        /// <summary>
        /// Creates an instance of the <see cref="SliderEditor"/> class.
        /// </summary>

        public SliderEditor()
        {
            ValueTemplate = (DataTemplate)DataTemplatesDictionary["SliderEditorTemplate"];
        }
    }
}
