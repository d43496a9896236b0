/*
 * Property editor whose value template is the gradient editor template from the shared data
 * template dictionary.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class SerializableGradientEditor : PropertyEditorBase
    {
        public SerializableGradientEditor()
        {
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["SerializableGradientEditorTemplate"];
        }
    }
}
