/*
 * Builds the property grid entries for a two-dimensional lookup table chart, with separate index
 * and output settings for labels, units, number formats, update flags and priorities. The
 * constructor first registers mappings from property names to display names.
 * GetPropertyDescriptors then reads them back through GetDisplayablePropertyName while creating
 * each entry, so the mappings have to be in place before InitializePropertyDescriptors runs.
 * Labels, colors, units, formats, output scale, device and parameter name appear in both modes.
 * The update flags, priorities, size and location are added only in design mode.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool.NumericView
{
   class LookupTable2DChartTypeDescriptor : ControlDescriptorTypeDescriptor
   {
      public LookupTable2DChartTypeDescriptor(LookupTable2DChartDescriptor descriptor, Mode mode = Mode.Design)
      {
         // These mappings must come before the call at the end of the constructor, because
         // GetPropertyDescriptors looks up every display name it uses from them; placing them
         // after it would run those lookups before any mapping exists.
         AddPropertyNameMapping("PenColor", "Pen Color");
         AddPropertyNameMapping("OperatingPointColor", "Operating Point Color");
         // Several names map to themselves, so those entries keep the raw property name as display
         // text. Only pen color, operating point color and output scale get spaced names.
         AddPropertyNameMapping("IndexLabel", "IndexLabel");
         AddPropertyNameMapping("OutputLabel", "OutputLabel");
         AddPropertyNameMapping("IndexUnits", "IndexUnits");
         AddPropertyNameMapping("OutputUnits", "OutputUnits");
         AddPropertyNameMapping("OutputScale", "Output Scale");
         AddPropertyNameMapping("IndexNumberFormat", "IndexNumberFormat");
         AddPropertyNameMapping("OutputNumberFormat", "OutputNumberFormat");
         AddPropertyNameMapping("UpdateIndexContinuously", "UpdateIndexContinuously");
         AddPropertyNameMapping("UpdateOutputContinuously", "UpdateOutputContinuously");
         AddPropertyNameMapping("UpdateInputParameterPriority", "UpdateInputParameterPriority");
         AddPropertyNameMapping("UpdateIndexPriority", "UpdateIndexPriority");
         AddPropertyNameMapping("UpdateOutputPriority", "UpdateOutputPriority");
         InitializePropertyDescriptors(GetPropertyDescriptors(descriptor, mode));
      }

      private PropertyDescriptorCollection GetPropertyDescriptors(LookupTable2DChartDescriptor descriptor, Mode mode)
      {
         var propertyDescriptors = new List<PropertyDescriptor>();
         // Both axis labels are LocalizedString entries in the appearance category. Unlike the
         // units entries, they pass true in the argument that follows the description, where the
         // units entries pass null.
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "IndexLabel", GetDisplayablePropertyName("IndexLabel"), null, true, null, false, false));
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "OutputLabel", GetDisplayablePropertyName("OutputLabel"), null, true, null, false, false));
         propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof(LookupTable2DChartDescriptor), AppearanceCategoryName, "OperatingPointColor", GetDisplayablePropertyName("OperatingPointColor"), "Color of the Pen used to draw the operating point."));
         propertyDescriptors.Add(CreateColoredPropertyDescriptor(typeof(LookupTable2DChartDescriptor), AppearanceCategoryName, "PenColor", GetDisplayablePropertyName("PenColor"), "Color of the Pen used to draw the chart line."));
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "IndexUnits", GetDisplayablePropertyName("IndexUnits"), null, null, null, false, false));
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Obtanix.Localize.LocalizedString), AppearanceCategoryName, "OutputUnits", GetDisplayablePropertyName("OutputUnits"), null, null, null, false, false));
         // The index and output number formats share one description text, so the grid tells them
         // apart only by display name.
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(NumberFormat), AppearanceCategoryName, "IndexNumberFormat", GetDisplayablePropertyName("IndexNumberFormat"), "Number format for the selected value", null, null, false, false));
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(NumberFormat), AppearanceCategoryName, "OutputNumberFormat", GetDisplayablePropertyName("OutputNumberFormat"), "Number format for the selected value", null, null, false, false));
         // OutputScale is the only entry here that passes a type converter,
         // PlotScaleTypeConverter, for its nested PlotScale value, whose auto-scale, high and low
         // settings PlotScaleTypeDescriptor lists.
         propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(PlotScale), AppearanceCategoryName, "OutputScale", GetDisplayablePropertyName("OutputScale"), "The settings for the vertical scale.", null, typeof(PlotScaleTypeConverter), false, false));
         // Device and parameter name sit outside the design-mode block, so they are built in every
         // mode; Array1DTypeDescriptor, by contrast, adds parameter name only in design mode.
         propertyDescriptors.Add(CreateDevicePropertyDescriptor(typeof(LookupTable2DChartDescriptor)));
         propertyDescriptors.Add(CreateParameterNamePropertyDescriptor(typeof(LookupTable2DChartDescriptor)));
         // Everything in this block is skipped when mode is not Design, leaving eleven entries
         // instead of eighteen.
         if (mode == Mode.Design)
         {
            // Both update flags pass true after the description, and the three priorities pass
            // Priority.OneFourth in that position, so the entries within each group differ only in
            // name.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(bool), BehaviorCategoryName,
                                                              "UpdateIndexContinuously", GetDisplayablePropertyName("UpdateIndexContinuously"),
                                                              "If set to True, causes the parameter value to be updated at a predefined rate.",
                                                              true, null, false, false));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(bool), BehaviorCategoryName,
                                                              "UpdateOutputContinuously", GetDisplayablePropertyName("UpdateOutputContinuously"),
                                                              "If set to True, causes the parameter value to be updated at a predefined rate.",
                                                              true, null, false, false));
            // Input parameter, index and output each get their own priority entry in the behavior
            // category, and all three share the same description text.
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Priority), BehaviorCategoryName,
                                                              "UpdateInputParameterPriority", GetDisplayablePropertyName("UpdateInputParameterPriority"),
                                                              "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.",
                                                              Priority.OneFourth, null, false, false));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Priority), BehaviorCategoryName,
                                                              "UpdateIndexPriority", GetDisplayablePropertyName("UpdateIndexPriority"),
                                                              "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.",
                                                              Priority.OneFourth, null, false, false));
            propertyDescriptors.Add(CreatePropertyDescriptor(typeof(LookupTable2DChartDescriptor), typeof(Priority), BehaviorCategoryName,
                                                              "UpdateOutputPriority", GetDisplayablePropertyName("UpdateOutputPriority"),
                                                              "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.",
                                                              Priority.OneFourth, null, false, false));
            // Size and location come last and only in design mode, as in Array1DTypeDescriptor.
            propertyDescriptors.Add(CreateSizePropertyDescriptor(typeof(LookupTable2DChartDescriptor)));
            propertyDescriptors.Add(CreateLocationPropertyDescriptor(typeof(LookupTable2DChartDescriptor)));
         }
         return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
      }
   }
}
