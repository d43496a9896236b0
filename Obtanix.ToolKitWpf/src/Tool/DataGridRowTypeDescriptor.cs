/*
 * Builds the property descriptors exposed for a data grid row descriptor. The list is assembled in
 * a fixed order: identifier, units, description, an optional number format, group name, device and
 * parameter name. Design mode appends help information and update priority.
 */
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
   internal class DataGridRowTypeDescriptor : ControlDescriptorTypeDescriptor
   {
      /// <summary>
      /// Mode defaults to Design, which gives the fullest set of properties.
      /// </summary>
      public DataGridRowTypeDescriptor(DataGridRowDescriptor descriptor,
                                       ControlDescriptorTypeDescriptor.Mode mode = ControlDescriptorTypeDescriptor.Mode.Design)
      {
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
      }

      private PropertyDescriptorCollection GetPropertyDescriptors(DataGridRowDescriptor descriptor,
                                                                  ControlDescriptorTypeDescriptor.Mode mode)
      {
         var descriptorList = new System.Collections.Generic.List<PropertyDescriptor>();

         descriptorList.Add(CreateIdentifierPropertyDescriptor(typeof(DataGridRowDescriptor)));
         descriptorList.Add(CreateUnitsPropertyDescriptor(typeof(DataGridRowDescriptor)));
         // Description uses the default display name; GroupName below gets the explicit display
         // name "Group Name".
         descriptorList.Add(CreatePropertyDescriptorDefaultDisplayName(typeof (DataGridRowDescriptor),
                                                                     typeof (LocalizedString),
                                                                     AppearanceCategoryName,
                                                                     nameof (DataGridRowDescriptor.Description),
                                                                     "A description or help text for the parameter."));

         // Only numeric and array rows get a number format property, each declared against its own
         // row type. Every other row type gets none.
         if (descriptor is DataGridNumericRowDescriptor)
         {
            descriptorList.Add(CreateNumberFormatPropertyDescriptor(typeof(DataGridNumericRowDescriptor)));
         }
         else if (descriptor is DataGridArrayRowDescriptor)
         {
            descriptorList.Add(CreateNumberFormatPropertyDescriptor(typeof(DataGridArrayRowDescriptor)));
         }
            
         descriptorList.Add(CreatePropertyDescriptor(typeof(DataGridRowDescriptor), 
                                                     typeof(LocalizedString),
                                                     AppearanceCategoryName,
                                                     nameof(DataGridRowDescriptor.GroupName),
                                                     "Group Name", "Parameter group name."));
         descriptorList.Add(CreateDevicePropertyDescriptor(typeof(DataGridRowDescriptor)));
         descriptorList.Add(CreateParameterNamePropertyDescriptor(typeof(DataGridRowDescriptor)));

         // Other modes leave out help information and update priority, so the non-design
         // collection has two fewer entries.
         if(mode == ControlDescriptorTypeDescriptor.Mode.Design)
         {
            descriptorList.Add(CreateHelpInformationPropertyDescriptor(typeof(DataGridRowDescriptor)));
            descriptorList.Add(CreateUpdatePriorityPropertyDescriptor(typeof(DataGridRowDescriptor)));
         }

         // The collection keeps the order in which the descriptors were added.
         return new PropertyDescriptorCollection(descriptorList.ToArray());
      }
   }
}
