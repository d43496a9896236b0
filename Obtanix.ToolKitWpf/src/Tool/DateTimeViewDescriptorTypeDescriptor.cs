/*
 * Builds the property-grid entries for a date/time view descriptor. The constructor first
 * registers spaced display names for the two format properties, then builds the full descriptor
 * list and hands it to InitializePropertyDescriptors. Most entries come from shared base helpers.
 * The time and date formats have their own string entries in the appearance category, each with
 * its own format converter. Identifier position, size and location are offered only when the
 * descriptor is not parented by a parameter group.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class DateTimeViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public DateTimeViewDescriptorTypeDescriptor(DateTimeViewDescriptor descriptor)
        {
            // These mappings are registered before the descriptors are built, because the format
            // descriptors look up their display names by these keys through
            // GetDisplayablePropertyName.
            AddPropertyNameMapping("DateFormat", "Date Format");
            AddPropertyNameMapping("TimeFormat", "Time Format");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(DateTimeViewDescriptor descriptor)
        {
            // The list keeps the order in which entries are added, and that order is passed on to
            // the collection. Time format comes before date format.
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

            descriptors.Add(CreateIdentifierPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateTimeFormatPropertyDescriptor());
            descriptors.Add(CreateDateFormatPropertyDescriptor());
            descriptors.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateUpdatePriorityPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateDevicePropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateParameterNamePropertyDescriptor(typeof(DateTimeViewDescriptor)));
            descriptors.Add(CreateSidHelpInformationPropertyDescriptor(typeof(DateTimeViewDescriptor)));

            // Inside a ParameterGroupDescriptor the three layout entries below are left out, so
            // only the shared entries above are exposed.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                descriptors.Add(CreateIdentifierPositionPropertyDescriptor(typeof(DateTimeViewDescriptor)));
                descriptors.Add(CreateSizePropertyDescriptor(typeof(DateTimeViewDescriptor)));
                descriptors.Add(CreateLocationPropertyDescriptor(typeof(DateTimeViewDescriptor)));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// A string property in the appearance category. TimeFormatConverter is supplied as its
        /// type converter and the display name comes from the "Time Format" mapping.
        /// </summary>
        private PropertyDescriptor CreateTimeFormatPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(DateTimeViewDescriptor),
                                            typeof(string),
                                            AppearanceCategoryName,
                                            "TimeFormat",
                                            GetDisplayablePropertyName("TimeFormat"),
                                            "The format of the time component of the Date/Time value",
                                            null,
                                            typeof(TimeFormatConverter),
                                            false,
                                            false);
        }

        /// <summary>
        /// Built the same way as the time format entry, but using DateFormatConverter and the "Date
        /// Format" mapping.
        /// </summary>
        private PropertyDescriptor CreateDateFormatPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(DateTimeViewDescriptor),
                                            typeof(string),
                                            AppearanceCategoryName,
                                            "DateFormat",
                                            GetDisplayablePropertyName("DateFormat"),
                                            "The format of the date component of the Date/Time value",
                                            null,
                                            typeof(DateFormatConverter),
                                            false,
                                            false);
        }
    }
}
