/*
 * Makes the two help-information properties of a LookupTable2DChartDescriptor optional in JSON:
 * each is written only when it is present and its IncludeInSerialization flag is true.
 */
using System;
using Newtonsoft.Json.Serialization;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	internal class LookupTable2DChartDescriptorContractResolver : IJsonContractResolver
	{
		/// <summary>
		/// Properties other than these two names are left as they are, keeping whatever
		/// ShouldSerialize they already had.
		/// </summary>
		public void ResolveProperty(JsonProperty property)
		{
			if (property.PropertyName.Equals("IndexHelpInformation"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeIndexHelpInformation);
			}
			else if (property.PropertyName.Equals("OutputHelpInformation"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeOutputHelpInformation);
			}
		}

		private bool ShouldSerializeIndexHelpInformation(object objectInstance)
		{
			LookupTable2DChartDescriptor lookupTable2DChartDescriptor = (LookupTable2DChartDescriptor)objectInstance;
			// A null help object is left out entirely rather than written as a JSON null.
			if (lookupTable2DChartDescriptor.IndexHelpInformation == null)
			{
				return false;
			}
			return lookupTable2DChartDescriptor.IndexHelpInformation.IncludeInSerialization;
		}

		private bool ShouldSerializeOutputHelpInformation(object objectInstance)
		{
			LookupTable2DChartDescriptor lookupTable2DChartDescriptor = (LookupTable2DChartDescriptor)objectInstance;
			// Same rule as for the index help: output help that is null or not flagged is omitted.
			if (lookupTable2DChartDescriptor.OutputHelpInformation == null)
			{
				return false;
			}
			return lookupTable2DChartDescriptor.OutputHelpInformation.IncludeInSerialization;
		}
	}
}
