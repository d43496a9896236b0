/*
 * Describes the editable properties of a double value source to the Actipro property grid. Each
 * property gets a display name, a category and a help text, and the parameter and device names
 * also get custom editors. Display names are registered in the constructor and then read back
 * through GetDisplayablePropertyName while the descriptor list is built, so the registrations must
 * come before InitializePropertyDescriptors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class DoubleValueSourceTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public DoubleValueSourceTypeDescriptor(DoubleValueSourceDescriptor valueSourceDescriptor)
        {
            // Some names map to themselves, such as ValueMappings and AddingMappingsAllowed, so
            // their grid label is the raw property name.
            AddPropertyNameMapping("ConstantValue", "Constant Value");
            AddPropertyNameMapping("Source", "Value Source");
            AddPropertyNameMapping("ValueMappings", "ValueMappings");
            AddPropertyNameMapping("UsesMappings", "Uses Mappings");
            AddPropertyNameMapping("AddingMappingsAllowed", "AddingMappingsAllowed");

            // The mappings above must already exist here, because GetPropertyDescriptors resolves
            // labels through them.
            InitializePropertyDescriptors(GetPropertyDescriptors(valueSourceDescriptor));
        }

        /// <summary>
        /// Builds nine property descriptors. All of them sit in the "Value Source Data" category
        /// except Source, which sits in "Value Source". ConstantValue, ValueMappings, UsesMappings
        /// and AddingMappingsAllowed pass an empty help text.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(DoubleValueSourceDescriptor valueSourceDescriptor)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptorCustomEditor(typeof (DoubleValueSourceDescriptor), typeof (ParameterName), typeof (FilteredParameterDescriptorEditor), typeof (PropertyEditor), "Value Source Data", "ParameterName", "Parameter Name",
                    "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.",
                    null, false, false),
                CreatePropertyDescriptorCustomEditor(typeof (DoubleValueSourceDescriptor), typeof (DeviceName), typeof (DeviceNameEditor), typeof (PropertyEditor), "Value Source Data", "DeviceName", "Device",
                    "The name of the device that provides the parameter.",
                    null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (double), "Value Source Data", "ConstantValue", GetDisplayablePropertyName("ConstantValue"), "",
                    null, null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (ValueSource), "Value Source", "Source", GetDisplayablePropertyName("Source"),
                    "What type of a value is used, either a parameter driven value, or a constant value.",
                    null, null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (bool), "Value Source Data", "UpdateContinuously", "Update Continuously",
                    "If set to True, causes the parameter value to be updated at a predefined rate.",
                    null, null,
                    false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor),
                    typeof (Priority), "Value Source Data", "UpdatePriority", "Update Priority",
                    "Sets the rate that the parameter updates when set to update continuously.  Default = 250 ms, Low = 1 second.",
                    Priority.Default,
                    null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (ValueMappingCollection<string, DoubleValueSourceDescriptor>), "Value Source Data", "ValueMappings", GetDisplayablePropertyName("ValueMappings"), "",
                    null, null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (bool), "Value Source Data", "UsesMappings", GetDisplayablePropertyName("UsesMappings"), "",
                    null, null, false, false),
                CreatePropertyDescriptor(typeof (DoubleValueSourceDescriptor), typeof (bool), "Value Source Data", "AddingMappingsAllowed", GetDisplayablePropertyName("AddingMappingsAllowed"), "",
                    null, null, false, false),
            }.ToArray());
        }
    }
}
