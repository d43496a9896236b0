/*
 * Keeps one page or folder's visibility flag for each value that a boolean or enumerated-integer
 * parameter can take, plus a "<Value Unavailable>" entry and, for enumerations, an "<Else>" entry.
 * The descriptor constructor fills every key with true, and the converting constructor copies
 * flags from an older map onto a new descriptor, reporting keys that have disappeared. The map is
 * saved both through ISerializable and through opt-in JSON properties. After a binary load, legacy
 * key names are renamed to the current ones once the document context raises
 * DeserializationFinished. Lookups try the exact value text first and then fall back to "<Else>".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PageContainerVisibilityMap : ISerializable
    {
        /// <summary>
        /// Format arguments: {0} is the dropped value key, {1} is the parameter name and {2} is the
        /// page container's display name.
        /// </summary>
        private const string SpecificationChangedDataTypeChangedMessage = "The parameter value {0} no longer exists for {1}. " +
                                                                          "Page/folder visibility configuration has been " +
                                                                          "modified for page/folder {2}.";

        // Do not change these words since they're saved in customer existing ATS files.
        private const string LegacyValueUnavailableIdentifier = "VisCtrlInactive";
        /// <summary>
        /// Older saved maps use these legacy key names, and BinaryDeserializationFinished moves
        /// their flags under the current names below.
        /// </summary>
        private const string LegacyElseIdentifier = "Else";
        private const string ValueUnavailableIdentifier = "<Value Unavailable>";
        public const string ElseIdentifier = "<Else>";

        /// <summary>
        /// Builds default keys, all visible: a boolean descriptor yields "True", "False" and
        /// "&lt;Value Unavailable&gt;", while an enumeration with elements A and B yields A, B,
        /// "&lt;Else&gt;" and "&lt;Value Unavailable&gt;". Boolean maps get no "&lt;Else&gt;"
        /// entry, so an unknown value text makes GetVisibleValue throw. Two elements with the same
        /// ToString text would make Dictionary.Add throw.
        /// </summary>
        public PageContainerVisibilityMap(ParameterDescriptor parameterDescriptor)
        {
            ParameterDescriptor = parameterDescriptor;
            ValueMap = new Dictionary<String, bool>();

            if (!(ParameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor) &&
                !(ParameterDescriptor.DataTypeDescriptor is BooleanDescriptor))
            {
                throw new ArgumentException("The data type for the parameter is not supported.");
            }
            
            if (ParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                ValueMap.Add(Boolean.TrueString, true);
                ValueMap.Add(Boolean.FalseString, true);
            }
            else
            {
                foreach (EnumerationDescriptor.EnumerationElement enumerationEntry in 
                    ((EnumeratedIntegerDescriptor)ParameterDescriptor.DataTypeDescriptor).Enumeration.Elements)
                {
                    ValueMap.Add(enumerationEntry.ToString(), true);
                }

                ValueMap.Add(ElseIdentifier, true);
            }

            ValueMap.Add(ValueUnavailableIdentifier, true);
        }

        /// <summary>
        /// Starts from the default keys for the new descriptor and copies flags for keys that still
        /// exist; keys new to the descriptor stay true. Example: an old map {A:false, B:true,
        /// &lt;Else&gt;:false} and a new enumeration A, C give A false, C true, &lt;Else&gt; false,
        /// with B reported. A null report skips messages silently.
        /// </summary>
        public PageContainerVisibilityMap(ParameterDescriptor parameterDescriptor,
                                          PageContainerVisibilityMap originalMap,
                                          IUserMessages specificationChangedReport,
                                          Guid pageGuid)
            : this(parameterDescriptor)
        {
            foreach (string valueName in originalMap.ValueMap.Keys)
            {
                if (ValueMap.ContainsKey(valueName))
                {
                    ValueMap[valueName] = originalMap.ValueMap[valueName];
                }
                else
                {
                    specificationChangedReport?.AddMessage(string.Format(SpecificationChangedDataTypeChangedMessage,
                        valueName, parameterDescriptor.Name, specificationChangedReport.View.GetPageContainer(pageGuid).DisplayName));
                }
            }
        }

        // This is a no-op since constructors parameters are not deserialized but this is needed for json deserialization
        [JsonConstructor]
        public PageContainerVisibilityMap()
        {
        }

        #region Serialization / De-Serialization

        /// <summary>
        /// The key strings must match those written by GetObjectData and those already stored in
        /// saved documents. The dictionary may not be filled in yet while this constructor runs, so
        /// legacy key renaming waits for DeserializationFinished. Without a
        /// DocumentSerializationContext, the renaming never happens.
        /// </summary>
        public PageContainerVisibilityMap(SerializationInfo info, StreamingContext context)
        {
            // Use a generic deserialize context to receive notification that deserialization has completed

            var documentSerializationContext = context.Context as DocumentSerializationContext;
            if (documentSerializationContext != null)
            {
                documentSerializationContext.DeserializationFinished += BinaryDeserializationFinished;
            }

            ParameterDescriptor = (ParameterDescriptor)info.GetValue("<ParameterDescriptor>k__BackingField", typeof(ParameterDescriptor));
            ValueMap = (Dictionary<String, bool>)info.GetValue("<ValueMap>k__BackingField", typeof(Dictionary<String, bool>));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("<ParameterDescriptor>k__BackingField", ParameterDescriptor);
            info.AddValue("<ValueMap>k__BackingField", ValueMap);
        }

        /// <summary>
        /// Example: {"VisCtrlInactive": false} becomes {"&lt;Value Unavailable&gt;": false}. If a
        /// map held both the legacy key and the current key, Add would throw ArgumentException.
        /// </summary>
        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            if (ValueMap.ContainsKey(LegacyValueUnavailableIdentifier))
            {
                ValueMap.Add(ValueUnavailableIdentifier, ValueMap[LegacyValueUnavailableIdentifier]);
                ValueMap.Remove(LegacyValueUnavailableIdentifier);
            }

            if (ValueMap.ContainsKey(LegacyElseIdentifier))
            {
                ValueMap.Add(ElseIdentifier, ValueMap[LegacyElseIdentifier]);
                ValueMap.Remove(LegacyElseIdentifier);
            }
        }

        #endregion

        [JsonProperty(PropertyName = "ParameterDescriptor")]
        public ParameterDescriptor ParameterDescriptor { get; private set; }

        [JsonProperty(PropertyName = "ValueMap")]
        public Dictionary<String, bool> ValueMap { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException if the entry is missing; maps built by either descriptor
        /// constructor always contain it.
        /// </summary>
        public bool ValueUnavailableValue
        {
            get { return ValueMap[ValueUnavailableIdentifier]; }
        }

        /// <summary>
        /// Example: for the map {A:false, &lt;Else&gt;:true}, "A" returns false and "Z" returns
        /// true. A map without "&lt;Else&gt;" throws for any value it does not list.
        /// </summary>
        public bool GetVisibleValue(string value)
        {
            if (ValueMap.ContainsKey(value))
            {
                return ValueMap[value];
            }

            if (ValueMap.ContainsKey(ElseIdentifier))
            {
                return ValueMap[ElseIdentifier];
            }

            // Should never get here however just in case
            throw new ArgumentException("Value was not found in value map");
        }
    }
}
