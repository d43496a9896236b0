/*
 * Builds the property-grid metadata for a buffered editing panel descriptor. The constructor
 * registers the "Title" name mapping, then passes InitializePropertyDescriptors a collection of
 * four descriptors: title, help information, location and size.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
	class BufferedEditingViewTypeDescriptor : ControlDescriptorTypeDescriptor
	{
		public BufferedEditingViewTypeDescriptor(BufferedEditingViewDescriptor descriptor)
		{
			AddPropertyNameMapping("Title", "Title");
			
			InitializePropertyDescriptors( 
			GetPropertyDescriptors(descriptor) );
		}

		private PropertyDescriptorCollection GetPropertyDescriptors(BufferedEditingViewDescriptor descriptor)
		{
			// The title is a LocalizedString in the appearance category. The list is turned into
			// an array because that is what the PropertyDescriptorCollection constructor takes,
			// and the collection keeps the list's order.
			return new PropertyDescriptorCollection( new List<PropertyDescriptor>
			{ 
				CreatePropertyDescriptor(typeof(BufferedEditingViewDescriptor), typeof(LocalizedString), AppearanceCategoryName, "Title", GetDisplayablePropertyName("Title"), "The text that describes the group of components.", true),
				CreateHelpInformationPropertyDescriptor(typeof(BufferedEditingViewDescriptor)),
				CreateLocationPropertyDescriptor(typeof(BufferedEditingViewDescriptor)),
				CreateSizePropertyDescriptor(typeof(BufferedEditingViewDescriptor)),
			}.ToArray( ) );
		}
	}
}
