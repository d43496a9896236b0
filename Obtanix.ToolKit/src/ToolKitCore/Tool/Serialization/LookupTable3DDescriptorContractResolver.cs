/*
 * Applies conditional serialization to the three help-information properties of a
 * LookupTable3DDescriptor. Horizontal index, vertical index and output help are each written only
 * when present and flagged with IncludeInSerialization.
 */
using System;
using Newtonsoft.Json.Serialization;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	internal class LookupTable3DDescriptorContractResolver : IJsonContractResolver
	{
		/// <summary>
		/// Each of the three names gets its own predicate; any other property of the descriptor is
		/// left alone.
		/// </summary>
		public void ResolveProperty(JsonProperty property)
		{
			if (property.PropertyName.Equals("HorizontalIndexHelpInformation"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeHorizontalIndexHelpInformation);
			}
			else if (property.PropertyName.Equals("VerticalIndexHelpInformation"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeVerticalIndexHelpInformation);
			}
			else if (property.PropertyName.Equals("OutputHelpInformation"))
			{
				property.ShouldSerialize = new Predicate<object>(ShouldSerializeOutputHelpInformation);
			}
		}

		private bool ShouldSerializeHorizontalIndexHelpInformation(object objectInstance)
		{
			LookupTable3DDescriptor lookupTable3DDescriptor = (LookupTable3DDescriptor)objectInstance;
			// A null help object yields false, so the property is dropped rather than emitted as
			// null.
			if (lookupTable3DDescriptor.HorizontalIndexHelpInformation == null)
			{
				return false;
			}
			return lookupTable3DDescriptor.HorizontalIndexHelpInformation.IncludeInSerialization;
		}

		private bool ShouldSerializeVerticalIndexHelpInformation(object objectInstance)
		{
			LookupTable3DDescriptor lookupTable3DDescriptor = (LookupTable3DDescriptor)objectInstance;
			// Vertical help is judged on its own: it can be omitted while horizontal help is
			// written, or the reverse.
			if (lookupTable3DDescriptor.VerticalIndexHelpInformation == null)
			{
				return false;
			}
			return lookupTable3DDescriptor.VerticalIndexHelpInformation.IncludeInSerialization;
		}

		private bool ShouldSerializeOutputHelpInformation(object objectInstance)
		{
			LookupTable3DDescriptor lookupTable3DDescriptor = (LookupTable3DDescriptor)objectInstance;
			// With all three helps null or unflagged, the descriptor is written without any
			// help-information property.
			if (lookupTable3DDescriptor.OutputHelpInformation == null)
			{
				return false;
			}
			return lookupTable3DDescriptor.OutputHelpInformation.IncludeInSerialization;
		}
	}
}
