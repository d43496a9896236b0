/*
 * Builds the property-grid metadata for a ReferenceLine. The constructor gathers a list of
 * property descriptors and hands it to the base class through InitializePropertyDescriptors. Most
 * entries sit under the "Value Source" category, which covers where the line's value comes from (a
 * device parameter or a constant), how often it refreshes, and its value mappings. The line color
 * goes under the appearance category. A Label entry is added only when the line's first parent is
 * a bar chart.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using ValueSource = Obtanix.ToolKit.Tool.ValueSource;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class ReferenceLineTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public ReferenceLineTypeDescriptor(ReferenceLine referenceLine)
        {
            // The descriptor set is computed once here from the given line, so the Label decision
            // below reflects the line's parent at construction time.
            InitializePropertyDescriptors(GetPropertyDescriptors(referenceLine));
        }

        /// <summary>
        /// Returns the descriptors in the order they were added. Every reference line gets the same
        /// list apart from the optional Label entry.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(ReferenceLine referenceLine)
        {
            var descriptors = new List<PropertyDescriptor>();
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(ParameterName), "Value Source", "ParameterName", "Parameter Name", 
                "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are " +
                "separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names " +
                "are defined by the device application."));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(DeviceName), "Value Source", "DeviceName", "Device", 
                "The name of the device that provides the parameter."));
            // By its description, ConstantValue only takes effect when Source selects a constant;
            // the parameter and device fields apply otherwise.
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(double), "Value Source", "ConstantValue", "Constant Value", 
                "If the type of the reference line is a constant then this value is used to define the reference line value, otherwise it is ignored.", 
                0.0));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(ValueSource), "Value Source", "Source", "Value Source",
                "What type of a value is used, either a parameter driven value, or a constant value."));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(bool), "Value Source", "UpdateContinuously", "Update Continuously", 
                "If set to True, causes the parameter value to be updated at a predefined rate."));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(Priority), "Value Source", "UpdatePriority", "Update Priority",
                "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second."));
            // Color goes through the colored-descriptor helper rather than the generic one and is
            // filed under the appearance category rather than Value Source.
            descriptors.Add(CreateColoredPropertyDescriptor(typeof(ReferenceLine), AppearanceCategoryName, "ReferenceLineColor", "Reference Line Color",
                "Reference line color."));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(ValueMappingCollection<string, DoubleValueSourceDescriptor>), 
                "Value Source", "ValueMappings", "Value Mappings", ""));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(bool), 
                "Value Source", "UsesMappings", "Uses Mappings", ""));
            descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(bool),
                "Value Source", "AddingMappingsAllowed", "AddingMappingsAllowed", ""));

            // Only the first parent is checked, and indexing it needs Parents to hold at least one
            // entry. A line whose first parent is a BarChartDescriptor gets a localizable Label;
            // any other line gets none.
            if (referenceLine.Parents[0] is BarChartDescriptor)
            {
                descriptors.Add(CreatePropertyDescriptor(typeof(ReferenceLine), typeof(LocalizedString), AppearanceCategoryName, "Label", "Label",
                    "Text that describes the reference line."));
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }
    }
}
