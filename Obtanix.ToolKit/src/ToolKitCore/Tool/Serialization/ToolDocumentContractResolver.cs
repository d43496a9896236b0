using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
    /// <summary>
    /// Resolves the JSON contracts of a tool document: the default contracts, with each
    /// property of a node type handed to the resolvers of that type, which decide whether it is
    /// written (empty children, help information left out, the properties of an unused value
    /// source). The SID's [Serializable] types are written by their fields, as in a binary tool
    /// file: most of them declare that themselves, the others are written so here.
    /// </summary>
    public class ToolDocumentContractResolver : DefaultContractResolver
    {
        private static readonly List<KeyValuePair<Type, IJsonContractResolver>> Resolvers = new List<KeyValuePair<Type, IJsonContractResolver>>
        {
            new KeyValuePair<Type, IJsonContractResolver>(typeof(Node), new NodeContractResolver()),
            new KeyValuePair<Type, IJsonContractResolver>(typeof(DoubleValueSourceDescriptor), new DoubleValueSourceDescriptorContractResolver()),
            new KeyValuePair<Type, IJsonContractResolver>(typeof(LookupTable2DDescriptor), new LookupTable2DDescriptorContractResolver()),
            new KeyValuePair<Type, IJsonContractResolver>(typeof(LookupTable2DChartDescriptor), new LookupTable2DChartDescriptorContractResolver()),
            new KeyValuePair<Type, IJsonContractResolver>(typeof(LookupTable3DDescriptor), new LookupTable3DDescriptorContractResolver()),
            new KeyValuePair<Type, IJsonContractResolver>(typeof(LookupTable3DChartDescriptor), new LookupTable3DChartDescriptorContractResolver())
        };

        private readonly FieldsContractResolver _sidTypesResolver = new FieldsContractResolver();

        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            if ((contract is JsonObjectContract || contract is JsonStringContract) && objectType.IsSerializable && objectType.Assembly == typeof(ParameterName).Assembly)
            {
                return _sidTypesResolver.CreateFieldsContract(objectType);
            }
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);
            foreach (var resolver in Resolvers.Where(entry => entry.Key.IsAssignableFrom(type)).Select(entry => entry.Value))
            {
                foreach (var property in properties)
                {
                    resolver.ResolveProperty(property);
                }
            }
            return properties;
        }

        private class FieldsContractResolver : DefaultContractResolver
        {
            public FieldsContractResolver()
            {
                IgnoreSerializableAttribute = false;
            }

            public JsonObjectContract CreateFieldsContract(Type objectType)
            {
                return CreateObjectContract(objectType);
            }
        }
    }
}
