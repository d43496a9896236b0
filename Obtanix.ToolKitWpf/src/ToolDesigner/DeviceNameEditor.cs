using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Edits the value for a device name using a combo box for Device Identities </summary>
    public class DeviceNameEditor : PropertyEditorBase
    {
        /// <summary> Initializes a new instance of the <see cref="DeviceNameEditor" /> class. </summary>
        public DeviceNameEditor()
        { 
            // The device-name combo box is defined entirely by this template. The class adds no
            // behaviour of its own.
            ValueTemplate = (System.Windows.DataTemplate)DataTemplatesDictionary["DeviceNameEditorTemplate"];
        }
    }
}
