/*
 * Builds property-grid metadata for a Threshold. The constructor first registers display-name
 * mappings, then builds descriptors for the label, the value source settings and the two color
 * settings. These cover the parameter and device names, the source kind, continuous updates and
 * their priority, the constant value and the value mappings. Three descriptors carry defaults:
 * Source is Parameter, ConstantValue is 0.0, and LineColor is AboveColor. AboveColor uses the
 * colored descriptor helper rather than the generic one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    class ThresholdTypeDescriptor: ControlDescriptorTypeDescriptor
    {
        public ThresholdTypeDescriptor( Threshold threshold )
        {
			// ParameterName, DeviceName, UpdateContinuously and UpdatePriority get no mapping
			// here. Their displayed names come from whatever GetDisplayablePropertyName returns
			// without a mapping.
			AddPropertyNameMapping( "Label", "Label" );
			AddPropertyNameMapping( "Source", "Value Source" );
			AddPropertyNameMapping( "ConstantValue", "Constant" );
			AddPropertyNameMapping( "LineColor", "Line Color" );
			AddPropertyNameMapping( "AboveColor", "Above Color" );
            AddPropertyNameMapping( "ValueMappings", "Value Mappings" );
            AddPropertyNameMapping( "UsesMappings", "Uses Mappings" );
			AddPropertyNameMapping( "AddingMappingsAllowed", "AddingMappingsAllowed" );
			// The mappings are all registered before this call, because GetPropertyDescriptors
			// calls GetDisplayablePropertyName for each name while this argument is evaluated.
			InitializePropertyDescriptors( GetPropertyDescriptors( threshold ) );
        }

		/// <summary>
		/// Label, LineColor and AboveColor go in the appearance category, and every other entry
		/// goes under "Value Source". The last three entries have empty descriptions.
		/// </summary>
		private PropertyDescriptorCollection GetPropertyDescriptors( Threshold threshold )
        {
            return new PropertyDescriptorCollection( new List<PropertyDescriptor>
			{ 
                CreatePropertyDescriptor(typeof(Threshold), typeof(Localize.LocalizedString), AppearanceCategoryName, "Label", GetDisplayablePropertyName("Label"), "Text that describes the threshold." ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(ParameterName), "Value Source", "ParameterName", GetDisplayablePropertyName("ParameterName"), "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application." ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(DeviceName), "Value Source", "DeviceName", GetDisplayablePropertyName("DeviceName"), "The name of the device that provides the parameter." ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(ValueSource), "Value Source", "Source", GetDisplayablePropertyName("Source"), "What type of a value is used, either a parameter driven value, or a constant value.",ValueSource.Parameter ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(bool), "Value Source", "UpdateContinuously", GetDisplayablePropertyName("UpdateContinuously"), "If set to True, causes the parameter value to be updated at a predefined rate." ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(Priority), "Value Source", "UpdatePriority", GetDisplayablePropertyName("UpdatePriority"), "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second." ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(double), "Value Source", "ConstantValue", GetDisplayablePropertyName("ConstantValue"), "If the type of the threshold is constant then this value is used to define the threshold, otherwise it is ignored.", 0.0 ),
				CreatePropertyDescriptor(typeof(Threshold), typeof(Threshold.ThresholdLineColor), AppearanceCategoryName, "LineColor", GetDisplayablePropertyName("LineColor"), "\"AboveColor\":  line color is the above color, \"BelowColor\": threshold line color is the color of the next lowest threshold or the default bar color.", Threshold.ThresholdLineColor.AboveColor ),
				CreateColoredPropertyDescriptor(typeof(Threshold), AppearanceCategoryName, "AboveColor", GetDisplayablePropertyName("AboveColor"), "The color of the bar when it goes above this threshold."),
                CreatePropertyDescriptor(typeof(Threshold), typeof(ValueMappingCollection<string, DoubleValueSourceDescriptor>), "Value Source", "ValueMappings", GetDisplayablePropertyName("ValueMappings"), "" ),
                CreatePropertyDescriptor(typeof(Threshold), typeof(bool), "Value Source", "UsesMappings", GetDisplayablePropertyName("UsesMappings"), "" ),
                CreatePropertyDescriptor(typeof(Threshold), typeof(bool), "Value Source", "AddingMappingsAllowed", GetDisplayablePropertyName("AddingMappingsAllowed"), "" ),
			}.ToArray( ) );
        }
    }
}
