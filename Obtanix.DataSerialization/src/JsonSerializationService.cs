/*
 * Base class for services that parse text into a JObject, check it against a versioned schema
 * through a JsonSchemaService, and build Json.NET serializers with one fixed set of settings.
 * CreateJsonSerializer is static, so the settings can also be used without an instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;

namespace Obtanix.DataSerialization
{
    public class JsonSerializationService
    {
        private JsonSchemaService _schemaService;

        public JsonSerializationService()
        {
            _schemaService = new JsonSchemaService();
        }

        protected JsonSchemaValidationResult Validate(SchemaType schemaType, int schemaVersion, JObject file)
        {
           return _schemaService.Validate(schemaType, schemaVersion, file);
        }
 
        protected SchemaResolutionResult CanResolveSchema(SchemaType schemaType, int schemaVersion)
        {
            return _schemaService.CanResolveSchema(schemaType, schemaVersion);
        }

        protected JsonSerializer GetJsonSerializer(ISerializationBinder serializationBinder)
        {
            return CreateJsonSerializer(serializationBinder);
        }

        public static JsonSerializer CreateJsonSerializer(ISerializationBinder serializationBinder)
        {
            // MaxDepth null removes the depth limit. Objects writes $id/$ref so shared and cyclic
            // references round-trip. Auto writes $type only when the runtime type differs from the
            // declared one, resolved through the binder. Replace rebuilds collections rather than
            // adding to values the constructor created, and nulls are omitted.
            var jsonSettings = new JsonSerializerSettings
            {
                MaxDepth = null,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                TypeNameHandling = TypeNameHandling.Auto,
                NullValueHandling = NullValueHandling.Ignore,
                SerializationBinder = serializationBinder
            };

            return JsonSerializer.Create(jsonSettings);
        }

        protected JObject GetJObjectFromText(string text)
        {
            if (IsJson(text))
            {
                return JObject.Parse(text);
            }
            else
                throw new InvalidDataException("File is not valid JSON:");
        }

        protected bool IsJson(string text)
        {
            // Only the outer braces are checked: "[1]" is rejected, while "{ bad }" passes and
            // then makes JObject.Parse throw.
            var trimmed = text.Trim();
            if (!trimmed.StartsWith("{") || !trimmed.EndsWith("}"))
            {
                return false;
            }
            return true;
        }

        protected string FormatJson(string jsonString)
        {
            try
            {
                return JToken.Parse(jsonString).ToString(Formatting.Indented);
            }
            catch
            {
                // Any parse failure returns the input unchanged rather than throwing.
                return jsonString;
            }
        }
    }

    /// <summary>
    /// Result of CanResolveSchema: the message is empty when the schema loaded and holds the
    /// exception text when it did not.
    /// </summary>
    public struct SchemaResolutionResult
    {
        public SchemaResolutionResult(bool canResolve, string message)
        {
            CanResolve = canResolve;
            Message = message;
        }

        public bool CanResolve { get; private set; }
        public string Message { get; private set; }
    }
}
