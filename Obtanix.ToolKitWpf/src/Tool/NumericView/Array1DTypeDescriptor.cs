/*
 * Assembles the property grid entries for a one-dimensional array control and hands them to the
 * base type through InitializePropertyDescriptors. Every entry is created against
 * Array1DDescriptor. Identifier, number format, units, highlight color and device entries appear
 * in both modes. Update, help, orientation, parameter name, size and location entries are added
 * only in design mode, so any other mode gets the shorter five-entry list.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
   class Array1DTypeDescriptor : ControlDescriptorTypeDescriptor
   {
      /// <summary>
      /// Mode defaults to Design, so a caller that passes only the descriptor gets the full list of
      /// twelve entries: five common ones plus seven design-only ones.
      /// </summary>
      public Array1DTypeDescriptor(Array1DDescriptor descriptor, Mode mode = Mode.Design)
      {
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
      }

      private PropertyDescriptorCollection GetPropertyDescriptors(Array1DDescriptor descriptor, Mode mode)
      {
         var propertyDescriptors = new List<PropertyDescriptor>();
         propertyDescriptors.Add(CreateIdentifierPropertyDescriptor(typeof(Array1DDescriptor)));
         propertyDescriptors.Add(CreateNumberFormatPropertyDescriptor(typeof(Array1DDescriptor)));
         propertyDescriptors.Add(CreateUnitsPropertyDescriptor(typeof(Array1DDescriptor)));
         propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof(Array1DDescriptor), AppearanceCategoryName, "HighlightColor", "HighlightColor", "The color used to highlight the operating cells."));
         propertyDescriptors.Add(CreateDevicePropertyDescriptor(typeof(Array1DDescriptor)));
         if (mode == Mode.Design)
         {
            propertyDescriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(Array1DDescriptor)));
            propertyDescriptors.Add(CreateUpdatePriorityPropertyDescriptor(typeof(Array1DDescriptor)));
            propertyDescriptors.Add(CreateSidHelpInformationPropertyDescriptor(typeof(Array1DDescriptor)));
            // Orientation is the one entry here built with the general helper. It is typed as the
            // nested ArrayOrientation enum and placed in the layout category rather than
            // appearance.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(Array1DDescriptor), typeof(Array1DDescriptor.ArrayOrientation), LayoutCategoryName, "Orientation", "Orientation", "The orientation of the array.", null, null, false, false));
            propertyDescriptors.Add(CreateParameterNamePropertyDescriptor(typeof(Array1DDescriptor)));
            propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(Array1DDescriptor)));
            propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(Array1DDescriptor)));
         }
         return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
      }
   }
}
