/*
 * Supplies the property descriptors for a data grid control descriptor; only design mode exposes
 * any, namely help information, size and location.
 */
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
   internal class DataGridTypeDescriptor : ControlDescriptorTypeDescriptor
   {
      public DataGridTypeDescriptor(DataGridDescriptor descriptor,
                                    ControlDescriptorTypeDescriptor.Mode mode = ControlDescriptorTypeDescriptor.Mode.Design)
      {
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
      }

      private PropertyDescriptorCollection GetPropertyDescriptors(DataGridDescriptor descriptor,
                                                                  ControlDescriptorTypeDescriptor.Mode mode)
      {
         var descriptorList = new System.Collections.Generic.List<PropertyDescriptor>();
         // Any mode other than Design falls to default and yields an empty collection.
         switch(mode)
         {
            case Mode.Design:
               {
                  descriptorList.Add(CreateHelpInformationPropertyDescriptor(typeof(DataGridDescriptor)));
                  descriptorList.Add(CreateSizePropertyDescriptor(typeof(DataGridDescriptor)));
                  descriptorList.Add(CreateLocationPropertyDescriptor(typeof(DataGridDescriptor)));
                  break;
               }
            default:
               {
                  break;
               }
         }

         return new PropertyDescriptorCollection(descriptorList.ToArray());
      }
   }
}
