/*
 * Builds the property descriptors shown for a string view descriptor. Six common properties are
 * always listed. Position, size and location are added only when the view is not inside a
 * parameter group, and the auto-size flag is added only for layout versions above zero. For
 * example, layoutVersion 0 inside a group gives 6 descriptors, while layoutVersion 1 outside any
 * group gives 10.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using ToolKit.Tool;

    internal class StringViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public StringViewDescriptorTypeDescriptor(StringViewDescriptor descriptor, int layoutVersion)
        {
            // Maps AutoSizeValue to the display name "Auto Size Value" before the descriptors are
            // built.
            this.AddPropertyNameMapping(nameof(StringViewDescriptor.AutoSizeValue), "Auto Size Value");
            this.InitializePropertyDescriptors(this.GetPropertyDescriptors(descriptor, layoutVersion));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(StringViewDescriptor descriptor, int layoutVersion)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            propertyDescriptors.Add(this.CreateIdentifierPropertyDescriptor(typeof(StringViewDescriptor)));
            propertyDescriptors.Add(this.CreateUpdateContinuouslyPropertyDescriptor(typeof(StringViewDescriptor)));
            propertyDescriptors.Add(this.CreateUpdatePriorityPropertyDescriptor(typeof(StringViewDescriptor)));
            propertyDescriptors.Add(this.CreateDevicePropertyDescriptor(typeof(StringViewDescriptor)));
            propertyDescriptors.Add(this.CreateParameterNamePropertyDescriptor(typeof(StringViewDescriptor)));
            propertyDescriptors.Add(this.CreateSidHelpInformationPropertyDescriptor(typeof(StringViewDescriptor)));

            // Inside a ParameterGroupDescriptor these three layout properties are omitted.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                propertyDescriptors.Add(this.CreateIdentifierPositionPropertyDescriptor(typeof(StringViewDescriptor)));
                propertyDescriptors.Add(this.CreateSizePropertyDescriptor(typeof(StringViewDescriptor)));
                propertyDescriptors.Add(this.CreateLocationPropertyDescriptor(typeof(StringViewDescriptor)));
            }

            if (layoutVersion > 0)
            {
                // The AutoSizeValue property is a bool placed in the layout category.
                propertyDescriptors.Add(this.CreatePropertyDescriptor(typeof(StringViewDescriptor), typeof(bool), LayoutCategoryName, nameof(StringViewDescriptor.AutoSizeValue), GetDisplayablePropertyName(nameof(StringViewDescriptor.AutoSizeValue)), "Controls whether the value text box is autosized to fit the string parameter. If false, the value text box will use all available space.", null, null, false, false));
            }

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
