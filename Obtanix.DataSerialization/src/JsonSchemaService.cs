/*
 * Validates a JObject against JSON schema files kept in a JsonSchemas folder beside the executing
 * assembly. The file is chosen from the SchemaType name and a two-digit version, and is reread
 * from disk on every call. Lines that reference another schema's definitions name subschema files,
 * which are read from the same folder and preloaded into a resolver so JSchema.Parse can follow
 * those references. Validate returns validity plus every nested error flattened into one message.
 * CanResolveSchema runs the same loading and turns any exception into a false result with its
 * message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Obtanix.DataSerialization
{
    public class JsonSchemaService
    {
        public const string SchemaFolder = @"JsonSchemas\";

        public JsonSchemaValidationResult Validate(SchemaType schemaType, int schemaVersion, JObject file)
        {
            var schema = GetSchema(schemaType, schemaVersion);

            IList<ValidationError> validationError;
            // Validation still runs when the JObject is invalid; an empty error list gives an
            // empty message.
            return new JsonSchemaValidationResult(file.IsValid(schema, out validationError), GetValidationMessage(validationError));
        }

        public SchemaResolutionResult CanResolveSchema(SchemaType schemaType, int schemaVersion)
        {
            try
            {
                GetSchema(schemaType, schemaVersion);
                return new SchemaResolutionResult(true, string.Empty);
            }
            catch (Exception ex)
            {
                return new SchemaResolutionResult(false, ex.Message);
            }
        }

        public static string GenerateSchema<T>()
        {
            var generator = new JSchemaGenerator();
            var schema = generator.Generate(typeof(T));

            return JsonConvert.SerializeObject(schema, Formatting.Indented); 
        }

        private string GetSchemaFilePath(string schemaSearchPath, int version)
        {
            // For example, SchemaType.User with version 3 gives
            // JsonSchemas\ToolUserOptionsSchemaVersion03.json, because User shares the value of
            // ToolUserOptions.
            return $@"{SchemaFolder}{schemaSearchPath}SchemaVersion{version.ToString("00")}.json";
        }

        private JSchema GetSchema(SchemaType schemaType,  int version)
        {
            // The first name declared for the value: Enum.GetName may return any name of a value that has several.
            var schemaTypeIdentifier = typeof(SchemaType).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => schemaType.Equals(f.GetValue(null))).Name;
            string schemaText;

            JSchema schema;

            var filePath = GetSchemaFilePath(schemaTypeIdentifier, version);
            var fullFilePath = GetFullFilePath(filePath);

            // This plain Exception is what CanResolveSchema catches and reports.
            if (!File.Exists(fullFilePath))
                throw new Exception($"Schema not found for identifer {schemaTypeIdentifier} and version {version}");

            schemaText = File.ReadAllText(fullFilePath);

            var subschemaList = GetSubschemaNames(schemaText);

            var schemaResolver = new JSchemaPreloadedResolver();

            // A subschema that is missing on disk throws from File.ReadAllText here, without the
            // wrapping used for parse errors.
            foreach (var fileName in subschemaList)
            {
                var relativeFilePath = SchemaFolder + fileName;
                var subschemaText = File.ReadAllText(GetFullFilePath(relativeFilePath));

                // The key is the bare file name, matching how the reference is written in the base
                // schema text.
                schemaResolver.Add(new Uri(fileName, UriKind.RelativeOrAbsolute), subschemaText);
            }

            try
            {
                schema = JSchema.Parse(schemaText, schemaResolver);
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the original exception is not attached.
                throw new Exception($"Error Parsing schema file for identifier {schemaTypeIdentifier}." + Environment.NewLine + ex.Message);
            }

            if (schema is null)
                throw new Exception($"Invalid schema file for identifier {schemaTypeIdentifier}." + Environment.NewLine + "Schema is empty.");

            return schema;
        }
        
        private List<string> GetSubschemaNames(string baseSchemaText)
        {
            Regex getFileName = new Regex($"([a-zA-Z]*?)SchemaVersion[0-9][0-9].json");
            // Appends "#/definitions" (either slash) to the file-name pattern, so only lines that
            // reference a definitions section count.
            Regex findAllBaseTypeFiles = new Regex(getFileName?.ToString() + "#[\\/]definitions");

            var subschemaNames = new List<string>();

            using (StringReader sr = new StringReader(baseSchemaText))
            {
                string line;
                while((line = sr.ReadLine()) != null)
                {
                    // Only the first file name on each matching line is taken, and repeated names
                    // are added again.
                    if(findAllBaseTypeFiles.IsMatch(line))
                    {
                        // For a line containing
                        // "BaseTypesSchemaVersion01.json#/definitions/Range", this adds
                        // "BaseTypesSchemaVersion01.json".
                        subschemaNames.Add(getFileName.Match(line).Value);
                    }
                }
            }
            return subschemaNames;
        }

        private string GetValidationMessage(IList<ValidationError> validationErrors)
        {
            var errorMessage = "";

            foreach (var error in validationErrors)
            {
                if (error.Message != null)
                {
                    var errorDetails = $"  Path:'{error.Path}'. Line Number:'{error.LineNumber}'. Line Position:'{error.LinePosition}'";
                    errorMessage += error.Message + errorDetails + Environment.NewLine;
                }

                // Child errors are flattened depth-first after their parent, even when the parent
                // has no message.
                if (error.ChildErrors.Count > 0)
                    errorMessage += GetValidationMessage(error.ChildErrors);
            }

            return errorMessage;
        }

        private string GetFullFilePath(string filePath)
        {
            // The base directory comes from the assembly's CodeBase location, and backslashes are
            // swapped for the platform separator so the relative path works off Windows.
            return Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), filePath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>
    /// Result of Validate: IsValid, plus the concatenated error text, which is empty when there are
    /// no errors.
    /// </summary>
    public struct JsonSchemaValidationResult
    {
        public JsonSchemaValidationResult(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        } 
        public bool IsValid { get; private set; }
        public string Message { get; private set; }
    }
}
