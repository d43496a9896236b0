/*
 * Describes the three editable settings of a PlotScale for the property grid: an auto-scale switch
 * and the high and low scale limits. The constructor registers spaced display names first, and
 * GetPropertyDescriptors reads them back through GetDisplayablePropertyName, so the mappings must
 * precede InitializePropertyDescriptors. There is no Mode parameter, so the same three entries are
 * built for every caller.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.TrendChart
{
   class PlotScaleTypeDescriptor : ControlDescriptorTypeDescriptor
   {
      public PlotScaleTypeDescriptor(PlotScale descriptor)
      {
         AddPropertyNameMapping("AutoScale", "Auto Scale");
         AddPropertyNameMapping("ScaleHigh", "Scale High");
         AddPropertyNameMapping("ScaleLow", "Scale Low");
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
      }

      private PropertyDescriptorCollection GetPropertyDescriptors(PlotScale descriptor)
      {
         var propertyDescriptors = new List<PropertyDescriptor>();
         {
            // AutoScale alone goes through the custom-editor overload, which pairs
            // PlotAutoScalePropertyEditor with the Actipro grid PropertyEditor type. The two
            // limits use the general helper as plain float entries.
            propertyDescriptors.Add(CreatePropertyDescriptorCustomEditor(typeof(PlotScale),
                                                                          typeof(bool),
                                                                          typeof(ToolDesigner.PropertyEditors.PlotAutoScalePropertyEditor),
                                                                          typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor),
                                                                          AppearanceCategoryName,
                                                                          "AutoScale",
                                                                          GetDisplayablePropertyName("AutoScale"),
                                                                          "Automatically adjust the vertical scale to fit the values.",
                                                                          null,
                                                                          false,
                                                                          true));
            // ScaleHigh and ScaleLow are floats and, like AutoScale, pass true as the last
            // argument, where the chart descriptors in this document pass false.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(PlotScale), typeof(float), AppearanceCategoryName, "ScaleHigh", GetDisplayablePropertyName("ScaleHigh"), "The largest vertical scale value that can be viewed.", null, null, false, true));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(PlotScale), typeof(float), AppearanceCategoryName, "ScaleLow", GetDisplayablePropertyName("ScaleLow"), "The smallest vertical scale value that can be viewed.", null, null, false, true));
         }
         return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
      }
   }
}
