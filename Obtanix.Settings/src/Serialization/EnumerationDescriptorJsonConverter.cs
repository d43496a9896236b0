/*
 * Json.NET converter that, for settings file versions 25 and 26, deserializes an enumeration
 * descriptor normally and then fills its translations from the localization lookup. It never
 * writes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings.Serialization
{
    public class EnumerationDescriptorJsonConverter : JsonConverter
    {
        private readonly int _version;
        private readonly List<int> _versionsRequiredConversion = new List<int>()
        {
            25,
            26
        };

        public EnumerationDescriptorJsonConverter(int settingsFileVersion)
        {
            _version = settingsFileVersion;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EnumerationDescriptor);
        }

        /// <summary>
        /// Json.NET reads through this converter only for versions 25 and 26; for any other version
        /// it deserializes enumeration descriptors without it.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                if (_versionsRequiredConversion.Contains(_version))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returning false makes Json.NET serialize enumeration descriptors itself, so WriteJson is
        /// not reached.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The converter takes itself out before the nested Deserialize, which would otherwise
            // select it again for the same type and recurse, and puts itself back afterwards.
            serializer.Converters.Remove(this);
            var parameter = serializer.Deserialize<EnumerationDescriptor>(reader);
            serializer.Converters.Add(this);

            // Translations are rebuilt from the deserialized descriptor rather than kept from the
            // JSON.
            parameter.Translations = LocalizedEnumeration.Get(parameter);

            return parameter;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

    }
}
