/*
 * Writes a gzip-compressed XML service interface definition from a SidSpecDocument and an
 * ISidDocument. Write emits the sections in a fixed order under one root element. Each section
 * reads a collection from the spec document and writes elements through the shared _fileWriter.
 * Where a communication handle is needed, the writer looks up the matching descriptor in
 * _sidDocument by name. It uses that descriptor's own CommunicationProperties, or asks the handle
 * builder for a handle built from data type, address and access. Write must set _sidDocument
 * before any section runs, and if any section throws, the partly written file is closed and
 * deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using Obtanix.Utility;
using EventStatusDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using AccessType = Obtanix.SidBuilder.Specification.AccessType;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using ExpressionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.ExpressionDescriptor;
using IFunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.IFunctionDescriptor;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;
using MultiParameterArrayDescriptor = Obtanix.SidBuilder.Specification.Descriptors.MultiParameterArrayDescriptor;

namespace Obtanix.SidBuilder.SidWriter
{
    /// <summary>
    /// Holds one open output stream for its whole life, so each instance writes one file; virtual
    /// members let a derived writer change servlink properties, enumeration output, multi-param
    /// element names, groups, event status references and communication properties.
    /// </summary>
    class SidFileWriter : IDisposable
    {
        /// <summary>
        /// The stream chain is file, then gzip compressor, then FormattedStream (given both the raw
        /// file stream and the gzip stream), then the indented XML writer. All output goes through
        /// _fileWriter.
        /// </summary>
        public SidFileWriter(string sidFileName, SidSpecDocument sidSpecDocument, ServlinkHandleBuilder handleBuilder)
        {
            _sidSpecDocument = sidSpecDocument;
            _sidFileName = sidFileName;
            _handleBuilder = handleBuilder;

            // FileMode.Create creates the file, or truncates an existing one, as soon as the
            // writer is constructed, before Write has produced anything.
            var fs = new FileStream(sidFileName, FileMode.Create, FileAccess.Write);
            var zipStream = new System.IO.Compression.GZipStream(fs, System.IO.Compression.CompressionMode.Compress);
            var formattedWriter = new FormattedStream(fs, zipStream, FormattedStream.FormatTypes.Compress, 1);
            _fileWriter = new XmlTextWriter(formattedWriter, null) {Formatting = Formatting.Indented};
        }

        /// <summary>
        /// Closes the XML writer. Write closes it on both its success and failure paths, so Dispose
        /// matters mostly for an instance whose Write was never reached.
        /// </summary>
        public void Dispose()
        {
            _fileWriter.Close();
        }

        /// <summary>
        /// _sidDocument must be assigned first: the root element reads its Identifier, and every
        /// communication property lookup reads its descriptors. The call order below is the element
        /// order of the output file.
        /// </summary>
        public virtual void Write(ISidDocument sidDocument)
        {
            _sidDocument = sidDocument;

            try
            {
                WriteDocumentTypeDeclaration();

                WriteServlinkProperties();

                WriteNonVolatileProtocol();

                // SecurityProtocol appears only when security is enabled; the per-item Security
                // elements in WriteDataItem use the same flag.
                if (_sidSpecDocument.IsSecurityEnabled)
                {
                    WriteSecurityProtocol();
                }

                WriteSettingsPolicies();
                WriteEnumerationDescriptors();
                WriteDataItems();
                WriteLookupTables();
                WriteGroups();
                WriteFunctions();
                WriteEventStatusDescriptors();

                // Closes the ServiceInterfaceDefinition root opened in
                // WriteDocumentTypeDeclaration; every section closes its own elements, so this is
                // the only element still open here.
                _fileWriter.WriteEndElement();
                _fileWriter.WriteEndDocument();
                _fileWriter.Close();
            }
            catch (Exception ex)
            {
                // The writer must be closed before File.Delete, because the FileStream still holds
                // the file open. This leaves no partial compressed file behind before the
                // exception is rethrown.
                _fileWriter.Close();
                File.Delete(_sidFileName);
                throw ex;
            }
        }


        /// <summary>
        /// Opens the root element and deliberately leaves it open; Write closes it after all
        /// sections. The Specification attribute joins name and version, so "Drive" and "3" give
        /// "Drive Version-3". The schema location is built from CurrentSchemaVersion, so a version
        /// of 5 gives "Sid5.xsd".
        /// </summary>
        protected virtual void WriteDocumentTypeDeclaration()
        {
            _fileWriter.WriteStartDocument();
            _fileWriter.WriteStartElement("ServiceInterfaceDefinition");
            string specName = _sidSpecDocument.Specification + " Version-" + _sidSpecDocument.SidSpecVersion;
            _fileWriter.WriteAttributeString("Specification", specName);
            _fileWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            _fileWriter.WriteAttributeString("Identifier", _sidDocument.Identifier.ToString());
            _fileWriter.WriteAttributeString("ApplicationDescription", _sidSpecDocument.ApplicationDescription);

            _fileWriter.WriteAttributeString("xsi:noNamespaceSchemaLocation",
                                             string.Format("Sid{0}.xsd", SidSpecDocument.CurrentSchemaVersion));
            // The attribute is written only when the flag is true, so its absence means false.
            if (_sidSpecDocument.StrictSpecificationCompatibility)
            {
                _fileWriter.WriteAttributeString("StrictSpecificationCompatibility",
                    XmlConvert.ToString(_sidSpecDocument.StrictSpecificationCompatibility));
            }
        }

        /// <summary>
        /// Hook for derived class to implement their own version of ServlinkProperties.
        /// </summary>
        protected virtual void WriteServlinkProperties()
        {
            // nop default implementation
        }

        /// <summary>
        /// Writes an empty element whose Type attribute is the protocol value's ToString text.
        /// </summary>
        void WriteNonVolatileProtocol()
        {
            _fileWriter.WriteStartElement("NonVolatileProtocol");
            _fileWriter.WriteAttributeString("Type", _sidSpecDocument.NonVolatileProtocol.ToString());
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// The Type is fixed, and the security descriptors write their own children into the open
        /// SecurityProtocol element before it is closed.
        /// </summary>
        void WriteSecurityProtocol()
        {
            _fileWriter.WriteStartElement("SecurityProtocol");
            _fileWriter.WriteAttributeString("Type", "Servlink");
            _sidSpecDocument.SecurityDescriptors.Write(_fileWriter);
            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// The three policy flags are always written as XML booleans ("true"/"false").
        /// </summary>
        void WriteSettingsPolicies()
        {
            _fileWriter.WriteStartElement("SettingsPolicies");
            _fileWriter.WriteAttributeString("AllowGroupCombinations",
                                             XmlConvert.ToString(_sidSpecDocument.AllowSettingsGroupCombinations));
            _fileWriter.WriteAttributeString("StrictConversion",
                                             XmlConvert.ToString(_sidSpecDocument.EnforceStrictSettingsConversion));
            _fileWriter.WriteAttributeString("AllowPartial",
                                             XmlConvert.ToString(_sidSpecDocument.PartialSettingsCreationAllowed));
            // The load functions are written only as a pair. If just one of the pre- and post-load
            // functions is set, neither appears. Passing this lets each function descriptor write
            // through this writer's public members.
            if ((_sidSpecDocument.PreSettingsLoadFunction != null) &&
                (_sidSpecDocument.PostSettingsLoadFunction != null))
            {
                _sidSpecDocument.PreSettingsLoadFunction.Write(_fileWriter, this, "PreLoadFunction");
                _sidSpecDocument.PostSettingsLoadFunction.Write(_fileWriter, this, "PostLoadFunction");
            }

            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Collects each distinct enumeration referenced by a parameter, keyed by enumeration name,
        /// so one shared by several parameters is written once.
        /// </summary>
        void WriteEnumerationDescriptors()
        {
            // Aggregate the enumeration descriptors for use later in writing the SID.
            var enumerations = new HybridDictionary();
            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.ParameterDescriptors.Values)
            {
                // The exact-type comparison matches only EnumeratedIntegerDescriptor itself, not a
                // subclass, unlike the "is" test in WriteType. Only ParameterDescriptors is
                // scanned here, while data items come from AllParameterDescriptors.
                if (descriptor.DataTypeDescriptor.GetType() == typeof (EnumeratedIntegerDescriptor))
                {
                    EnumerationDescriptor enumeration = ((EnumeratedIntegerDescriptor)descriptor.DataTypeDescriptor).Enumeration;
                    // The HybridDictionary indexer returns null for a missing key. This check
                    // keeps the first enumeration seen under a name and stops Add from throwing on
                    // a duplicate.
                    if (enumerations[enumeration.Name] == null)
                    {
                        enumerations.Add(enumeration.Name, enumeration);
                    }
                }
            }

            if (enumerations.Count == 0)
            {
                return;
            }

            // Output order follows HybridDictionary enumeration, which is not guaranteed to match
            // insertion order once the dictionary has grown into a hashtable.
            foreach (EnumerationDescriptor enumerationDescriptor in enumerations.Values)
            {
                WriteEnumerationDescriptor(enumerationDescriptor);
            }
        }

        /// <summary>
        /// Default behaviour lets the enumeration serialize itself; a derived writer can replace
        /// this per enumeration.
        /// </summary>
        protected virtual void WriteEnumerationDescriptor(EnumerationDescriptor enumerationDescriptor)
        {
            enumerationDescriptor.WriteSid(_fileWriter);
        }

        /// <summary>
        /// Builds a trie keyed on each parameter's name parts. The pre-order traversal then writes
        /// nested Namespace elements named by the sub keys, with each data item inside them.
        /// </summary>
        void WriteDataItems()
        {
            var trie = new Trie<SpecItemDescriptor>();
            foreach (SpecItemDescriptor descriptor in _sidSpecDocument.AllParameterDescriptors.Values)
            {
                trie.Add(descriptor.Name.AsArray, descriptor);
            }

            // The enter and leave callbacks must stay paired: each opens a Namespace element the
            // other closes. Items are written with only their last sub-name (writeFullName false),
            // so the full name survives in the file only through this nesting.
            trie.TraversePreOrder((subKey) => { _fileWriter.WriteStartElement("Namespace"); _fileWriter.WriteAttributeString("Name", subKey); },
                                  (subKey, descr) => WriteDataItem("DataItem", descr, false),
                                  (subKey) => _fileWriter.WriteEndElement());
        }

        /// <summary>
        /// Public so other descriptors can write a data item through this writer. Pass
        /// writeFullName true to put the escaped full name in Name, for items not nested in
        /// Namespace elements. The element opened by WriteStartOfDataItem stays open through every
        /// child below and is closed at the end.
        /// </summary>
        public void WriteDataItem(string nodeName, SpecItemDescriptor descriptor, bool writeFullName)
        {
            WriteStartOfDataItem(nodeName, descriptor, writeFullName);

            // <xs:choice minOccurs="1" maxOccurs="1">
            WriteType(descriptor.DataTypeDescriptor);

            // <xs:element name="ProtocolId" type="xcp:UInt32IdentifierType" minOccurs="0" maxOccurs="1" />
            WriteCommunicationProperties(descriptor, descriptor.Access);

            // <xs:element name = "Units" type="units:Units" minOccurs="0" maxOccurs="1" />
            if (!String.IsNullOrEmpty(descriptor.Units))
            {
                // Units is omitted when null or empty.
                _fileWriter.WriteElementString("Units", descriptor.Units);
            }

            // <xs:element name="InitialValue" type="xs:string" minOccurs="0" maxOccurs="1" />
            if (descriptor.Access != AccessType.ReadOnly && !(descriptor is ComputedParameterDescriptor))
            {
                // Computed and read-only items get no InitialValue and no range. A writable item
                // with a null InitialValue simply has no such element.
                if (descriptor.InitialValue != null)
                {
                    _fileWriter.WriteElementString("InitialValue", descriptor.InitialValue.AsString());
                }

                // <xs:element name="Minimum" type="range:Range" minOccurs="0" maxOccurs="1" />
                // <xs:element name="Maximum" type="range:Range" minOccurs="0" maxOccurs="1" />
                if (descriptor.DataTypeDescriptor.IsRangeConstrained(descriptor.Minimum, descriptor.Maximum))
                {
                    WriteRange(descriptor.Minimum, "Minimum");
                    WriteRange(descriptor.Maximum, "Maximum");
                }
            }

            // <xs:element ref="security:Security" minOccurs="0" maxOccurs="unbounded" />
            if (_sidSpecDocument.IsSecurityEnabled)
            {
                // Level 0 produces no Security element, so only nonzero read or write levels
                // appear, and only with security enabled.
                if (descriptor.ReadSecurityLevel != 0)
                {
                    _fileWriter.WriteStartElement("Security");
                    _fileWriter.WriteAttributeString("Operation", "Read");
                    _fileWriter.WriteAttributeString("Level", XmlConvert.ToString(descriptor.ReadSecurityLevel));
                    _fileWriter.WriteEndElement();
                }

                if (descriptor.WriteSecurityLevel != 0)
                {
                    _fileWriter.WriteStartElement("Security");
                    _fileWriter.WriteAttributeString("Operation", "Write");
                    _fileWriter.WriteAttributeString("Level", XmlConvert.ToString(descriptor.WriteSecurityLevel));
                    _fileWriter.WriteEndElement();
                }
            }

            // <xs:element name="Description" type="xs:string" minOccurs="0" maxOccurs="1" />
            if (!string.IsNullOrEmpty(descriptor.Description))
            {
                _fileWriter.WriteElementString("Description", descriptor.Description);
            }

            // <xs:element name="NonVolatileGroupId" type="xs:unsignedInt" minOccurs="0" maxOccurs="1" />
            if (descriptor.IsSetting && !(descriptor is ComputedParameterDescriptor))
            {
                // Every non-computed setting gets a NonVolatileGroupId, including a value of 0.
                _fileWriter.WriteElementString("NonVolatileGroupId", XmlConvert.ToString(descriptor.NonVolatileGroupId));
            }

            // <ExpressionType>
            if (descriptor is ComputedParameterDescriptor)
            {
                // A computed item's Expression is "parameter multiplier offset". A parameter "P",
                // multiplier 2 and offset 0.5 give "P 2 0.5".
                ExpressionDescriptor expressionDescriptor = ((ComputedParameterDescriptor)descriptor).ExpressionDescriptor;

                String expressionValue = String.Format("{0} {1} {2}", expressionDescriptor.ParameterName.EscapedName, XmlConvert.ToString(expressionDescriptor.Multiplier), XmlConvert.ToString(expressionDescriptor.Offset));
                // Trim drops the leading space left when the escaped parameter name is empty, so
                // "", 2, 0.5 become "2 0.5" rather than " 2 0.5".
                _fileWriter.WriteElementString("Expression", expressionValue.Trim());
            }

            //</ExpressionType>
            _fileWriter.WriteEndElement(); //end of DataItemType
        }

        /// <summary>
        /// Writes nothing for a null range, or for one that has neither a constant nor a non-empty
        /// parameter name. Otherwise it writes a Minimum or Maximum element holding one value
        /// choice.
        /// </summary>
        private void WriteRange(Obtanix.Sid.Descriptors.RangeLimitDescriptor range, string rangeName)
        {
            if (range == null || ((range.ConstantValue == null) && ((range.ParameterName == null) || (String.IsNullOrEmpty(range.ParameterName.EscapedName)))))
            {
                return;
            }

            _fileWriter.WriteStartElement(rangeName);

            // Inclusive is always written for a range that gets past the guard.
            _fileWriter.WriteAttributeString("Inclusive", XmlConvert.ToString(range.Inclusive));

            // A constant wins: when both a constant and a parameter name are set, only Constant is
            // written.
            if (range.ConstantValue != null)
            {
                _fileWriter.WriteElementString("Constant", range.ConstantValue.AsString());
            }
            else
            {
                _fileWriter.WriteElementString("ParameterValue", range.ParameterName.EscapedName);
            }

            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes each multi-parameter array as a DataItem whose type is a MultiParamArray element
        /// listing its elements. The array itself gets CommunicationProperties with handle 0, since
        /// WriteCommunicationProperties matches MultiParamArrayParameterDescriptor first. Unlike
        /// WriteDataItem, it writes InitialValue whatever the access, writes no Description, and
        /// writes NonVolatileGroupId per element instead of per item.
        /// </summary>
        void WriteArrays()
        {
            foreach (MultiParamArrayParameterDescriptor descriptor in _sidSpecDocument.ArrayDescriptors.Values)
            {
                WriteStartOfDataItem("DataItem", descriptor, false);

                //<MultiParamArray>
                // <Element>
                _fileWriter.WriteStartElement("MultiParamArray");

                WriteMultiParamElements(descriptor);

                //</Element>
                // </MultiParamArray>
                _fileWriter.WriteEndElement();

                WriteCommunicationProperties(descriptor, descriptor.Access);

                if (!String.IsNullOrEmpty(descriptor.Units))
                {
                    _fileWriter.WriteElementString("Units", descriptor.Units);
                }

                if (descriptor.InitialValue != null)
                {
                    _fileWriter.WriteElementString("InitialValue", descriptor.InitialValue.AsString());
                }

                if (descriptor.Access != AccessType.ReadOnly)
                {
                    // <xs:element name="Minimum" type="range:Range" minOccurs="0" maxOccurs="1" />
                    // <xs:element name="Maximum" type="range:Range" minOccurs="0" maxOccurs="1" />
                    if ((descriptor.Minimum != null && (descriptor.Minimum.ConstantValue == null || descriptor.Minimum.ConstantValue.AsDouble() != descriptor.DataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble())) ||
                        (descriptor.Maximum != null && (descriptor.Maximum.ConstantValue == null || descriptor.Maximum.ConstantValue.AsDouble() != descriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble())))
                    {
                        WriteRange(descriptor.Minimum, "Minimum");
                        WriteRange(descriptor.Maximum, "Maximum");
                    }
                }

                if (_sidSpecDocument.IsSecurityEnabled)
                {
                    if (descriptor.ReadSecurityLevel != 0)
                    {
                        _fileWriter.WriteStartElement("Security");
                        _fileWriter.WriteAttributeString("Operation", "Read");
                        _fileWriter.WriteAttributeString("Level",
                                                         XmlConvert.ToString(descriptor.ReadSecurityLevel));
                        _fileWriter.WriteEndElement();
                    }

                    if (descriptor.WriteSecurityLevel != 0)
                    {
                        _fileWriter.WriteStartElement("Security");
                        _fileWriter.WriteAttributeString("Operation", "Write");
                        _fileWriter.WriteAttributeString("Level",
                                                         XmlConvert.ToString(descriptor.WriteSecurityLevel));
                        _fileWriter.WriteEndElement();
                    }
                }

                // The array's Expression carries only multiplier and offset, with no parameter
                // name, and is written only when the expression has an effect.
                if (descriptor.ExpressionDescriptor.HasAnEffect)
                {
                    _fileWriter.WriteElementString("Expression",
                                                   XmlConvert.ToString(descriptor.ExpressionDescriptor.Multiplier) + " " +
                                                   XmlConvert.ToString(descriptor.ExpressionDescriptor.Offset));
                }
                //</ExpressionType>
                // End of DataItemType
                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Requires the descriptor's data type to be a MultiParameterArrayDescriptor; the cast
        /// throws otherwise. Each element gets its own communication properties, looked up by the
        /// element's name but with the parent array's access.
        /// </summary>
        void WriteMultiParamElements(MultiParamArrayParameterDescriptor descriptor)
        {
            // <MultiParamElement>
            foreach (MultiParamArrayElementDescriptor elementDesc in ((MultiParameterArrayDescriptor)descriptor.DataTypeDescriptor).ElementDescriptors)
            {
                // <Element>
                _fileWriter.WriteStartElement("MultiParamArrayElement");

                WriteMultiParamElementName(elementDesc);

                // Inside an element, communication properties come before the type, the reverse of
                // the order in WriteDataItem.
                WriteCommunicationProperties(elementDesc, descriptor.Access);

                WriteType(elementDesc.DataType);

                // <xs:element name="NonVolatileGroupId" type="xs:unsignedInt" minOccurs="0" maxOccurs="1" />
                if (descriptor.Access != AccessType.ReadOnly)
                {
                    // Elements of writable arrays always carry a NonVolatileGroupId, including 0;
                    // elements of read-only arrays carry none.
                    _fileWriter.WriteElementString("NonVolatileGroupId",
                                                   XmlConvert.ToString(elementDesc.NonVolatileGroupId));
                }

                _fileWriter.WriteEndElement();
                //</MultiParamElement>
            }
        }

        /// <summary>
        /// Hook for deriving class version of SidFileWriter to have its own way of specifying multi-param element name
        /// </summary>
        /// <param name="elementDesc"></param>
        protected virtual void WriteMultiParamElementName(MultiParamArrayElementDescriptor elementDesc)
        {
            // nop default implementation
        }

        void WriteLookupTables()
        {
            // Arrays are written here, so all array DataItems come before the LookupTable elements
            // that refer to them by name.
            WriteArrays(); // no need to check if there are lookUp tables, the method simply returns in such case
            foreach (LookupTableDescriptor lookupTableDescriptor in _sidSpecDocument.LookupTableDescriptors.Values)
            {
                _fileWriter.WriteStartElement("LookupTable");
                _fileWriter.WriteAttributeString("OutputArray",
                                                 lookupTableDescriptor.OutputArrayDescriptor.Name.EscapedName);
                // Index i pairs the i-th index array with the i-th input parameter. Both lists
                // need at least IndexCount entries, or the indexer throws.
                for (int i = 0; i < lookupTableDescriptor.IndexCount; i++)
                {
                    _fileWriter.WriteStartElement("Index");
                    _fileWriter.WriteAttributeString("Name", lookupTableDescriptor.IndexArrayDescriptors[i].Name.EscapedName);
                    _fileWriter.WriteAttributeString("Input",
                                                     lookupTableDescriptor.InputParameterNames[i].EscapedName);
                    _fileWriter.WriteEndElement();
                }

                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Hook for derivec class version of SidFileWriter to have its own way of specifying groups
        /// </summary>
        protected virtual void WriteGroups()
        {
            // Each group lists its members as Parameter elements. A computed member is listed as
            // its expression's source parameter and then under its own name. A bit-field member is
            // listed once per field as "Name-Field" and then under its own name. Fields "Run" and
            // "Fault" of "Status" give Status-Run, Status-Fault, Status.
            foreach (GroupDescriptor groupDescriptor in _sidSpecDocument.GroupDescriptors.Values)
            {
                _fileWriter.WriteStartElement("Group");
                _fileWriter.WriteAttributeString("Name", groupDescriptor.Name);
                _fileWriter.WriteAttributeString("Type", groupDescriptor.Type.ToString());
                foreach (ParameterName name in groupDescriptor.ParameterNames)
                {
                    var descriptor = (SpecItemDescriptor)_sidSpecDocument.AllParameterDescriptors[name];

                    if (descriptor is ComputedParameterDescriptor)
                    {
                        _fileWriter.WriteElementString("Parameter", ((ComputedParameterDescriptor)descriptor).ExpressionDescriptor.ParameterName.EscapedName);
                    }
                    else if (descriptor.DataTypeDescriptor is BitFieldsDescriptor)
                    {
                        foreach (string fieldName in ((BitFieldsDescriptor)descriptor.DataTypeDescriptor).BitFieldNames)
                        {
                            _fileWriter.WriteElementString("Parameter", descriptor.Name.EscapedName + "-" + fieldName);
                        }
                    }

                    _fileWriter.WriteElementString("Parameter", descriptor.Name.EscapedName);
                }

                _fileWriter.WriteEndElement();
            }
        }

        private void WriteFunctions()
        {
            // Every value in FunctionDescriptors must implement IFunctionDescriptor, or the cast
            // throws. Each function writes its own element and can write back through this writer.
            foreach (object obj in _sidSpecDocument.FunctionDescriptors.Values)
            {
                ((IFunctionDescriptor)obj).Write(_fileWriter, this);
            }
        }

        /// <summary>
        /// Opens the item element and leaves it open; the caller writes the children and closes it.
        /// </summary>
        private void WriteStartOfDataItem(string nodeName, SpecItemDescriptor descriptor, bool writeFullName)
        {
            _fileWriter.WriteStartElement(nodeName);

            string name = null;
            if (writeFullName)
            {
                name = descriptor.Name.EscapedName;
            }
            else
            {
                name = descriptor.Name.LastSubName;
            }
            _fileWriter.WriteAttributeString("Name", name);
            // Read-only access is shown by leaving Access out, so only other access values are
            // written.
            if (descriptor.Access != AccessType.ReadOnly)
            {
                _fileWriter.WriteAttributeString("Access", descriptor.Access.ToString());
            }
        }

        /// <summary>
        /// Resolves one CommunicationProperties element for a spec-side descriptor. Computed items
        /// and whole multi-param arrays get handle 0. Spec items and array elements take their
        /// properties from the descriptor of the same name in _sidDocument. Any other descriptor
        /// kind throws ArgumentException.
        /// </summary>
        protected virtual void WriteCommunicationProperties(IParameterDescriptor descriptor, AccessType access)
        {
            // <xs:element name="CommunicationProperties" type="internalComm:CommunicationProperties" minOccurs="0" maxOccurs="1" />
            // we need to get this data from the parentDocument since this is the descriptor for the spec, and doesn't contain 
            // all the details of the parameterDescriptor

            CommunicationProperties properties;

            // This test must stay ahead of the SpecItemDescriptor test: both kinds are used as
            // SpecItemDescriptor elsewhere, so moving it would send them to the lookup below.
            if (descriptor is ComputedParameterDescriptor || descriptor is MultiParamArrayParameterDescriptor)
            {
                properties = new CommunicationProperties(0u);
            }
            else if (descriptor is SpecItemDescriptor || descriptor is MultiParamArrayElementDescriptor)
            {
                // The lookup is by the spec descriptor's name. A name missing from the built
                // document throws an ArgumentException carrying the display name, instead of
                // failing later.
                var specParameterDescriptor = (ParameterDescriptor)_sidDocument.ParameterDescriptors[descriptor.Name];
                if (specParameterDescriptor == null)
                {
                    throw new ArgumentException(string.Format("Descriptor {0} not found while writing communication properties", descriptor.Name.DisplayName));
                }

                IDataTypeDescriptor dataTypeDescriptor = descriptor is SpecItemDescriptor
                                                             ? ((SpecItemDescriptor) descriptor).DataTypeDescriptor
                                                             : ((MultiParamArrayElementDescriptor) descriptor).DataType;

                // Explicit properties on the built descriptor win. Otherwise a handle is built
                // from the spec-side data type, the built descriptor's address and the access
                // passed in.
                if (specParameterDescriptor.CommunicationProperties == null)
                {
                    properties = new CommunicationProperties(_handleBuilder.CreateHandle(dataTypeDescriptor, specParameterDescriptor.Address, access));
                }
                else
                {
                    properties = specParameterDescriptor.CommunicationProperties;
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Descriptor of type {0} is not supported.",
                                                           descriptor.GetType()));
            }

            properties.Write(_fileWriter);
        }

        /// <summary>
        /// Writes one type element chosen by the runtime type. The first matching "is" test wins,
        /// so EnumeratedIntegerDescriptor and BitVectorDescriptor are tested before
        /// IntegerDescriptor. Each supported branch opens exactly one element, and the shared
        /// WriteEndElement at the end closes it.
        /// </summary>
        void WriteType(object dataTypeDescriptor)
        {
            if (dataTypeDescriptor is BooleanDescriptor)
            {
                _fileWriter.WriteStartElement("Boolean");

                var descriptor = (BooleanDescriptor)dataTypeDescriptor;
                _fileWriter.WriteAttributeString("Size", XmlConvert.ToString(descriptor.Size));
            }
            else if (dataTypeDescriptor is BitFieldsDescriptor)
            {
                _fileWriter.WriteStartElement("BitFields");
                var descriptor = (BitFieldsDescriptor) dataTypeDescriptor;
                _fileWriter.WriteAttributeString("Size", XmlConvert.ToString(descriptor.Size));
                _fileWriter.WriteAttributeString("IsSigned", XmlConvert.ToString(descriptor.IsSigned));
                WriteFields(descriptor.BitFieldNames);
            }
            else if (dataTypeDescriptor is EnumeratedIntegerDescriptor)
            {
                _fileWriter.WriteStartElement("Integer");
                var descriptor = (EnumeratedIntegerDescriptor)dataTypeDescriptor;
                // An enumerated integer refers to its enumeration by escaped name, matching the
                // enumerations written earlier by WriteEnumerationDescriptors.
                _fileWriter.WriteAttributeString("Enumeration", descriptor.Enumeration.Name.EscapedName);
                _fileWriter.WriteAttributeString("Size", XmlConvert.ToString(descriptor.Size));
                _fileWriter.WriteAttributeString("IsSigned", XmlConvert.ToString(descriptor.IsSigned));
            }
            else if (dataTypeDescriptor is BitVectorDescriptor)
            {
                var descriptor = (BitVectorDescriptor)dataTypeDescriptor;

                _fileWriter.WriteStartElement("BitVector");
                _fileWriter.WriteAttributeString("Size", descriptor.Size.ToString());

                // The position counts every entry, including null ones, so named bits keep their
                // true index. Names [A, null, C] give A at 0 and C at 2.
                var bitPosition = 0;
                foreach (var bitName in descriptor.BitNames)
                {
                    if (bitName != null)
                    {
                        _fileWriter.WriteStartElement("Bit");
                        _fileWriter.WriteAttributeString("Name", bitName.DisplayName);
                        _fileWriter.WriteAttributeString("Position", bitPosition.ToString());
                        _fileWriter.WriteEndElement();
                    }
                    bitPosition++;
                }
            }
            else if (dataTypeDescriptor is IntegerDescriptor)
            {
                _fileWriter.WriteStartElement("Integer");
                _fileWriter.WriteAttributeString("Size",
                                                 XmlConvert.ToString(((IntegerDescriptor)dataTypeDescriptor).Size));
                _fileWriter.WriteAttributeString("IsSigned",
                                                 XmlConvert.ToString(((IntegerDescriptor)dataTypeDescriptor).IsSigned));
                // MaximumPercentageChange is written only when it differs from 10, so 25 appears
                // and 10 is left implied. The same rule applies to FixedReal and Float.
                if (((IntegerDescriptor) dataTypeDescriptor).MaximumPercentageChange != 10u)
                {
                    _fileWriter.WriteAttributeString("MaximumPercentageChange",
                        XmlConvert.ToString(((IntegerDescriptor) dataTypeDescriptor).MaximumPercentageChange));
                }
            }
            else if (dataTypeDescriptor is FixedRealDescriptor)
            {
                _fileWriter.WriteStartElement("FixedReal");
                _fileWriter.WriteAttributeString("Whole",
                                                 XmlConvert.ToString(((FixedRealDescriptor)dataTypeDescriptor).WholeSize));
                _fileWriter.WriteAttributeString("Fraction",
                                                 XmlConvert.ToString(((FixedRealDescriptor)dataTypeDescriptor).FractionSize));
                if (((FixedRealDescriptor)dataTypeDescriptor).MaximumPercentageChange != 10u)
                {
                    _fileWriter.WriteAttributeString("MaximumPercentageChange",
                        XmlConvert.ToString(((FixedRealDescriptor)dataTypeDescriptor).MaximumPercentageChange));
                }
            }
            else if (dataTypeDescriptor is FloatDescriptor)
            {
                _fileWriter.WriteStartElement("Float");
                _fileWriter.WriteAttributeString("Precision",
                                                 ((FloatDescriptor)dataTypeDescriptor).Precision.ToString());
                if (((FloatDescriptor)dataTypeDescriptor).MaximumPercentageChange != 10u)
                {
                    _fileWriter.WriteAttributeString("MaximumPercentageChange",
                        XmlConvert.ToString(((FloatDescriptor) dataTypeDescriptor).MaximumPercentageChange));
                }
            }
            else if (dataTypeDescriptor is StringDescriptor)
            {
                _fileWriter.WriteStartElement("String");
                _fileWriter.WriteAttributeString("MaximumSize",
                                                 XmlConvert.ToString(((StringDescriptor)dataTypeDescriptor).PreSidSchema22MaxSize));
                _fileWriter.WriteAttributeString("Encoding",
                                                 ((StringDescriptor) dataTypeDescriptor).EncodingAsSidString());
            }
            else
            {
                // An unsupported type writes only a trace message, then reaches the shared
                // WriteEndElement like the other branches.
                System.Diagnostics.Trace.WriteLine("The dataType: " + dataTypeDescriptor + " is not supported.",
                                                   "SidFileWriter");
            }
            _fileWriter.WriteEndElement();
        }

        private void WriteFields(string[] fields)
        {
            // Empty or null field names are skipped, but Position is still the array index.
            // ["Run", "", "Fault"] gives Run at 0 and Fault at 2.
            for (Int32 i = 0; i < fields.Length; i++)
            {
                if (!String.IsNullOrEmpty(fields[i]))
                {
                    _fileWriter.WriteStartElement("Field");
                    _fileWriter.WriteAttributeString("Name", fields[i]);
                    _fileWriter.WriteAttributeString("Position", XmlConvert.ToString(i));
                    _fileWriter.WriteEndElement();
                }
            }
        }

        void WriteEventStatusDescriptors()
        {
            // Uses the same trie and Namespace nesting as WriteDataItems, with each event status
            // written under its last sub-name.
            var trie = new Trie<EventStatusDescriptor>();
            foreach (EventStatusDescriptor descriptor in _sidSpecDocument.EventStatusDescriptors.Values)
            {
                trie.Add(descriptor.Name.AsArray, descriptor);
            }

            trie.TraversePreOrder((subKey) => { _fileWriter.WriteStartElement("Namespace"); _fileWriter.WriteAttributeString("Name", subKey); },
                                  (subKey, descr) => WriteEventStatus(descr),
                                  (subKey) => _fileWriter.WriteEndElement());
        }

        /// <summary>
        /// Child order follows the schema comments: required communication properties, then the
        /// optional command, state and selector references, Security, Attribute and Event. Security
        /// here depends only on a level above 0, not on IsSecurityEnabled, and the level is written
        /// with ToString.
        /// </summary>
        private void WriteEventStatus(EventStatusDescriptor eventStatusDescriptor)
        {
            // <xs:element name="EventStatus" minOccurs="0" maxOccurs="1">
            _fileWriter.WriteStartElement("EventStatus");
            _fileWriter.WriteAttributeString("Name", eventStatusDescriptor.Name.LastSubName);

            // <xs:attribute name="CommandName" type="eventStatus:CommandName" use="optional" />
            if (!string.IsNullOrEmpty(eventStatusDescriptor.CommandName))
            {
                _fileWriter.WriteAttributeString("CommandName", eventStatusDescriptor.CommandName);
            }

            // <xs:attribute name = "CommandAllName" type="eventStatus:CommandName" use="optional" />
            if (!string.IsNullOrEmpty(eventStatusDescriptor.CommandAllName))
            {
                _fileWriter.WriteAttributeString("CommandAllName", eventStatusDescriptor.CommandAllName);
            }

            // <xs:element name = "CommunicationProperties" type="internalComm:CommunicationProperties" minOccurs="1" maxOccurs="1" />

            WriteEventStatusEventsArrayReference(eventStatusDescriptor);

            // <xs:element name = "CommandCommunicationProperties" type="internalComm:CommunicationProperties" minOccurs="0" maxOccurs="1" />
            WriteEventStatusCommandParameterReference(eventStatusDescriptor.InvokeCommuncationParameterName);

            // <xs:element name = "StateCommunicationProperties" type="internalComm:CommunicationProperties" minOccurs="0" maxOccurs="1" />
            WriteEventStatusParameterReference("StateCommunicationProperties", eventStatusDescriptor.StateCommunicationParameterName);

            // <xs:element name = "SelectorCommunicationProperties" type="internalComm:CommunicationProperties" minOccurs="0" maxOccurs="1" />
            WriteEventStatusParameterReference("SelectorCommunicationProperties", eventStatusDescriptor.SelectorCommuncationParameterName);

            // <xs:element ref="security:Security" minOccurs="0" maxOccurs="unbounded" />
            if (eventStatusDescriptor.ReadSecurityLevel > 0)
            {
                _fileWriter.WriteStartElement("Security");
                _fileWriter.WriteAttributeString("Operation", "Read");
                _fileWriter.WriteAttributeString("Level", eventStatusDescriptor.ReadSecurityLevel.ToString());
                _fileWriter.WriteEndElement();
            }

            if (eventStatusDescriptor.WriteSecurityLevel > 0)
            {
                _fileWriter.WriteStartElement("Security");
                _fileWriter.WriteAttributeString("Operation", "Write");
                _fileWriter.WriteAttributeString("Level", eventStatusDescriptor.WriteSecurityLevel.ToString());
                _fileWriter.WriteEndElement();
            }

            // <xs:element name="Attribute" type="eventStatus:AttributeType" minOccurs="0" maxOccurs="unbounded" />
            WriteAttributes(eventStatusDescriptor.Attributes);

            // <xs:element name="Event" type="eventStatus:EventType" minOccurs="0" maxOccurs="unbounded" />
            WriteEvents(eventStatusDescriptor.Events, eventStatusDescriptor.GetConstantAttributes);

            _fileWriter.WriteEndElement();
        }

        /// <summary>
        /// Hook for derived class to write the event status event array reference
        /// </summary>
        protected virtual void WriteEventStatusEventsArrayReference(EventStatusDescriptor eventStatusDescriptor)
        {
            // Finds the built event status by the spec descriptor's name. The events address comes
            // from ObjectSidDocument, so _sidDocument must be that type or the cast throws.
            var builtDescriptor = (Obtanix.Sid.Descriptors.EventStatusDescriptor) _sidDocument.EventStatusDescriptors[eventStatusDescriptor.Name];
            uint eventsAddress = ((ObjectSidDocument)_sidDocument).EventStatusAddress(builtDescriptor);

            // The handle has no data type and is always read-only.
            var communicationProperties = new CommunicationProperties(_handleBuilder.CreateHandle(null, eventsAddress, AccessType.ReadOnly));
            communicationProperties.Write("CommunicationProperties", _fileWriter);
        }

        /// <summary>
        /// Hook for derived class to write event status "selector" or "state" parameters (whatever that means)
        /// </summary>
        /// <param name="parameterRole"></param>
        /// <param name="parametername"></param>
        protected virtual void WriteEventStatusParameterReference(string parameterRole, ParameterName parametername)
        {
            // A null parameter name or an empty escaped name means the role is absent, so nothing
            // is written.
            if (parametername == null || string.IsNullOrEmpty(parametername.EscapedName))
            {
                return;
            }

            // The handle uses the built parameter's own data type and address, with read-write
            // access. The element is named after the role passed in.
            var descriptor = (ParameterDescriptor)_sidDocument.ParameterDescriptors[parametername];
            var communicationProperties = new CommunicationProperties(
                _handleBuilder.CreateHandle(
                    descriptor.DataTypeDescriptor, descriptor.Address, AccessType.ReadWrite));
            communicationProperties.Write(parameterRole, _fileWriter);
        }

        /// <summary>
        /// Hook for derived class to write the event status command parameter reference
        /// </summary>
        protected virtual void WriteEventStatusCommandParameterReference(ParameterName parametername)
        {
            if (parametername == null || string.IsNullOrEmpty(parametername.EscapedName))
            {
                return;
            }

            var descriptor = (ParameterDescriptor)_sidDocument.ParameterDescriptors[parametername];
            // The command handle always uses an 8-bit boolean type, whatever the built parameter's
            // own type. Only the parameter's address is taken from it.
            IDataTypeDescriptor commandDataType = new BooleanDescriptor(8); // defaulted to UInt8

            var communicationProperties = new CommunicationProperties(
                _handleBuilder.CreateHandle(commandDataType, descriptor.Address, AccessType.ReadWrite));
            communicationProperties.Write("CommandCommunicationProperties", _fileWriter);
        }

        void WriteAttributes(IList<EventAttributeDescriptor> attributes)
        {
            foreach (EventAttributeDescriptor attribute in attributes)
            {
                _fileWriter.WriteStartElement("Attribute");
                _fileWriter.WriteAttributeString("Name", attribute.Name);
                // bool.ToString gives "True"/"False", not the lower-case form that XmlConvert
                // produces elsewhere in this writer.
                _fileWriter.WriteAttributeString("IsConst", attribute.IsConstant.ToString());

                // The attribute's type element is nested inside Attribute, written by the same
                // WriteType used for data items.
                WriteType(attribute.DataTypeDescriptor);

                if (!string.IsNullOrEmpty(attribute.Description))
                {
                    _fileWriter.WriteElementString("Description", attribute.Description);
                }
                _fileWriter.WriteEndElement();
            }
        }

        void WriteEvents(IList<EventDescriptor> events, IList<EventConstantAttributeDescriptor> constDescriptorList)
        {
            foreach (EventDescriptor eventDesc in events)
            {
                _fileWriter.WriteStartElement("Event");
                _fileWriter.WriteAttributeString("Identifier", eventDesc.Identifier.ToString());

                // Each event writes one Constant per constant attribute, in the order of
                // constDescriptorList, looked up in the event's Constants by that descriptor and
                // trimmed.
                foreach (EventConstantAttributeDescriptor constDescr in constDescriptorList)
                {
                    _fileWriter.WriteElementString("Constant", eventDesc.Constants[constDescr].Trim());
                }

                if (!string.IsNullOrEmpty(eventDesc.Description))
                {
                    _fileWriter.WriteElementString("Description", eventDesc.Description);
                }
                _fileWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Protected so derived writers' hooks write into the same stream. It is the only path to
        /// the output file.
        /// </summary>
        protected readonly XmlTextWriter _fileWriter;
        private SidSpecDocument _sidSpecDocument;
        /// <summary>
        /// Null until Write assigns it; helpers that look up built descriptors depend on it being
        /// set.
        /// </summary>
        private ISidDocument _sidDocument;
        private readonly string _sidFileName;
        /// <summary>
        /// Builds handles for descriptors that carry no explicit communication properties, and for
        /// event status references.
        /// </summary>
        private readonly ServlinkHandleBuilder _handleBuilder;
    }
}
