using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// This class defines the attributes and filter for properties on the OnlineView class
    /// </summary>
    internal class OnlineViewTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// OnlineViewTypeDescriptor constructor
        /// </summary>
        public OnlineViewTypeDescriptor(OnlineView view)
        {
            // The mapped display names match the property names given to CreatePropertyDescriptor
            // below.
            AddPropertyNameMapping("Name", "Name");
            AddPropertyNameMapping("ToolDeviceToSidSpecificationsMaps", "SID Specifications");

            InitializePropertyDescriptors(GetPropertyDescriptors(view));
        }

        /// <summary>
        /// I'm not crazy about having these properties defined in code, but it does enable us to order
        /// the categories appropriately, which was the primary impetus.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(OnlineView view)
        {
            // Each property has its own category, so the grid shows View Properties and the device
            // mapping apart.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
            {
                CreatePropertyDescriptor(typeof(OnlineView), typeof(LocalizedString), "View Properties", "Name", GetDisplayablePropertyName("Name"), "Name of the view."),
                CreatePropertyDescriptor(typeof(OnlineView), typeof(ToolDeviceToSidSpecificationsMaps), "Device to Sid Specifications Mapping", "ToolDeviceToSidSpecificationsMaps", GetDisplayablePropertyName("ToolDeviceToSidSpecificationsMaps"), "The device to SID Specification associations.")
            }.ToArray());
        }
    }
}
