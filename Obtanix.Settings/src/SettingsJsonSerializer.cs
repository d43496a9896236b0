/*
 * Maps a settings file's header and settings to and from JSON with Json.NET. Serialize wraps the
 * header and one entry per parameter (its descriptor plus its value) in a SettingsDocument and
 * writes it. DeserializeHeader scans the JSON only until the Header property.
 * DeserializeSettingsParams decompresses a gzip stream, reads the whole document and rebuilds
 * parameters for the document found in the serialization context. Both directions use the
 * serializer from CreateSerializer, where the format version decides how enumeration descriptors
 * are converted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Settings.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Settings
{
    /// <summary>
    /// Writes and reads the JSON part of a settings file (format version 25 and later): one object
    /// with the header first, then each setting as its descriptor and value, so that a file can
    /// be read without its SID. Descriptors and values are written field by field, as the binary
    /// format held them.
    /// </summary>
    public class SettingsJsonSerializer : JsonSerializationService
    {
        /// <summary>
        /// One stored setting: the descriptor names and types it, and Value stays null for bit and
        /// structure fields.
        /// </summary>
        private class SettingEntry
        {
            public IParameterDescriptor Descriptor { get; set; }

            public object Value { get; set; }
        }

        /// <summary>
        /// The root object of the JSON; its property name Header is what DeserializeHeader searches
        /// for.
        /// </summary>
        private class SettingsDocument
        {
            public SettingsHeader Header { get; set; }

            public List<SettingEntry> Settings { get; set; }
        }

        /// <summary>
        /// Writes serializable types by their fields, also those that property grids edit as text
        /// (a type converter would otherwise write them as strings, losing their type).
        /// </summary>
        private class FieldsContractResolver : DefaultContractResolver
        {
            public FieldsContractResolver()
            {
                // With this false, the resolver honours [Serializable] and writes such types by
                // their fields, private ones included, instead of their public properties.
                IgnoreSerializableAttribute = false;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                // Only string contracts of [Serializable] types from TextValue's assembly are
                // swapped for object contracts; every other type keeps the contract Json.NET
                // chose.
                return contract is JsonStringContract && objectType.IsSerializable && objectType.Assembly == typeof(TextValue).Assembly
                    ? CreateObjectContract(objectType)
                    : contract;
            }
        }

        private JsonSerializer CreateSerializer(int version)
        {
            // The base service supplies the serializer settings; the version reaches only the
            // enumeration descriptor converter.
            var serializer = GetJsonSerializer(null);
            serializer.ContractResolver = new FieldsContractResolver();
            serializer.Converters.Add(new EnumerationDescriptorJsonConverter(version));
            return serializer;
        }

        public void Serialize(SettingsHeader header, Hashtable settingParams, Stream stream, int version)
        {
            // Entries follow the Hashtable's enumeration order; the reader copes with any order,
            // as it builds bit and structure fields in a second pass.
            var document = new SettingsDocument
            {
                Header = header,
                Settings = settingParams.Values.Cast<IParameter>().Select(CreateEntry).ToList()
            };
            // UTF-8 without a byte order mark. The writer is flushed but not disposed, because
            // disposing a StreamWriter would also close the caller's stream.
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            CreateSerializer(version).Serialize(writer, document);
            writer.Flush();
        }

        private static SettingEntry CreateEntry(IParameter parameter)
        {
            switch (parameter)
            {
                // Bit and structure fields store only their descriptor; the reader rebuilds them
                // from the setting they lie in. These cases are tested before the broader ones
                // below.
                case BitFieldParameter bitField:
                    return new SettingEntry { Descriptor = bitField.Descriptor };
                case StructureFieldParameter field:
                    return new SettingEntry { Descriptor = field.Descriptor };
                case IBasicOrArrayParameter basic:
                    return new SettingEntry { Descriptor = basic.Descriptor, Value = basic.TextValue };
                case LookupTableParameter table:
                    // A lookup table is stored as one TextValue whose elements are its arrays'
                    // values; the reader takes the last element as the output array and the others
                    // as index arrays.
                    return new SettingEntry { Descriptor = table.Descriptor, Value = new TextValue(table.Value.Arrays.Select(array => array.TextValue).ToArray()) };
                case ILogicManagerParameter logicManager:
                    return new SettingEntry { Descriptor = logicManager.Descriptor, Value = logicManager.Value };
                case StructureParameter structure:
                    return new SettingEntry { Descriptor = structure.Descriptor, Value = structure.TextValue };
                default:
                    // Any other parameter type stops the whole save with a SerializationException.
                    throw new SerializationException("Cannot save setting " + parameter.Name + " of type " + parameter.GetType().Name + ".");
            }
        }

        /// <summary>Reads the header only; the stream is left after it.</summary>
        public SettingsHeader DeserializeHeader(Stream stream)
        {
            var reader = new JsonTextReader(new StreamReader(stream));
            while (reader.Read())
            {
                // The first property named Header found at any depth ends the scan. Its value is
                // read with the current format version, not the file's.
                if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == nameof(SettingsDocument.Header))
                {
                    // Moves from the property name onto its value, which Deserialize then reads.
                    reader.Read();
                    return CreateSerializer(SettingsFile.CurrentFileFormatVersion).Deserialize<SettingsHeader>(reader);
                }
            }
            // Reached when the JSON ends without a Header property, for example on an empty
            // stream.
            throw new SerializationException("The settings file has no header.");
        }

        /// <summary>
        /// Reads the settings of a whole file (format header included) into parameters of the
        /// document stored in the context under "IParameterDocument". Derived settings (bit and
        /// structure fields) are built once their base settings are.
        /// </summary>
        public Hashtable DeserializeSettingsParams(int version, StreamingContext context, Stream stream, string filePath)
        {
            // The context must carry a DocumentSerializationContext holding the target document;
            // the new parameters are tied to that document and its write scheduler.
            var serializationContext = (DocumentSerializationContext)context.Context;
            var document = serializationContext.GetTemporary<IParameterDocument>(null, "IParameterDocument");
            var writeScheduler = document.ParameterWriteScheduler;

            SettingsDocument settingsDocument;
            // The data is gzip compressed beneath the FormattedStream wrapper. It is read in full,
            // and the gzip stream disposed, before any parameter is built.
            using (var gzipStream = new GZipStream(new FormattedStream(stream), CompressionMode.Decompress))
            {
                settingsDocument = CreateSerializer(version).Deserialize<SettingsDocument>(new JsonTextReader(new StreamReader(gzipStream)));
            }
            // Null means the JSON held a null document or no Settings array.
            if (settingsDocument?.Settings == null)
                throw new SerializationException("The settings file " + Path.GetFileName(filePath) + " holds no settings.");

            var settings = new Hashtable();
            var derived = new List<ParameterDescriptor>();
            foreach (var entry in settingsDocument.Settings)
            {
                // The structure-field case and the bit-field guard come first because both kinds
                // are ParameterDescriptors and would otherwise be built as ordinary settings.
                // Descriptors of a type not listed here are skipped, and Hashtable.Add throws on a
                // duplicate name.
                switch (entry.Descriptor)
                {
                    case StructureFieldParameterDescriptor field:
                        derived.Add(field);
                        break;
                    case ParameterDescriptor basic when basic.IsBitField:
                        derived.Add(basic);
                        break;
                    case ParameterDescriptor basic:
                        settings.Add(basic.Name, ParameterBuilder.CreateSettingParameter(basic, document, (TextValue)entry.Value));
                        break;
                    case LookupTableDescriptor table:
                        var arrays = ((TextValue)entry.Value).Elements;
                        // For elements [i0, i1, out] the output array is out and the index arrays
                        // are i0 and i1; an empty element list makes Last throw.
                        settings.Add(table.Name, ParameterBuilder.CreateLookupTableParameter(table, document, arrays.Last(), arrays.Take(arrays.Length - 1).ToList()));
                        break;
                    case LogicManagerDescriptor logicManager:
                        settings.Add(logicManager.Name, ParameterBuilder.CreateLogicManagerParameter(logicManager, (LogicManagerValue)entry.Value, writeScheduler));
                        break;
                    case StructureParameterDescriptor structure:
                        settings.Add(structure.Name, new StructureParameter(new StructureParameterValueCache(structure, (TextValue)entry.Value), structure, writeScheduler));
                        break;
                }
            }

            // Structure fields come before the bit fields that may lie in them.
            foreach (var descriptor in derived.OrderBy(d => d.IsBitField))
            {
                // GetBaseParameterName gives the setting the field lies in, looked up among those
                // built so far; a missing name yields null from the Hashtable indexer, and the
                // cast passes that on.
                var baseName = SettingsFile.GetBaseParameterName(descriptor);
                settings.Add(descriptor.Name, descriptor.IsBitField
                    ? ParameterBuilder.CreateBitFieldParameter(descriptor, (INumericParameter)settings[baseName])
                    : new StructureFieldParameter(descriptor, (StructureParameter)settings[baseName], document));
            }
            return settings;
        }
    }
}
