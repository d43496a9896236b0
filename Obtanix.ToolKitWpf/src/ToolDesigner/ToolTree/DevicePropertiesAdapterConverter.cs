/*
 * Type converter attached to DevicePropertiesAdapter. It shows only the DeviceName property and
 * hides every other property the adapter gets from Node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	class DevicePropertiesAdapterConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// Takes the normal property set first, already filtered by the caller's attributes,
			// and then narrows it.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes);

			// Whitelist of visible properties; add a name here to show another adapter property.
			List<String> shownPropertyNames = new List<string> { nameof(DevicePropertiesAdapter.DeviceName) };

			PropertyDescriptorCollection newProperties = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor property in properties)
			{
				if (shownPropertyNames.Contains(property.Name))
				{
					newProperties.Add(property);
				}
			}
			// May be empty if the attribute filter already removed DeviceName.
			return newProperties;
		}
	}
}
