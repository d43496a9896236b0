/*
 * Exercises a JsonSerializationService subclass in three ways: polymorphic, shared-reference round
 * trips; the engine type that deserialized objects see; and validation of options text against
 * versioned schemas. FileService's Serialize and Deserialize both take their serializer from
 * GetJsonSerializer. Deserialize also places an EngineContext in the streaming context before
 * reading, so Circle's OnDeserialized callback can ask which engine built it. ValidateUserOptions
 * parses the text, reads its Version and validates the text against the User schema of that
 * version.
 */
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace Obtanix.DataSerialization.Tests
{
    public interface IShape
    {
    }

    public class Circle : IShape
    {
        public double Radius { get; set; }

        [JsonIgnore]
        public bool ReadAsJson { get; private set; }

        /// <summary>
        /// Runs after the serializer has filled the object. The test expects UsingJsonSerialization
        /// to be true under M4568Plus and false under PreM4568.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            ReadAsJson = context.UsingJsonSerialization();
        }
    }

    public class Drawing
    {
        public IShape First { get; set; }

        public IShape Second { get; set; }

        public string Note { get; set; }
    }

    /// <summary>
    /// Carried as the StreamingContext's additional object, so deserialization callbacks can read
    /// the engine type.
    /// </summary>
    public class EngineContext : ISerializationEngineTypeProvider
    {
        public EngineContext(SerializationEngineType engineType)
        {
            EngineType = engineType;
        }

        public SerializationEngineType EngineType { get; }
    }

    /// <summary>
    /// A file service built on JsonSerializationService the way 015's JsonFileService is.
    /// </summary>
    public class FileService : JsonSerializationService
    {
        public JsonSchemaValidationResult ValidateUserOptions(string text)
        {
            // The schema version is taken from the text itself, so the schema that is checked is
            // the one the text claims to follow.
            JObject jObject = GetJObjectFromText(text);
            return Validate(SchemaType.User, (int)jObject["Version"], jObject);
        }

        public SchemaResolutionResult CanResolveUserOptions(int version)
        {
            return CanResolveSchema(SchemaType.User, version);
        }

        public string Serialize(object value)
        {
            var writer = new StringWriter();
            GetJsonSerializer(new DefaultSerializationBinder()).Serialize(writer, value);
            return writer.ToString();
        }

        public T Deserialize<T>(string text, SerializationEngineType engineType)
        {
            var serializer = GetJsonSerializer(new DefaultSerializationBinder());
            // The context must be set before Deserialize is called, because OnDeserialized
            // callbacks read it while objects are being built.
            serializer.Context = new StreamingContext(StreamingContextStates.File, new EngineContext(engineType));
            using (var reader = new ToolKitJsonTextReader(new StringReader(text)))
            {
                return serializer.Deserialize<T>(reader);
            }
        }
    }

    public class DataSerializationTests
    {
        private readonly FileService _service = new FileService();

        [Fact]
        public void SerializerKeepsTypesAndSharedReferencesAndTellsTypesTheEngine()
        {
            var circle = new Circle { Radius = 2.5 };
            var text = _service.Serialize(new Drawing { First = circle, Second = circle });

            // Note is null, so the serializer leaves the property out of the text entirely.
            Assert.DoesNotContain("Note", text);

            var drawing = _service.Deserialize<Drawing>(text, SerializationEngineType.M4568Plus);
            // The IShape properties come back as Circle, and both refer to one instance. This
            // means type names and references were written and then resolved on reading.
            var first = Assert.IsType<Circle>(drawing.First);
            Assert.Same(first, drawing.Second);
            Assert.Equal(2.5, first.Radius);
            Assert.True(first.ReadAsJson);

            // Files before the JSON engine report the binary engine to the types they build.
            Assert.False(((Circle)_service.Deserialize<Drawing>(text, SerializationEngineType.PreM4568).First).ReadAsJson);
        }

        [Fact]
        public void ValidateChecksAgainstTheVersionedSchemaAndItsReferencedBaseTypes()
        {
            var valid = _service.ValidateUserOptions("{ \"Version\": 1, \"LastUsedNetworkName\": \"CAN 1\" }");
            Assert.True(valid.IsValid, valid.Message);
            Assert.Equal("", valid.Message);

            // The name's rule comes from BaseTypesSchemaVersion01.json.
            var invalid = _service.ValidateUserOptions("{\n \"Version\": 1,\n \"LastUsedNetworkName\": \"\"\n}");
            Assert.False(invalid.IsValid);
            // The line number is 3 because the name sits after two newlines in the text.
            Assert.Contains("Path:'LastUsedNetworkName'. Line Number:'3'", invalid.Message);

            var missing = _service.ValidateUserOptions("{ \"Version\": 1 }");
            Assert.False(missing.IsValid);
            Assert.Contains("LastUsedNetworkName", missing.Message);

            Assert.True(_service.CanResolveUserOptions(1).CanResolve);
            var unresolved = _service.CanResolveUserOptions(2);
            Assert.False(unresolved.CanResolve);
            // The message is compared word for word, including its spelling.
            Assert.Equal("Schema not found for identifer ToolUserOptions and version 2", unresolved.Message);
        }

        [Fact]
        public void FileTextWithLeadingWhitespaceAndATrailingNewlineIsReadAsJson()
        {
            // Surrounding white space and the CR LF ending must not stop the text from parsing as
            // JSON.
            var result = _service.ValidateUserOptions("\n  { \"Version\": 1, \"LastUsedNetworkName\": \"CAN 1\" }\r\n");
            Assert.True(result.IsValid, result.Message);
        }
    }
}
