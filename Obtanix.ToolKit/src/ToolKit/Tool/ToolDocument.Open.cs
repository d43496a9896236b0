using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitCore.Tool.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A tool file: a formatted-stream header (compressed document, format version), then the
    /// gzip-compressed tool. From version 77 on the tool is JSON: its properties beside the
    /// document (views and home page). Older files are binary: the tool properties, then the
    /// online views, then the settings views, the home page first in the online views.
    /// </summary>
    public partial class ToolDocument
    {
        /// <summary>
        /// The format version this program writes and the newest it reads.
        /// </summary>
        public const int CurrentVersion = 77;

        /// <summary>
        /// The first version written as JSON; earlier versions are binary.
        /// </summary>
        public const int FirstJsonVersion = 77;

        public const FormattedStream.FormatTypes FileFormatType = FormattedStream.FormatTypes.Compress;

        /// <summary>
        /// Reads a tool from the stream, which it closes. A tool without a name takes
        /// toolDocumentName. The views get serviceProvider's services through the tool.
        /// </summary>
        /// <exception cref="FormatException">The stream holds no tool, or one of a newer version.</exception>
        public static ToolDocument Open(Stream stream, string toolDocumentName, ILegacyUIDeserializer legacyUIDeserializer, IServiceProvider serviceProvider)
        {
            int version = ReadVersion(stream);
            ToolDocument toolDocument;
            ToolProperties toolProperties;
            using (var context = new ToolKitDocumentSerializationContext(version, legacyUIDeserializer,
                version >= FirstJsonVersion ? SerializationEngineType.Json : SerializationEngineType.Binary))
            {
                if (version >= FirstJsonVersion)
                {
                    var serializableToolDocument = new ToolDocumentJsonSerializer().DeserializeToolDocument(context, stream);
                    toolDocument = serializableToolDocument.Document ?? new ToolDocument();
                    toolProperties = serializableToolDocument.Properties;
                }
                else
                {
                    toolDocument = new ToolDocument();
                    using (var formattedStream = new FormattedStream(stream))
                    using (var gZipStream = new GZipStream(formattedStream, CompressionMode.Decompress))
                    {
                        var formatter = CreateLegacyFormatter(context);
                        toolProperties = (ToolProperties)formatter.Deserialize(gZipStream);
                        toolDocument._onlineViews = ((OnlineView[])formatter.Deserialize(gZipStream)).ToList();
                        toolDocument._settingsViews = ((SettingsView[])formatter.Deserialize(gZipStream)).ToList();
                    }
                }

                toolDocument.FormatVersion = version;
                toolDocument.Opened(toolProperties ?? new ToolProperties(), toolDocumentName, serviceProvider);
                context.SignalDeserializationFinished();
            }
            foreach (var view in toolDocument.AllViews.Cast<Node>().Concat(new Node[] { toolDocument._toolHomePage }.Where(homePage => homePage != null)))
            {
                view.ForEachNodeInGraph<IToolGraphNode>(node =>
                {
                    node.DeserializationFinished();
                    return true;
                });
            }
            toolDocument.ClearChanged();
            return toolDocument;
        }

        /// <summary>
        /// Reads only the tool properties of a tool file, e.g. for a file list. A tool without a
        /// name is named after the file.
        /// </summary>
        public static ToolProperties GetToolProperties(string fileName, Stream stream)
        {
            int version = ReadVersion(stream);
            ToolProperties toolProperties;
            using (var context = new ToolKitDocumentSerializationContext(version, null,
                version >= FirstJsonVersion ? SerializationEngineType.Json : SerializationEngineType.Binary))
            using (var formattedStream = new FormattedStream(stream))
            using (var gZipStream = new GZipStream(formattedStream, CompressionMode.Decompress))
            {
                toolProperties = version >= FirstJsonVersion
                    ? new ToolDocumentJsonSerializer().DeserializeToolProperties(gZipStream, context)
                    : (ToolProperties)CreateLegacyFormatter(context).Deserialize(gZipStream);
            }
            NameIfUnnamed(toolProperties, Path.GetFileNameWithoutExtension(fileName));
            return toolProperties;
        }

        /// <summary>
        /// Writes the tool to the stream (left open) in the current format; the tool takes the
        /// file's name and counts as saved.
        /// </summary>
        public void SaveTo(string fileName, Stream stream)
        {
            using (var gZipStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                var formattedStream = new FormattedStream(stream, gZipStream, FileFormatType, CurrentVersion);
                new ToolDocumentJsonSerializer().Serialize(this, _toolProperties, formattedStream);
                formattedStream.Flush();
            }
            stream.Flush();
            FileName = fileName;
            FormatVersion = CurrentVersion;
            ClearChanged();
        }

        /// <summary>
        /// The version of the tool file the stream holds; the stream is left where it was.
        /// </summary>
        private static int ReadVersion(Stream stream)
        {
            long start = stream.Position;
            var header = new FormattedStream(stream);
            stream.Position = start;
            if (header.FormatType != FileFormatType)
            {
                throw new FormatException("The file is not a tool file.");
            }
            if (header.Version > CurrentVersion)
            {
                throw new FormatException("The tool file is of version " + header.Version + ", newer than this program reads (" + CurrentVersion + ").");
            }
            return header.Version;
        }

        private static BinaryFormatter CreateLegacyFormatter(ToolKitDocumentSerializationContext context)
        {
            return new BinaryFormatter
            {
                Binder = new ToolDocumentLegacySerializationBinder(),
                Context = new StreamingContext(StreamingContextStates.File, context)
            };
        }

        private static void NameIfUnnamed(ToolProperties toolProperties, string toolName)
        {
            if (string.IsNullOrEmpty(toolProperties.ToolName?.ToString()) && !string.IsNullOrEmpty(toolName))
            {
                toolProperties.ToolName = new LocalizedString(toolName);
            }
        }

        /// <summary>
        /// Joins what was read: the properties, the views with the tool's services and change
        /// tracking, and the home page (a home page still in the online views is taken out of
        /// them); the first online view is shown.
        /// </summary>
        private void Opened(ToolProperties toolProperties, string toolDocumentName, IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _toolProperties = toolProperties;
            NameIfUnnamed(_toolProperties, toolDocumentName);
            AttachProperties(_toolProperties);

            var homePageInViews = _onlineViews.SelectMany(view => view.Children.OfType<ToolHomePage>()).FirstOrDefault();
            if (_toolHomePage == null)
            {
                _toolHomePage = homePageInViews;
            }
            if (_toolHomePage != null)
            {
                ExcludeHomePageFromOnlineViews();
                _toolHomePage.ToolProperties = _toolProperties;
            }

            foreach (var view in AllViews)
            {
                AttachView(view);
            }
            _currentOnlineView = _onlineViews.FirstOrDefault();
        }
    }
}
