/*
 * Gives a tool properties panel a single property grid entry, its height in pixels as a double, in
 * the layout category. No display name mappings are registered, so the entry's name comes from the
 * default display name helper.
 */
using Obtanix.ToolKit.Tool;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Descriptor for a WPF tool properties panel.
    /// </summary>
    internal class ToolPropertiesPanelTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ToolPropertiesPanelTypeDescriptor(ToolPropertiesPanelDescriptor descriptor)
        {
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(ToolPropertiesPanelDescriptor descriptor)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>
            {
                CreatePropertyDescriptorDefaultDisplayName(typeof(ToolPropertiesPanelDescriptor), typeof(double), LayoutCategoryName, "Height", "The height of the control in pixels.", null)
            };

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
