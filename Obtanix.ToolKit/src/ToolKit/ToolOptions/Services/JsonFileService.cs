/*
 * Maps each option kind to a file extension and a schema, and loads and saves option files as
 * JSON. Loading swaps the path's extension for the kind's one, reads the text and its Version
 * field, validates against that kind's schema for that version and then deserializes. User and
 * data-log options go through a serializer carrying a versioned context and a type-specific
 * converter; developer options go through plain JsonConvert. Saving serializes the options and
 * writes formatted JSON beside the given path under the kind's extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Obtanix.DataSerialization;
using Obtanix.ToolKit.ToolOptions.Converters;
using Obtanix.ToolKitCore.ToolOptions;
using Obtanix.ToolKitCore.ToolOptions.Converters;

namespace Obtanix.ToolKit.ToolOptions.Services
{
    public class JsonFileService : JsonSerializationService
    {
        public JsonFileService() { }

        public const string ToolFileExtension = ".wtool";
        public const string SealedToolFileExtension = ".wstool";
        public const string DeveloperOptionsFileExtension = ".wdevop";
        public const string UserOptionsFileExtension = ".wusop";
        public const string DataLogOptionsFileExtension = ".wdlop";

        /// <summary>
        /// Any OptionsType other than Developer, User or DataLog throws here, so path building and
        /// saving fail for it.
        /// </summary>
        private string GetFileExtension(OptionsType type)
        {
            switch (type)
            {
                case OptionsType.Developer:
                    return DeveloperOptionsFileExtension;
                case OptionsType.User:
                    return UserOptionsFileExtension;
                case OptionsType.DataLog:
                    return DataLogOptionsFileExtension;
                default:
                    throw new NotSupportedException(string.Format("Getting File Extension for OptionsType {0} is not supported.", type));
            }
        }

        /// <summary>
        /// Any exception while building the path, such as an empty path or an unsupported type, is
        /// reported as a missing file.
        /// </summary>
        public bool OptionFileExists(OptionsType type, string path)
        {
            try
            {
                if (File.Exists(GetOptionFilePath(type, path)))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private string GetOptionFilePath(OptionsType type, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new Exception("Options file path not defined");
            }
            // Example: "C:\tools\pump.wtool" with OptionsType.User becomes "C:\tools\pump.wusop".
            // A path with no extension gives an empty old value, which makes string.Replace throw
            // ArgumentException.
            return filePath.Replace(Path.GetExtension(filePath), GetFileExtension(type));
        }

        public IOptions LoadOptions(OptionsType type, string path)
        {
            try
            {
                string optionsFilePath = GetOptionFilePath(type, path);
                if (!File.Exists(optionsFilePath))
                {
                    throw new FileNotFoundException(string.Format("Option file for OptionsType {0} not found", type));
                }

                var text = File.ReadAllText(optionsFilePath);
                // A null result from the base service's GetJObjectFromText is treated as an empty
                // file.
                JObject jObject = GetJObjectFromText(text);
                if (jObject == null)
                {
                    throw new Exception(string.Format("Option file for OptionsType {0} is empty", type));
                }

                // A missing or non-numeric Version token makes this cast throw. The same number
                // picks the schema and drives the versioned deserialization.
                int version = (int)jObject["Version"];
                JsonSchemaValidationResult schemaValidatationResult = Validate(GetSchemaType(type), version, jObject);
                if (!schemaValidatationResult.IsValid)
                {
                    throw new System.ComponentModel.DataAnnotations.ValidationException(string.Format("Option file for OptionsType {0} has got incorrect format", type) + Environment.NewLine + schemaValidatationResult.Message);
                }

                return DeserializeOptions(type, text, version);
            }
            catch (Exception e)
            {
                // Every failure, including the not-found and validation cases above, is traced and
                // rethrown as a plain Exception whose message repeats the inner message and stack
                // trace; the original exception is not set as InnerException.
                Trace.WriteLine(string.Format("Loading {0} options file failed with message: {1}\n{2}", type, e.Message, e.StackTrace));
                throw new Exception(string.Format("Loading {0} options file failed with message: {1}\n{2}", type, e.Message, e.StackTrace));
            }
        }

        private SchemaType GetSchemaType(OptionsType optionsType)
        {
            switch (optionsType)
            {
                case OptionsType.Developer:
                    return SchemaType.Developer;
                case OptionsType.User:
                    return SchemaType.User;
                case OptionsType.DataLog:
                    return SchemaType.DataLog;
                default:
                    throw new NotSupportedException(string.Format("Unknown Schema for {0} OptionsType.", optionsType));
            }
        }

        private IOptions DeserializeOptions(OptionsType type, string text, int version)
        {
            switch (type)
            {
                case OptionsType.Developer:
                    // Developer options skip the version, binder and converters and use
                    // JsonConvert's defaults.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ToolDeveloperOptions>(text);
                case OptionsType.User:
                    return DeserializeOptions<ToolUserOptions>(text, version);
                case OptionsType.DataLog:
                    return DeserializeOptions<DataLogOptions>(text, version);
                default:
                    throw new NotSupportedException(string.Format("Could not deserialize json file for OptionsType {0}", type));
            }
        }

        private T DeserializeOptions<T>(string text, int version) where T : IOptions
        {
            var serializer = GetJsonSerializer(new KnownTypesBinder());
            using (ToolOptionsSerializationContext context = new ToolOptionsSerializationContext(version))
            {
                // The context holding the file version travels in StreamingContext.Context, where
                // converters and serialization callbacks can reach it during this call.
                serializer.Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.File, context);

                using (var stringReader = new StringReader(text))
                {
                    using (var reader = new ToolKitJsonTextReader(stringReader))
                    {
                        // Only the converter for the requested type is added, both keyed to the
                        // same file version.
                        if (typeof(T) == typeof(DataLogOptions))
                        {
                            serializer.Converters.Add(new DataLogOptionsJsonConverter(version));
                        }
                        else if (typeof(T) == typeof(ToolUserOptions))
                        {
                            serializer.Converters.Add(new TrendChartDescriptorJsonConverter(version));
                        }

                        T options = serializer.Deserialize<T>(reader);
                        // Runs after the whole object graph is built and before the context is
                        // disposed; if Deserialize throws, this and the Clear below are skipped.
                        context.SignalDeserializationFinished();
                        // Clear removes every converter on this serializer, not only the one added
                        // above.
                        serializer.Converters.Clear();
                        return options;
                    }
                }
            }
        }

        public void SaveOptions(OptionsType type, IOptions options, string filePath)
        {
            try
            {
                // Serialization runs before any file access, so a failure here leaves the existing
                // file untouched. Example: "C:\tools\pump.wtool" with OptionsType.DataLog writes
                // "C:\tools\pump.wdlop".
                var text = SerializeOptions(type, options);
                // Writes next to filePath with its extension replaced. Errors are traced and
                // passed on to the caller.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + GetFileExtension(type)), FormatJson(text));
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Saving options for type {0} to file failed with message: {1}\n{2}", type, e.Message, e.StackTrace));
                // Unlike LoadOptions, the original exception is rethrown with its type and stack
                // trace intact.
                throw;
            }
        }

        private string SerializeOptions(OptionsType type, IOptions options)
        {
            switch (type)
            {
                case OptionsType.Developer:
                    // The cast throws InvalidCastException if options is not ToolDeveloperOptions.
                    return Newtonsoft.Json.JsonConvert.SerializeObject((ToolDeveloperOptions)options);
                case OptionsType.User:
                    return SerializeOptions<ToolUserOptions>(options);
                case OptionsType.DataLog:
                    return SerializeOptions<DataLogOptions>(options);
                default:
                    throw new NotImplementedException(string.Format("Could not save json to file or get extension for OptionsType '{0}' - Method: OptionsStore.SaveOptionsToFile", type));
            }
        }

        private string SerializeOptions<T>(IOptions options) where T : IOptions
        {
            var builder = new System.Text.StringBuilder();
            // No converters are added on save, so the version converters used on load play no part
            // here.
            var serializer = GetJsonSerializer(new KnownTypesBinder());
            using (var stringWriter = new StringWriter(builder))
            {
                using (var textWriter = new Newtonsoft.Json.JsonTextWriter(stringWriter))
                {
                    serializer.Serialize(textWriter, (T)options);
                    return builder.ToString();
                }
            }
        }
    }
}
