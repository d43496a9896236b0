// Stand-in for Newtonsoft.Json.Schema.JSchema (Newtonsoft.Json.Schema is AGPL or paid and is not used):
// a parsed JSON schema, held as an NJsonSchema.JsonSchema, which does the parsing.
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.References;
using NJsonSchemaDocument = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema
{
    [JsonConverter(typeof(JSchemaJsonConverter))]
    public class JSchema
    {
        // NJsonSchema resolves a file reference only when the schema has a document path; this one
        // names no real file, and references resolve through the preloaded resolver alone.
        private const string DocumentPath = "schema.json";

        internal JSchema(NJsonSchemaDocument schema)
        {
            Schema = schema;
        }

        internal NJsonSchemaDocument Schema { get; }

        /// <summary>
        /// Parses a schema; each reference to another file must have been added to the resolver
        /// under the name it is referenced by.
        /// </summary>
        public static JSchema Parse(string json, JSchemaPreloadedResolver resolver)
        {
            return new JSchema(Load(json, resolver));
        }

        private static NJsonSchemaDocument Load(string json, JSchemaPreloadedResolver resolver)
        {
            return NJsonSchemaDocument.FromJsonAsync(json, DocumentPath,
                schema => new PreloadedReferenceResolver(schema, resolver)).GetAwaiter().GetResult();
        }

        private class PreloadedReferenceResolver : JsonReferenceResolver
        {
            private readonly JSchemaPreloadedResolver _resolver;

            public PreloadedReferenceResolver(NJsonSchemaDocument schema, JSchemaPreloadedResolver resolver)
                : base(new JsonSchemaAppender(schema, new DefaultTypeNameGenerator()))
            {
                _resolver = resolver;
            }

            public override Task<IJsonReference> ResolveFileReferenceAsync(string filePath, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IJsonReference>(Load(Find(filePath), _resolver));
            }

            public override Task<IJsonReference> ResolveUrlReferenceAsync(string url, CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IJsonReference>(Load(Find(url), _resolver));
            }

            private string Find(string path)
            {
                // NJsonSchema hands on a full path built from the reference; the preloaded schema is
                // the one registered under that file name.
                var text = _resolver.Find(path) ?? _resolver.Find(System.IO.Path.GetFileName(path));
                if (text == null)
                {
                    throw new JsonException($"Could not resolve schema reference '{path}'.");
                }
                return text;
            }
        }

        private class JSchemaJsonConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanConvert(Type objectType)
            {
                return typeof(JSchema).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                JToken.Parse(((JSchema)value).Schema.ToJson()).WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
