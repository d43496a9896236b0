using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Obtanix.DataSerialization;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitCore.Tool.Serialization;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Represents the clipboard used by the tool editor.
    /// </summary>
    public static class ToolKitClipboard
    {
        #region Constants

        private const string ClipboardDataFormatName = "ToolKitJsonClipboardData";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Returns null, not an empty array, when the clipboard holds no usable nodes; nodes that
        /// are not control descriptors are dropped.
        /// </summary>
        public static IControlDescriptor[] GetControlDescriptors()
        {
            var graphNodes = GetGraphNodes();

            if (graphNodes != null)
                return (from node in graphNodes where node is IControlDescriptor select (IControlDescriptor)node).ToArray();
            else
                return null;
        }

        /// <summary>
        /// Gets the graph nodes on the clipboard.
        /// </summary>
        /// <returns>IToolGraphNodes[] or null if no nodes on clipboard.</returns>
        public static IToolGraphNode[] GetGraphNodes()
        {
            // If clipboard contains data, get the data from it and return the tool graph nodes.
            if (ContainsData())
            {
                var clipboardData = GetData();
                return clipboardData?.ToolGraphNodes;
            }
            else
            {
                // Otherwise return null.
                return null;
            }
        }

        public static bool ContainsMultipleControlDescriptors()
        {
            // ContainsData and GetData each read the clipboard, so the contents can change between
            // the two calls; the null-conditional covers that.
            if (ContainsData())
            {
                var clipboardData = GetData();
                return clipboardData?.ContainsMultipleControlDescriptors == true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the clipboard contains a valid tool.
        /// </summary>
        /// <returns>True if clipboard contains valid tool data, otherwise False.</returns>
        public static bool ContainsData()
        {
            // Checking for the format first keeps the read (and its possible exception) off the
            // common path where another application owns the clipboard.
            if (!Clipboard.ContainsData(ClipboardDataFormatName))
                return false;

            try
            {
                var data = Clipboard.GetData(ClipboardDataFormatName);
                if (data != null)
                {
                    // Only string payloads count; any other object stored under this format name
                    // is treated as no data.
                    if (data is string jsonText)
                        return IsJsonData(jsonText);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Error getting data from clipboard: {ex.Message + ex.StackTrace}");
            }

            return false;
        }

        /// <summary>
        /// Basic json validation check for whether clipboard is our known data format.
        /// </summary>
        private static bool IsJsonData(string text)
        {
            // This is a shape check only: "{x}" passes, so a true result does not guarantee
            // GetData will deserialize successfully.
            if (!text.StartsWith("{") || !text.EndsWith("}"))
                return false;

            return true;
        }

        /// <summary>
        /// Removes data from the clipboard.
        /// </summary>
        public static void Clear()
        {
            System.Windows.Clipboard.Clear();
        }

        /// <summary>
        /// Puts the content data on to the clipboard.
        /// </summary>
        /// <param name="data">The clipboard data (text or graph nodes)</param>
        public static void SetData(ClipboardData data)
        {
            var outputString = new System.Text.StringBuilder();
            // No context is passed when writing, so the serializer's Context is left at its
            // default; only reads get the clipboard serialization context.
            var jsonSerializer = GetJsonSerializer(null);
            using (var stringWriter = new StringWriter(outputString))
            using (var jsonWriter = new JsonTextWriter(stringWriter))
            {
                jsonSerializer.Serialize(jsonWriter, data);
                // The JSON is stored as a string so that ContainsData and GetData can recognise it
                // through the string pattern match.
                System.Windows.Clipboard.SetData(ClipboardDataFormatName, outputString.ToString());
            }
        }

        /// <summary>
        /// Gets the data from the clipboard.
        /// </summary>
        /// <returns>Nothing or the data (text or graph nodes).</returns>
        private static ClipboardData GetData()
        {
            try
            {
                // Pull data from clipboard.
                var rawData = Clipboard.GetData(ClipboardDataFormatName);

                if (rawData != null)
                {
                    if (rawData is string jsonText)
                    {
                        using (var serializationContext = new ToolKitClipboardSerializationContext())
                        {
                            var jsonSerializer = GetJsonSerializer(serializationContext);
                            using (var jsonReader = new StringReader(jsonText))
                            using (var toolKitJsonReader = new ToolKitJsonTextReader(jsonReader))
                            {
                                var clipboardData = jsonSerializer.Deserialize<ClipboardData>(toolKitJsonReader);

                                // Must run after Deserialize returns and before the context is
                                // disposed, so anything waiting on the whole document being read
                                // gets its signal.
                                serializationContext.SignalDeserializationFinished();

                                // Data without a node list is reported the same way as an empty
                                // clipboard.
                                if (clipboardData?.ToolGraphNodes == null)
                                    return null;

                                return clipboardData;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure while reading or deserializing is logged and turned into null, so
                // callers never see an exception from this path.
                Trace.WriteLine($"Error getting data from clipboard: {ex.Message + ex.StackTrace}");
                return null;
            }
        }

        private static JsonSerializer GetJsonSerializer(ToolKitClipboardSerializationContext serializationContext)
        {
            // Reading and writing share this setup (binder, contract resolver, converter), so JSON
            // written by SetData uses the same settings that GetData reads with.
            var jsonSerializer = JsonSerializationService.CreateJsonSerializer(new ToolDocumentTypesBinder());
            // Keeps the clipboard text compact; the leading "{" and trailing "}" checked by
            // IsJsonData come from the serialized object itself.
            jsonSerializer.Formatting = Formatting.None;
            jsonSerializer.ContractResolver = new ToolDocumentContractResolver();
            jsonSerializer.Converters.Add(new DeviceNamesListJsonConverter());
            if (serializationContext != null)
                jsonSerializer.Context = new StreamingContext(StreamingContextStates.Other, serializationContext);

            return jsonSerializer;
        }
        #endregion Public Methods
    }

    internal class ToolKitClipboardSerializationContext :
        Obtanix.DataAccess.Serialization.DocumentSerializationContext,
        ISerializationEngineTypeProvider
    {
        public ToolKitClipboardSerializationContext() : base(ToolDocument.CurrentVersion) { }

        /// <summary>
        /// Reports the engine type used while deserializing from the clipboard.
        /// </summary>
        public SerializationEngineType EngineType => SerializationEngineType.EngineFormat;
    }
}
