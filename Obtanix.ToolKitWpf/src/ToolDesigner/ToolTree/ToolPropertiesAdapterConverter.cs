/*
 * Decides which of the adapter's properties the property grid shows: GetProperties takes the full
 * descriptor list and keeps only the names in a fixed list, in the order the descriptors arrive.
 * LayoutVersion is added only while the document is not on CurrentLayout, or after it has been
 * changed through the adapter. A tool that is on CurrentLayout from the start therefore never
 * shows that setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	internal class ToolPropertiesAdapterConverter : TypeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
				
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			var properties = TypeDescriptor.GetProperties(value, attributes);

			var propertyNames = new List<string>();
			propertyNames.Add("ToolName");
			propertyNames.Add("Version");
			propertyNames.Add("Description");
			propertyNames.Add("HelpFileName");
			propertyNames.Add("ToolImageFile");
			propertyNames.Add("IsHomePageHidden");
			propertyNames.Add("IsToolPropertiesVisibleOnHomePage");
            propertyNames.Add("TrendPlotLimit");

			if (value is ToolPropertiesAdapter adapter)
			{
				if ((adapter.LayoutVersion != ToolPropertiesAdapter.LayoutVersionEnum.CurrentLayout) || adapter.HasLayoutVersionChanged)
				{
					propertyNames.Add("LayoutVersion");
				}
			}
			
			var toolProperties = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor propertyDescriptor in properties)
			{
				if (propertyNames.Contains(propertyDescriptor.Name))
				{
					toolProperties.Add(propertyDescriptor);
				}
			}

			return toolProperties;
		}
	}
}
