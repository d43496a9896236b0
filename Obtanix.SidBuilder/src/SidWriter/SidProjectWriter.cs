/*
 * Writes the SidBuilder project file as XML by filling in the hooks of SidFileWriter. It takes the
 * file name and most content from the spec document given to the constructor, and the identifier
 * from the ISidDocument passed to Write. The output stores groups, the Servlink handle format and
 * enumerations in spec form. Communication properties and event-status events-array references are
 * left out, because their hooks write nothing.
 */
namespace Obtanix.SidBuilder.SidWriter {
    using System;
    using System.Xml;

    using Obtanix.Utility;

    using SidSpec = Obtanix.SidBuilder.Specification;
    using SidDesc = Obtanix.SidBuilder.Specification.Descriptors;
   
    using SID = Obtanix.Sid;
    using SIDDesc = Obtanix.Sid.Descriptors;


    /// <summary>
    /// Writer class to write the SidBuilder project file (*.sidb)
    /// </summary>
    internal class SidProjectWriter : SidFileWriter {
        SidSpec.SidSpecDocument    _sidSpecDocument;
        SID.ISidDocument           _sidDocument;

        /// <summary>
        /// The handle builder is given HandleFormat.Unspecified, and WriteServlinkProperties writes
        /// the format chosen in the spec document separately as an attribute.
        /// </summary>
        public SidProjectWriter(SidSpec.SidSpecDocument sidSpecDocument) : base(
            sidSpecDocument.FileName, 
            sidSpecDocument,
            new ServlinkHandleBuilder(ServlinkHandleBuilder.HandleFormat.Unspecified)) {
            _sidSpecDocument = sidSpecDocument;
        }

        public override void Write(SID.ISidDocument sidDocument) { 
            // Stored before base.Write so that hooks reading it, such as
            // WriteDocumentTypeDeclaration, see the document being written.
            _sidDocument = sidDocument;
            base.Write(sidDocument);
        }

        protected override void WriteDocumentTypeDeclaration() {
            this._fileWriter.WriteStartDocument();
            // Opens the root element and leaves it open, so the attributes below land on it.
            this._fileWriter.WriteStartElement ("ServiceInterfaceDefinitionSpecification");
            this._fileWriter.WriteAttributeString ("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            this._fileWriter.WriteAttributeString ("Identifier", _sidDocument.Identifier.ToString());
            this._fileWriter.WriteAttributeString ("ApplicationDescription", _sidSpecDocument.ApplicationDescription);
            this._fileWriter.WriteAttributeString ("xsi:noNamespaceSchemaLocation", "SidSpec17.xsd");
            // XmlConvert formats the version independently of the current culture.
            this._fileWriter.WriteAttributeString ("Version", XmlConvert.ToString (_sidSpecDocument.SidSpecVersion));

            // The attribute is written only when the setting is true, so a false setting leaves no
            // attribute in the file.
            if (_sidSpecDocument.StrictSpecificationCompatibility) {
                this._fileWriter.WriteAttributeString(
                    "StrictSpecificationCompatibility",
                    XmlConvert.ToString(_sidSpecDocument.StrictSpecificationCompatibility));
            }
        }

        protected override void WriteServlinkProperties() {
            this._fileWriter.WriteStartElement ("ServlinkProperties");
            this._fileWriter.WriteAttributeString ("HandleFormat", _sidSpecDocument.ServlinkHandleFormat.ToString ());
            this._fileWriter.WriteEndElement ();
        }

        protected override void WriteCommunicationProperties(SID.IParameterDescriptor descriptor, SidSpec.AccessType access) {
        }

        protected override void WriteEnumerationDescriptor(SidDesc.EnumerationDescriptor enumerationDescriptor) {
            enumerationDescriptor.WriteSidSpec(this._fileWriter);
        }

        protected override void WriteMultiParamElementName(SidDesc.MultiParamArrayElementDescriptor elementDesc) {
            this._fileWriter.WriteAttributeString ("Name", elementDesc.Name.EscapedName);
        }

        protected override void WriteGroups() {
            // Writes one Group element per group, with a Parameter child holding each escaped
            // parameter name in the group's order.
            foreach(SIDDesc.GroupDescriptor g in this._sidSpecDocument.GroupDescriptors.Values) {
                this._fileWriter.WriteStartElement ("Group");
                this._fileWriter.WriteAttributeString ("Name", g.Name);
                this._fileWriter.WriteAttributeString ("Type", g.Type.ToString());

                foreach(SIDDesc.ParameterName o in g.ParameterNames) {
                    this._fileWriter.WriteElementString ("Parameter", o.EscapedName);
                }

                this._fileWriter.WriteEndElement ();
            }
        }

        protected override void WriteEventStatusEventsArrayReference(SidDesc.EventStatusDescriptor eventStatusDescriptor) {
        }

        protected override void WriteEventStatusParameterReference(string parameterRole, SIDDesc.ParameterName parametername) {
            // A null or empty name writes nothing, so no element with an empty ParameterName
            // appears.
            if(parametername == null || String.IsNullOrEmpty(parametername.EscapedName)) {
                return;
            }

            this._fileWriter.WriteStartElement (parameterRole);
            this._fileWriter.WriteAttributeString ("ParameterName", parametername.EscapedName);
            this._fileWriter.WriteEndElement ();
        }

        protected override void WriteEventStatusCommandParameterReference(SIDDesc.ParameterName parametername) {
            // Command references use the same writer with the element name
            // CommandCommunicationProperties.
            this.WriteEventStatusParameterReference("CommandCommunicationProperties", parametername);
        }
    }
}
