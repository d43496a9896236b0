/*
 * Builds the property-grid rows for an enumeration view descriptor once, in the constructor, and
 * hands them to the base class through InitializePropertyDescriptors. The rows appear in the order
 * they are added. Two parts of the list depend on state read at construction: the localized
 * Enumeration row, and the three layout rows. The descriptor is only read to choose rows and is
 * not kept afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class EnumerationViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public EnumerationViewDescriptorTypeDescriptor( EnumerationViewDescriptor descriptor )
        {
            // The collection reflects the localization add-in state and the descriptor's parenting
            // at this moment.
            InitializePropertyDescriptors( GetPropertyDescriptors( descriptor ) );
        }

        private PropertyDescriptorCollection GetPropertyDescriptors( EnumerationViewDescriptor descriptor )
        {
            List<PropertyDescriptor> propertyDescriptors = new List<PropertyDescriptor>();

            propertyDescriptors.Add( CreateIdentifierPropertyDescriptor( typeof( EnumerationViewDescriptor ) ) );
            propertyDescriptors.Add( CreateUnitsPropertyDescriptor ( typeof(EnumerationViewDescriptor)) );

            // The Enumeration row needs both conditions: an assigned localization add-in, and an
            // enumeration that reports it can be localized. If either is false, the grid shows no
            // Enumeration row.
            if(LocalizationProvider.AddInAssigned && descriptor.Enumeration.CanLocalize )
            {
                propertyDescriptors.Add( CreateEnumerationPropertyDescriptor() );
            }

            propertyDescriptors.Add( CreateUpdateContinuouslyPropertyDescriptor( typeof(EnumerationViewDescriptor )) );
            propertyDescriptors.Add( CreateUpdatePriorityPropertyDescriptor ( typeof(EnumerationViewDescriptor)) );

            propertyDescriptors.Add( CreateDevicePropertyDescriptor (typeof(EnumerationViewDescriptor)) );
            propertyDescriptors.Add( CreateParameterNamePropertyDescriptor( typeof(EnumerationViewDescriptor) ) );
            propertyDescriptors.Add( CreateSidHelpInformationPropertyDescriptor (typeof(EnumerationViewDescriptor)) );

            // Identifier position, size and location are left out when IsParentedBy reports a
            // ParameterGroupDescriptor parent, so such views expose no layout rows here.
            if( !descriptor.IsParentedBy( typeof( ParameterGroupDescriptor) ) )
            {
                propertyDescriptors.Add(CreateIdentifierPositionPropertyDescriptor());
                propertyDescriptors.Add( CreateSizePropertyDescriptor (typeof(EnumerationViewDescriptor)) );
                propertyDescriptors.Add( CreateLocationPropertyDescriptor( typeof(EnumerationViewDescriptor)) ) ;
            }

            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }

        private PropertyDescriptor CreateIdentifierPositionPropertyDescriptor()
        {
            // The arguments are owner type, property type, category, property name and
            // description. No display name is passed, unlike CreatePropertyDescriptor in the
            // sibling descriptors.
            return CreatePropertyDescriptorDefaultDisplayName(
                typeof( EnumerationViewDescriptor ),
                typeof( ToolControlViewModelBase.IdentifierPosition ),
                LayoutCategoryName,
                "IdentifierPosition",
                "Specifies the position of the Identifier text.");
        }

        private PropertyDescriptor CreateEnumerationPropertyDescriptor()
        {
            // Typed as LocalizedEnumeration and filed under Appearance next to the other localized
            // text rows.
            return CreatePropertyDescriptorDefaultDisplayName(
                typeof( EnumerationViewDescriptor ),
                typeof( LocalizedEnumeration ),
                AppearanceCategoryName,
                "Enumeration",
                "Localization indices for the enumeration.");
        }
    }
}
