using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// This class is a type descriptor for <see cref="Bar"/> objects.
    /// </summary>
    /// <seealso cref="ControlDescriptorTypeDescriptor"/>
    internal class BarTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the BarTypeDescriptor class.
        /// </summary>
        /// <param name="bar">
        /// The bar to make accessible through the ToolKit API.
        /// </param>
        public BarTypeDescriptor( Bar bar )
        {

            #region Property Name Map Initialization
            // Label and Enumeration are mapped to themselves so the ToolKit API exposes them under
            // their own names.
            this.AddPropertyNameMapping( nameof(Bar.Label), nameof(Bar.Label) ); // Property for the name of the bar 
            this.AddPropertyNameMapping( nameof(Bar.Enumeration), nameof(Bar.Enumeration));// Property for the enumeration type 
            #endregion

            #region Property Description Initialization
            // Descriptors are built from the bar passed in, before any other use of this type
            // descriptor.
            this.InitializePropertyDescriptors(this.GetPropertyDescriptors(bar));
            #endregion

        }
        #endregion

        #region Property Initializing
        /// <summary>
        /// Gets the available properties.
        /// </summary>
        /// <returns>Property collection of the available properties.</returns>
        private PropertyDescriptorCollection GetPropertyDescriptors(Bar bar )
        {
            var propertyDescriptors = new List<PropertyDescriptor>();

            // Appearance Category
            propertyDescriptors.Add(this.CreatePropertyDescriptor(typeof(Bar), typeof(LocalizedString), AppearanceCategoryName,
                nameof(Bar.Label), GetDisplayablePropertyName(nameof(Bar.Label)), "Text that describes the bar.", control: null));

            // Data Category
            propertyDescriptors.Add(this.CreatePropertyDescriptor(typeof(Bar), typeof(ParameterName), DataCategoryName,
                nameof( Bar.ParameterName), visibleName: GetDisplayablePropertyName(nameof(Bar.ParameterName)),
                "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  " +
                "Periods within a name are represented with two periods ('..'). " +
                "Parameter names are defined by the device application.", readOnly: true));
            // Parameter and device names are read-only here; only Label and Enumeration are
            // editable through this descriptor.
            propertyDescriptors.Add(this.CreatePropertyDescriptor(typeof(Bar), typeof(DeviceName), DataCategoryName,
                nameof(Bar.DeviceName), visibleName: GetDisplayablePropertyName(nameof(Bar.DeviceName)),
                "The name of the device that provides the parameter.", readOnly: true));
            // Appearance Category
            propertyDescriptors.Add(this.CreatePropertyDescriptor(typeof(Bar), typeof(LocalizedEnumeration), AppearanceCategoryName,
                 nameof( Bar.Enumeration), GetDisplayablePropertyName(nameof(Bar.Enumeration)), "Localization indices for the enumeration. Available if the parameter is Enumerated Integeror the parameter is a computed parameter, based on Enumerated Integer", control: null));
            // The array copy fixes the set and order of properties shown.
            return new PropertyDescriptorCollection(propertyDescriptors.ToArray());
        }
        #endregion
    }
}
