/*
 * Describes the property-grid rows of one event status column: header text, visibility, a
 * read-only name, width, and per-value localization for constant string columns. The constructor
 * registers internal-to-display name mappings, then builds the rows for the given mode and passes
 * them to the base. GetProperties later rebuilds the rows from the kept column.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class EventColumnTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// Kept so that GetProperties can rebuild the rows after construction.
        /// </summary>
        readonly EventStatusColumn _eventStatusColumn;
        public EventColumnTypeDescriptor( EventStatusColumn eventStatusColumn, Mode mode = Mode.Design)
        {
            _eventStatusColumn = eventStatusColumn;

            // The mappings are registered before the rows are built, since each row asks
            // GetDisplayablePropertyName for these same keys. For example, "Name" maps to
            // "ColumnName".
            AddPropertyNameMapping( "HeaderText", "Heading" );
            AddPropertyNameMapping( "Visible", "Visible" );
            AddPropertyNameMapping( "Name", "ColumnName" );
            AddPropertyNameMapping( "Width", "Width" );
            AddPropertyNameMapping( "ConstantStrings", "Localized Values" );
            
            InitializePropertyDescriptors( GetPropertyDescriptors( eventStatusColumn, mode));
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            // Each call builds a new collection, always in Design mode, whatever mode was given to
            // the constructor.
            return GetPropertyDescriptors( _eventStatusColumn, Mode.Design );
        }

        private PropertyDescriptorCollection GetPropertyDescriptors( EventStatusColumn eventStatusColumn, Mode mode)
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            propertyDescriptors.Add( CreatePropertyDescriptor( typeof( EventStatusColumn), typeof(LocalizedString ), AppearanceCategoryName, "HeaderText", GetDisplayablePropertyName( "HeaderText" ), "The text of the column header."  ) );
            propertyDescriptors.Add( CreatePropertyDescriptor( typeof( EventStatusColumn), typeof(bool), AppearanceCategoryName, "Visible", GetDisplayablePropertyName( "Visible" ), "Indicates whether the column is visible.", defaultValue: true ) );
            propertyDescriptors.Add( CreatePropertyDescriptor( typeof( EventStatusColumn), typeof(string), DataCategoryName, "Name", GetDisplayablePropertyName( "Name" ), "The name of the column as defined by the service interface.", readOnly: true ) );
            // Width is an int, but ColumnWidthTypeConverter lets the user type 'Auto' as the value
            // in the grid.
            propertyDescriptors.Add( CreatePropertyDescriptor( typeof( EventStatusColumn), typeof(int), LayoutCategoryName, "Width", GetDisplayablePropertyName( "Width" ), "The width of the column in pixels.  For automatic width based on the text, type 'Auto'", typeConverterType: typeof(ColumnWidthTypeConverter) ) );

            // The ConstantStrings row needs all three conditions: Design mode, a column that is an
            // EventStatusConstantStringColumn, and an assigned localization add-in.
            if ( mode == Mode.Design && eventStatusColumn is EventStatusConstantStringColumn && LocalizationProvider.AddInAssigned )
            {
                propertyDescriptors.Add( CreatePropertyDescriptor(typeof(EventStatusConstantStringColumn), typeof(LocalizedEventStatusConstantString),
                AppearanceCategoryName, "ConstantStrings", GetDisplayablePropertyName("ConstantStrings"), "The localization index for each possible value." ) );
            }

            return new PropertyDescriptorCollection( propertyDescriptors.ToArray() );
        }
    }
}
