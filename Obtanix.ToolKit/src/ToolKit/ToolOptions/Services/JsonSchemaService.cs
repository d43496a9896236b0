/*
 * Loads JSON schemas for tool and data-log option files from a folder next to the running
 * assembly, and checks option files against them. GetSchema builds the versioned file name, reads
 * the main schema, and preloads each sub-schema it references by file name so references resolve
 * offline. It then parses the schema with Newtonsoft's JSchema. IsOptionFileValid validates a
 * JObject and flattens nested validation errors into one message.
 */
namespace Obtanix.ToolKit.ToolOptions.Services
{
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Schema;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public class JsonSchemaService
    {
        /// <summary>
        /// Relative to the executing assembly's directory. The backslashes are converted to the
        /// platform separator in GetFullFilePath.
        /// </summary>
        public const string SchemaFolder = @"ToolOptions\JsonSchemas\";

        public int GetLatestSchemaVersion(OptionsType type)
        {
            // Returns 0 for any OptionsType that is not Developer, User or DataLog.
            var latestVersion = 0;

            switch (type)
            {
                case OptionsType.Developer:
                    latestVersion = ToolDeveloperOptions.LatestVersion;
                    break;
                case OptionsType.User:
                    latestVersion = ToolUserOptions.LatestVersion;
                    break;
                case OptionsType.DataLog:
                    latestVersion = DataLogOptions.LatestVersion;
                    break;
            }

            return latestVersion;
        }

        private List<string> GetSubschemaNames(string schemaText)
        {
            // Matches file names of the form <letters>OptionsSchemaVersion<two digits>.json.
            var subschemaRegex = new Regex(@"([a-zA-Z]*?)OptionsSchemaVersion[0-9][0-9].json");
            // Built from the pattern text of subschemaRegex, so a line counts only if the file
            // name is followed by #/definitions. For example, a line with
            // "CommonOptionsSchemaVersion02.json#/definitions/x" adds
            // "CommonOptionsSchemaVersion02.json".
            var absoluteGlobalsReferenceRegEx = new Regex(subschemaRegex + @"#[\/]definitions");
            var subschemas = new List<string>();

            using (var reader = new StringReader(schemaText))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (absoluteGlobalsReferenceRegEx.IsMatch(line))
                    {
                        // Only the first matching name on a line is added. A file referenced on
                        // several lines is added once for each of those lines.
                        subschemas.Add(subschemaRegex.Match(line).Value);
                    }
                }
            }

            return subschemas;
        }

        public bool IsOptionFileValid(JSchema schema, JObject file, out string validationMessage)
        {
            // The message lists every error's text, with child errors after their parent. It is an
            // empty string when the file is valid.
            var isValid = file.IsValid(schema, out IList<ValidationError> validationErrors);
            validationMessage = GetValidationMessage(validationErrors);

            return isValid;
        }

        public JSchema GetSchema(OptionsType type, int version)
        {
            JSchema schema;

            var schemaRelativePath = GetSchemaFilePath(type, version);
            var absolutePath = GetFullFilePath(schemaRelativePath);

            // The check covers only the main schema. A missing sub-schema surfaces as a file-read
            // exception in the loop below.
            if (!File.Exists(absolutePath))
            {
                throw new Exception($"Schema not found for OptionsType {type} and version {version}");
            }

            var schemaText = File.ReadAllText(absolutePath);

            var subschemaFileNames = GetSubschemaNames(schemaText);

            var jSchemaPreloadedResolver = new JSchemaPreloadedResolver();

            foreach (var name in subschemaFileNames)
            {
                var subschemaAbsolutePath = SchemaFolder + name;
                var subschema = File.ReadAllText(GetFullFilePath(subschemaAbsolutePath));
                // Each sub-schema is registered under its bare file name, the same text that
                // appears in the main schema's reference, so the parser finds it in memory.
                jSchemaPreloadedResolver.Add(new Uri(name, UriKind.RelativeOrAbsolute), subschema);
            }

            try
            {
                schema = JSchema.Parse(schemaText, jSchemaPreloadedResolver);
            }
            catch (Exception e)
            {
                // The parse error is wrapped in a new Exception, keeping only its message, and the
                // original exception is not attached as inner.
                throw new Exception($"Error Parsing schema file for OptionsType {type}." + Environment.NewLine + e.Message);
            }

            if (null == schema)
            {
                throw new Exception($"Invalid schema file for OptionsType {type}." + Environment.NewLine + "Schema is empty.");
            }

            return schema;
        }

        /// <summary>
        /// Recursive: each error's message is followed by a newline, then its children's combined
        /// text plus one extra newline. An empty list gives "".
        /// </summary>
        private string GetValidationMessage(IList<ValidationError> validationErrors)
        {
            var validationMessage = "";
            foreach (var validationError in validationErrors)
            {
                if (validationError.Message != null)
                {
                    validationMessage += validationError.Message + Environment.NewLine;
                }

                if (validationError.ChildErrors.Count > 0)
                {
                    validationMessage += GetValidationMessage(validationError.ChildErrors) + Environment.NewLine;
                }
            }

            return validationMessage;
        }

        private string GetFullFilePath(string filePath)
        {
            // Uses the assembly's CodeBase converted to a local path, so files are looked up
            // beside the deployed assembly and not in the working directory.
            return Path.Combine(
                Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath),
                filePath.Replace('\\', Path.DirectorySeparatorChar));
        }

        private string GetSchemaFilePath(OptionsType type, int version)
        {
            if (IsToolOptions(type))
            {
                // Developer and User get a "Tool" prefix, and the version is padded to two digits.
                // For example, Developer version 3 gives
                // ToolOptions\JsonSchemas\ToolDeveloperOptionsSchemaVersion03.json.
                return $@"{SchemaFolder}Tool{type}OptionsSchemaVersion{version:00}.json";
            }

            // Every other type uses its own name directly. For example, DataLog version 12 gives
            // ToolOptions\JsonSchemas\DataLogOptionsSchemaVersion12.json.
            return $@"{SchemaFolder}{type}OptionsSchemaVersion{version:00}.json";
        }

        private bool IsToolOptions(OptionsType type)
        {
            return type == OptionsType.Developer || type == OptionsType.User;
        }
    }
}
