/*
 * Writes a dictionary from event-status command descriptors to localized strings as a JSON array
 * of objects, and reads it back into a dictionary. Each key/value pair becomes an entry with
 * CommandDescriptor and CommandValue properties. This lets the descriptor key be serialized in
 * full as an object rather than as a property name. The serializer handles both parts of each
 * entry, so their own converters apply.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKitCore.Tool.Serialization.Json
{
    public class EventStatusLocalizedCommandsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only this exact closed generic type matches; a derived dictionary type does not.
            return objectType == typeof(Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null deserializes to a null list here and is read back as a null dictionary.
            List<LocalizedCommandSerializableEntry> serializableCommands = serializer.Deserialize<List<LocalizedCommandSerializableEntry>>(reader);

            if (serializableCommands == null)
            {
                return null;
            }

            var localizedCommands = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();

            foreach (LocalizedCommandSerializableEntry entry in serializableCommands)
            {
                // Add throws on a key that is already present, so two array entries with equal
                // descriptors make the read fail. Whether two descriptors are equal depends on
                // CommandDescriptor's own equality.
                localizedCommands.Add(entry.CommandDescriptor, entry.CommandValue);
            }

            return localizedCommands;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var localizedCommandsDescriptor = new List<LocalizedCommandSerializableEntry>();

            // Entries are written in the dictionary's enumeration order, and ReadJson adds them
            // back in the order of the array.
            foreach (KeyValuePair<EventStatusDescriptor.CommandDescriptor, LocalizedString> entry in value as Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>)
            {
                localizedCommandsDescriptor.Add(new LocalizedCommandSerializableEntry { CommandDescriptor = entry.Key, CommandValue = entry.Value });
            }

            serializer.Serialize(writer, localizedCommandsDescriptor);
        }

        /// <summary>
        /// With OptIn, only the two JsonProperty-marked members are written.
        /// </summary>
        [JsonObjectAttribute(MemberSerialization.OptIn)]
        internal class LocalizedCommandSerializableEntry
        {
            [JsonPropertyAttribute(PropertyName = "CommandDescriptor")]
            public EventStatusDescriptor.CommandDescriptor CommandDescriptor { get; set; }

            [JsonPropertyAttribute(PropertyName = "CommandValue")]
            public LocalizedString CommandValue { get; set; }
        }
    }
}
