/*
 * Describes a check box control to a property grid. The constructor registers the displayed name
 * of ReverseLogic, builds the list of properties from the descriptor and hands that list to the
 * base class, which serves it from GetProperties. The list is built once, when the object is
 * constructed. Moving the check box into or out of a parameter group afterwards does not change
 * which layout properties are offered.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for a check box bound to a boolean parameter.
    /// </summary>
    internal class CheckBoxViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public CheckBoxViewDescriptorTypeDescriptor(CheckBoxViewDescriptor descriptor)
        {
            // Registered before the list is built because
            // CreatePropertyDescriptorDefaultDisplayName reads the mapping when it creates the
            // ReverseLogic descriptor. A mapping added after construction would not reach the
            // grid.
            AddPropertyNameMapping(nameof(CheckBoxViewDescriptor.ReverseLogic), "Reverse Logic");
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(CheckBoxViewDescriptor descriptor)
        {
            // ReverseLogic gets a default of false. The grid can then reset it to false, and it is
            // serialized only while it is true.
            var propertyDescriptors = new List<PropertyDescriptor>
            {
                CreateIdentifierPropertyDescriptor(typeof(CheckBoxViewDescriptor)),
                CreatePropertyDescriptorDefaultDisplayName(typeof(CheckBoxViewDescriptor), typeof(bool), BehaviorCategoryName,
                    nameof(CheckBoxViewDescriptor.ReverseLogic), "When True, the box is checked while the parameter is False.", false),
                CreateUpdateContinuouslyPropertyDescriptor(typeof(CheckBoxViewDescriptor)),
                CreateUpdatePriorityPropertyDescriptor(typeof(CheckBoxViewDescriptor)),
                CreateDevicePropertyDescriptor(typeof(CheckBoxViewDescriptor)),
                CreateParameterNamePropertyDescriptor(typeof(CheckBoxViewDescriptor)),
                CreateSidHelpInformationPropertyDescriptor(typeof(CheckBoxViewDescriptor))
            };
            // A check box in a parameter group is laid out by the group.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                // Only a check box outside a parameter group gets identifier position, size and
                // location. They are appended after the shared properties.
                propertyDescriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
                propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(CheckBoxViewDescriptor)));
                propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(CheckBoxViewDescriptor)));
            }
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
