/*
 * Describes the property-grid rows of an event status control, built once in the constructor and
 * handed to the base. Device, locked column count and parameter name are present in every mode.
 * Event help, size, location and update priority appear only in Design mode, and command button
 * texts also need an assigned localization add-in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class EventStatusTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public EventStatusTypeDescriptor( EventStatusControlDescriptor descriptor, Mode mode = ControlDescriptorTypeDescriptor.Mode.Design )
        {
            // Only the locked column count gets a display name mapping. The other rows come from
            // shared helpers or pass a literal display name.
            AddPropertyNameMapping( "LockedColumnCount", "Locked Column Count" );
            InitializePropertyDescriptors( GetPropertyDescriptors( descriptor, mode ) );
        }

        private PropertyDescriptorCollection GetPropertyDescriptors( EventStatusControlDescriptor descriptor, Mode mode )
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            propertyDescriptors.Add( CreateDevicePropertyDescriptor( typeof( EventStatusControlDescriptor ) ) );
            // A uint count of the leftmost columns that stay in place while the rest scroll.
            propertyDescriptors.Add( CreatePropertyDescriptor( typeof( EventStatusControlDescriptor ), typeof( uint ), LayoutCategoryName, "LockedColumnCount", GetDisplayablePropertyName( "LockedColumnCount" ), "The number of non-scrolling columns.  Always the leftmost columns." ) );
            propertyDescriptors.Add( CreateParameterNamePropertyDescriptor( typeof( EventStatusControlDescriptor ) ) );
            if( mode == Mode.Design )
            {
                // Filed under the Help category, with the literal display name "Event Help".
                propertyDescriptors.Add(CreatePropertyDescriptor(typeof(EventStatusControlDescriptor), typeof(IEnumerable<EventHelpInformationDescriptor>), HelpCategoryName, "EventHelpDescriptors",
                    "Event Help", "Define help information for each event."));
                propertyDescriptors.Add( CreateSizePropertyDescriptor( typeof( EventStatusControlDescriptor ) ) );
                propertyDescriptors.Add( CreateLocationPropertyDescriptor( typeof( EventStatusControlDescriptor ) ) );
                propertyDescriptors.Add( CreateUpdatePriorityPropertyDescriptor( typeof( EventStatusControlDescriptor ) ) );
                //collection editor for the event buttons
                if(LocalizationProvider.AddInAssigned )
                {
                    // UITypeEditor is passed as both the editor type and the base editor type, and
                    // LocalizedStringCollectionConverter converts the collection.
                    propertyDescriptors.Add( CreatePropertyDescriptorCustomEditor( typeof(EventStatusControlDescriptor), typeof( LocalizedStringCollection ), typeof(UITypeEditor),
                        typeof(UITypeEditor), AppearanceCategoryName, "CommandButtons","CommandButtons", "Localized text on the command buttons.", typeof(LocalizedStringCollectionConverter) ) );
                }
            }

            return new PropertyDescriptorCollection( propertyDescriptors.ToArray() );
        }
    }
}
