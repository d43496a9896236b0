/*
 * Builds the description of one element of a multi-parameter array, either from its XML node in a
 * SID file or straight from given values. Parse wraps the XML constructor so that a malformed
 * element is traced and left out of the list instead of ending the whole parse. The XML
 * constructor reads the node's attributes first and then its child nodes, so a child can replace a
 * value an attribute set. The properties then expose the stored values through the parameter
 * descriptor interfaces.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    public class MultiParamArrayElementDescriptor : IParameterDescriptor {
        /// <summary>
        /// Set by the XML constructor only from a Handle attribute or a CommunicationProperties
        /// child; otherwise it keeps its default.
        /// </summary>
        CommunicationProperties _communicationProperties;
        private ParameterName _elementName;
        /// <summary>
        /// Zero is kept when the file has no NonVolatileGroupId element.
        /// </summary>
        private uint _nonVolatileGroupId = 0;
        /// <summary>
        /// Set only from a Float or Integer child; if both appear, the one read last is kept.
        /// </summary>
        private IDataTypeDescriptor _dataTypeDescriptor;


        /// <summary>
        /// Only FormatException is caught; the element is then not added, and the following
        /// elements can still be parsed by their own calls.
        /// </summary>
        public static void Parse( int schemaVersion, XmlNode arrayElementNode, List<MultiParamArrayElementDescriptor> arrayElements ) {
            try {
                arrayElements.Add( new MultiParamArrayElementDescriptor( schemaVersion, arrayElementNode ) );
            }
            catch ( FormatException e ) {
                System.Diagnostics.Trace.WriteLine( "FormatException in " + typeof (MultiParamArrayElementDescriptor).Name + ": " + e.Message );
            }
        }

        /// <summary>
        /// For example, Handle="5" stores new CommunicationProperties(5). An attribute with any
        /// other name is traced and ignored.
        /// </summary>
        public MultiParamArrayElementDescriptor( int schemaVersion, XmlNode arrayElementNode ) {
            foreach ( XmlNode childNode in arrayElementNode.Attributes ) {
                if ( childNode.Name.Equals( "Name" ) ) {
                    _elementName = new ParameterName( childNode.Value );
                }
                else if ( childNode.Name.Equals( "Handle" ) ) {
                    _communicationProperties = new CommunicationProperties( XmlConvert.ToUInt32( childNode.Value ) );
                }
                else {
                    System.Diagnostics.Trace.WriteLine( string.Format( "Unexpected attribute ({0}) in MultiParamArrayElement in SID file.", childNode.Name ), "SID Parser" );
                }
            }
            // Checked after all attributes are read, so Name may stand anywhere among them.
            if ( _elementName == null ) {
                // Without Name the element has no name, and ToString would have nothing to show,
                // so construction stops here.
                System.Diagnostics.Trace.WriteLine( string.Format( "Missing attribute(s) in MultiParamArrayElement definition in SID file." ), "SID Parser" );
                throw new FormatException( string.Format( "Missing attribute(s) in MultiParamArrayElement definition in SID file." ) );
            }
            foreach ( XmlNode childNode in arrayElementNode.ChildNodes ) {
                if ( childNode.Name.Equals( "NonVolatileGroupId" ) ) {
                    // Non-numeric text makes XmlConvert throw FormatException, which Parse
                    // catches. A repeated NonVolatileGroupId keeps the last value.
                    _nonVolatileGroupId = XmlConvert.ToUInt32( childNode.InnerText );
                }
                else if ( childNode.Name.Equals( "CommunicationProperties" ) ) {
                    // A CommunicationProperties child node replaces any value set from the Handle
                    // attribute, because child nodes are read after the attributes.
                    _communicationProperties = CommunicationProperties.Parse( childNode );
                }
                else if ( childNode.Name.Equals( "Float" ) || childNode.Name.Equals( "Integer" ) ) {
                    _dataTypeDescriptor = new DataTypeParser( schemaVersion, null ).ParseDataType( childNode, null );
                }
                else {
                    System.Diagnostics.Trace.WriteLine( string.Format( "Unexpected child node ({0}) in MultiParamArrayElement in SID file.", childNode.Name ), "SID Parser" );
                }
            }
        }

        /// <summary>
        /// Values are stored as given, with no checks, unlike the XML path.
        /// </summary>
        public MultiParamArrayElementDescriptor( ParameterName name, CommunicationProperties communicationProperties,
                                                 uint nonVolatileGroupId, IDataTypeDescriptor dataTypeDescriptor ) {
            _elementName = name;
            _communicationProperties = communicationProperties;
            _nonVolatileGroupId = nonVolatileGroupId;
            _dataTypeDescriptor = dataTypeDescriptor;

        }

        #region IIdDescriptor Members
        public CommunicationProperties CommunicationProperties {
            get { return _communicationProperties; }
        }
        #endregion

        #region IParameterDescriptor Members

        public ParameterName Name {
            get { return _elementName; }
        }

        public IDataTypeDescriptor DataType {
            get { return _dataTypeDescriptor; }
        }

        public uint NonVolatileGroupId {
            // Writable, so the group can be changed after parsing.
            set { _nonVolatileGroupId = value; }
            get { return _nonVolatileGroupId; }
        }

        public override string ToString() {
            // The XML constructor guarantees a name, so this holds for parsed elements.
            return _elementName.DisplayName;
        }

        public bool SupportsTextSearch {
            // Array elements never take part in text search and are never hidden.
            get { return false; }
        }

        public bool IsHidden {
            get { return false; }
        }

        #endregion

    }
}
