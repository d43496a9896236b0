/*
 * Builds the property-grid description of a help button descriptor. It maps two property names to
 * display names and then initializes four descriptors in the order listed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for a help button, which shows its help information when pressed.
    /// </summary>
    internal class HelpButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public HelpButtonTypeDescriptor(HelpButtonDescriptor descriptor)
        {
            AddPropertyNameMapping(nameof(HelpButtonDescriptor.ShowBorder), "Show Border");
            AddPropertyNameMapping(nameof(HelpButtonDescriptor.HelpInformation), "Help Information");
            // This control shows no device, parameter or update entries, only the border, help
            // information, size and location.
            InitializePropertyDescriptors(new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptorDefaultDisplayName(typeof(HelpButtonDescriptor), typeof(bool), AppearanceCategoryName,
                    nameof(HelpButtonDescriptor.ShowBorder), "Determines if the border is drawn around the button.", true),
                CreateHelpInformationPropertyDescriptor(typeof(HelpButtonDescriptor)),
                CreateSizePropertyDescriptor(typeof(HelpButtonDescriptor)),
                CreateLocationPropertyDescriptor(typeof(HelpButtonDescriptor))
            }.ToArray()));
        }
    }
}
