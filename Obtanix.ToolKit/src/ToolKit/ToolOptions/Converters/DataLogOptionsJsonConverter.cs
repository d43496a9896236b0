/*
 * Reads data-log options JSON for old option file versions: when the version given at construction
 * is listed, Newtonsoft hands the loaded JSON to this converter to build DataLogOptions, and
 * because CanWrite is false, writing always falls back to default serialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obtanix.ToolKit.ToolOptions.Converters
{
    public class DataLogOptionsJsonConverter : JsonConverter<DataLogOptions>
    {
        private readonly int _version;
        private readonly List<int> _versionsRequiredConversion = new List<int>()
        { 1, 2, 3 };

        public DataLogOptionsJsonConverter(int optionsFileVersion)
        {
            _version = optionsFileVersion;
        }

        /// <summary>
        /// True only for versions 1, 2 and 3; for any other version Newtonsoft skips this converter
        /// and reads DataLogOptions the default way.
        /// </summary>
        public override Boolean CanRead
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

        public override Boolean CanWrite => false;

        public override DataLogOptions ReadJson(JsonReader reader, Type objectType, DataLogOptions existingValue, Boolean hasExistingValue, JsonSerializer serializer)
        {
            // Loads the whole JSON object at the reader and passes it, the serializer and the
            // version to the DataLogOptions constructor; existingValue is ignored.
            return new DataLogOptions(JObject.Load(reader), serializer, _version);
        }

        public override void WriteJson(JsonWriter writer, DataLogOptions value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
