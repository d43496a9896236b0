/*
 * Builds the property-grid description of an LED descriptor. The constructor maps three property
 * names to display names and then passes the collection from GetPropertyDescriptors to
 * InitializePropertyDescriptors. That collection depends on where the descriptor sits: an LED
 * inside a parameter group gets no identifier position, size or location entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Property-grid metadata for an LED that lights in one colour while its boolean parameter is
    /// True and in another while it is False.
    /// </summary>
    internal class LedViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public LedViewDescriptorTypeDescriptor(LedViewDescriptor descriptor)
        {
            AddPropertyNameMapping(nameof(LedViewDescriptor.ReverseLogic), "Reverse Logic");
            AddPropertyNameMapping(nameof(LedViewDescriptor.TrueColor), "True Color");
            AddPropertyNameMapping(nameof(LedViewDescriptor.FalseColor), "False Color");
            // The mappings are registered before GetPropertyDescriptors runs, where
            // GetDisplayablePropertyName is called for the two colour entries.
            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(LedViewDescriptor descriptor)
        {
            // These entries come first, in the order the grid receives them: identifier, the two
            // colours, reverse logic, update settings, device, parameter and help.
            var propertyDescriptors = new List<PropertyDescriptor>
            {
                CreateIdentifierPropertyDescriptor(typeof(LedViewDescriptor)),
                CreateColoredPropertyDescriptor(typeof(LedViewDescriptor), AppearanceCategoryName, nameof(LedViewDescriptor.TrueColor),
                    GetDisplayablePropertyName(nameof(LedViewDescriptor.TrueColor)), "The color of the LED while the parameter is True."),
                CreateColoredPropertyDescriptor(typeof(LedViewDescriptor), AppearanceCategoryName, nameof(LedViewDescriptor.FalseColor),
                    GetDisplayablePropertyName(nameof(LedViewDescriptor.FalseColor)), "The color of the LED while the parameter is False."),
                CreatePropertyDescriptorDefaultDisplayName(typeof(LedViewDescriptor), typeof(bool), BehaviorCategoryName,
                    nameof(LedViewDescriptor.ReverseLogic), "When True, the LED shows the True color while the parameter is False.", false),
                CreateUpdateContinuouslyPropertyDescriptor(typeof(LedViewDescriptor)),
                CreateUpdatePriorityPropertyDescriptor(typeof(LedViewDescriptor)),
                CreateDevicePropertyDescriptor(typeof(LedViewDescriptor)),
                CreateParameterNamePropertyDescriptor(typeof(LedViewDescriptor)),
                CreateSidHelpInformationPropertyDescriptor(typeof(LedViewDescriptor))
            };
            // A parameter group sizes and places its rows itself, so these three entries are added
            // only for an LED outside a group. The check is made once, when this type descriptor
            // is constructed.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                propertyDescriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(LedViewDescriptor)));
                propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(LedViewDescriptor)));
                propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(LedViewDescriptor)));
            }
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
    }
}
