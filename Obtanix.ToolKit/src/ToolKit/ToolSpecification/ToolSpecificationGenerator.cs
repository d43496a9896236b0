using System.IO;
using System.Xml;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Builds the XML specification of a tool: every view, page and component with its settings,
    /// as the tool graph renders itself, checked against the tool specification schema of the
    /// version asked for (0 for the latest installed).
    /// </summary>
    public partial class ToolSpecificationGenerator
    {
        private readonly Stream _input;
        private readonly string _toolPath;
        private readonly int _schemaVersion;

        public ToolSpecificationGenerator(Stream input, string toolPath, int schemaVersion)
        {
            _input = input;
            _toolPath = toolPath;
            _schemaVersion = schemaVersion;
        }

        public XmlDocument ToolSpecification { get; private set; }

        /// <summary>
        /// The specification of an open tool; throws when it does not match the schema.
        /// </summary>
        public static XmlDocument Generate(ToolDocument toolDocument, int schemaVersion)
        {
            var schemaFileService = new XmlSchemaFileService();
            if (schemaVersion <= 0)
            {
                schemaVersion = schemaFileService.GetLatestSchemaVersion();
            }
            var validator = new XmlSchemaValidator(schemaVersion, schemaFileService);

            var specification = new XmlDocument();
            toolDocument.Render(new XmlGraphRenderer(specification, schemaVersion));
            validator.Validate(specification);
            return specification;
        }
    }
}
