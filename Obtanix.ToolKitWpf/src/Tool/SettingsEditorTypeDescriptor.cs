/*
 * Builds the property descriptors shown for a SettingsView: its localized Name under "Editor
 * Properties", and its device-to-SID specification mapping under a category of its own.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System.ComponentModel;
    using System.Linq;
    using ToolKit.Settings;

    internal class SettingsEditorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public SettingsEditorTypeDescriptor(SettingsView view)
        {
            // The mapping is registered before InitializePropertyDescriptors receives the
            // descriptors built below.
            this.AddPropertyNameMapping("Name", "Name");

            this.InitializePropertyDescriptors(this.GetPropertyDescriptors(view));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(SettingsView view)
        {
            // Both descriptors name SettingsView as the owning type and keep this order in the
            // resulting collection.
            return new PropertyDescriptorCollection(new System.Collections.Generic.List<PropertyDescriptor>
            {
                this.CreatePropertyDescriptor(typeof(SettingsView), typeof(Obtanix.Localize.LocalizedString), "Editor Properties", "Name", GetDisplayablePropertyName("Name"), "Name of the settings editor.", null, null, false, false),
                this.CreatePropertyDescriptor(typeof(SettingsView), typeof(Obtanix.DataAccess.ToolDeviceToSidSpecificationsMaps), "Device to Sid Specifications Mapping", "ToolDeviceToSidSpecificationsMaps", GetDisplayablePropertyName("ToolDeviceToSidSpecificationsMaps"), "The device to SID Specification associations.", null, null, false, false),
            }.ToArray());
        }
    }
}
