using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class ParameterGroupTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ParameterGroupTypeDescriptor(ParameterGroupDescriptor descriptor)
        {
            AddPropertyNameMapping("Title", "Title");
            AddPropertyNameMapping("ShowRightSeparator", "Show Right Separator");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(ParameterGroupDescriptor descriptor)
        {
            // Title and separator come first, followed by location and size, and this order is the
            // grid order.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            { 
            CreatePropertyDescriptor(typeof(ParameterGroupDescriptor), typeof(LocalizedString), AppearanceCategoryName, "Title", GetDisplayablePropertyName("Title"), "The text that describes the group.", true),
            CreatePropertyDescriptor(typeof(ParameterGroupDescriptor), typeof(bool), AppearanceCategoryName, "ShowRightSeparator", GetDisplayablePropertyName("ShowRightSeparator"), "Show a separator line on right side of the group.", true),
            CreateLocationPropertyDescriptor(typeof(ParameterGroupDescriptor)),
            CreateSizePropertyDescriptor(typeof(ParameterGroupDescriptor))}.ToArray());
        }
    }
}
