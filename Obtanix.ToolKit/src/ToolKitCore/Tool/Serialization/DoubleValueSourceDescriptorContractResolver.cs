/*
 * Sets conditional serialization on a DoubleValueSourceDescriptor: ConstantValue is written only
 * when Source is Constant, and the five parameter-related properties only when Source is
 * Parameter. Every other property keeps its default handling.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
	internal class DoubleValueSourceDescriptorContractResolver : IJsonContractResolver
	{
		/// <summary>
		/// Matched exactly and case-sensitively against JsonProperty.PropertyName, the name used in
		/// the JSON.
		/// </summary>
		private readonly List<string> ParameterValueSourceProperties = new List<string>
		{
			"ToolParameterName",
			"UpdateContinuously",
			"ValueMappings",
			"DataType",
			"UpdatePriority"
		};

		public void ResolveProperty(JsonProperty property)
		{
			if (property.PropertyName.Equals("ConstantValue"))
			{
				property.ShouldSerialize = new Predicate<object>(IsConstantValueSource);
			}
			else if (ParameterValueSourceProperties.Contains(property.PropertyName))
			{
				property.ShouldSerialize = new Predicate<object>(IsParameterValueSource);
			}
		}

		/// <summary>
		/// Any instance that is not a DoubleValueSourceDescriptor makes this cast throw
		/// InvalidCastException.
		/// </summary>
		private bool IsConstantValueSource(object descriptorInstance)
		{
			return ((DoubleValueSourceDescriptor)descriptorInstance).Source == ValueSource.Constant;
		}

		private bool IsParameterValueSource(object descriptorInstance)
		{
			return ((DoubleValueSourceDescriptor)descriptorInstance).Source == ValueSource.Parameter;
		}
	}
}
