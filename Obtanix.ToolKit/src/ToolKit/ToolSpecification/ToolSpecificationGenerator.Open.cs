/*
 * Opens the stream and tool path held since construction as a tool document, renders and validates
 * its specification, and keeps the result in ToolSpecification.
 */
using System;
using System.IO;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKit.ToolSpecification
{
    public partial class ToolSpecificationGenerator
    {
        /// <summary>
        /// Opens the tool file given at construction and builds its specification.
        /// </summary>
        public void Generate(ILegacyUIDeserializer legacyUIDeserializer, IServiceProvider serviceProvider)
        {
            // The tool name is the path's file name without extension, e.g. "dir/Pump.x" gives
            // "Pump".
            using (var toolDocument = ToolDocument.Open(_input, Path.GetFileNameWithoutExtension(_toolPath), legacyUIDeserializer, serviceProvider))
            {
                ToolSpecification = Generate(toolDocument, _schemaVersion);
            }
        }
    }
}
