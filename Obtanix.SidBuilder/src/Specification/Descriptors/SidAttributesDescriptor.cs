/*
 * Reads the attributes of a SID file's root element into a settings object and applies the
 * required checks. The XML constructor copies each known attribute, matched by exact
 * case-sensitive name, and silently ignores all others. After the loop it requires a schema
 * location from whose file name a version number can be taken, and a non-empty identifier; it
 * fills the application description from the identifier when none is given. The parameterless
 * constructor keeps the field defaults: a handle size of 32 with the most significant byte first.
 * Every value is exposed through a settable property.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Sid;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    internal class SidAttributesDescriptor
    {
        public SidAttributesDescriptor()
        {
        }

        public SidAttributesDescriptor( XmlNode sidAttributeNode )
        {
            // Kept local because only the version number taken from it is stored.
            string schemaFileName = null;

            foreach( XmlNode attribute in sidAttributeNode.Attributes )
            {
                if( attribute.Name.Equals( "Specification" ) )
                {
                    _specification = attribute.Value;
                    continue;
                }

                if( attribute.Name.Equals( "xsi:noNamespaceSchemaLocation" ) )
                {
                    schemaFileName = attribute.Value;
                    continue;
                }

                if( attribute.Name.Equals( "Identifier" ) )
                {
                    _identifier = attribute.Value;
                    // An empty Identifier attribute becomes the literal text "Identifier", so it
                    // passes the identifier check below.
                    if( string.IsNullOrEmpty( _identifier ) )
                    {
                        _identifier = "Identifier";
                    }
                    continue;
                }

                if( attribute.Name.Equals( "IdentifierAddress" ) )
                {
                    // XmlConvert throws FormatException or OverflowException for text that is not
                    // a valid unsigned 32-bit number.
                    _identifierAddress = XmlConvert.ToUInt32( attribute.Value );
                    continue;
                }

                if( attribute.Name.Equals( "ApplicationDescription" ) )
                {
                    _appDescription = attribute.Value;
                    continue;
                }

                if( attribute.Name.Equals( "Version" ) )
                {
                    _sidSpecVersion = XmlConvert.ToInt32( attribute.Value );
                    continue;
                }

                if( attribute.Name.Equals( "HandleSize" ) )
                {
                    // Only the exact text "32bit" gives 0x20 (32); any other value, including
                    // "32BIT", gives 0x28 (40), and a missing attribute keeps the default of 32.
                    if( attribute.Value.Equals( "32bit" ) )
                    {
                        _handleSize = 0x20;
                    }
                    else
                    {
                        _handleSize = 0x28;
                    }
                    continue;
                }

                if( attribute.Name.Equals( "IsMostSignificantByteFirst" ) )
                {
                    // XmlConvert accepts "true", "false", "1" and "0"; any other text throws
                    // FormatException.
                    _isMostSignificantByteFirst = XmlConvert.ToBoolean( attribute.Value );
                    continue;
                }

                if( attribute.Name.Equals( "StrictSpecificationCompatibility" ) )
                {
                    _strictSpecificationCompatibility = XmlConvert.ToBoolean( attribute.Value );
                    continue;
                }
            }

            // These checks run after the loop, so the order of attributes in the file doesn't
            // matter.
            if( string.IsNullOrEmpty( schemaFileName ) )
            {
                throw new XmlException( "Invalid SID file. Unsupported schema version." );
            }

            // Throws when the file name does not fit the pattern ParseSchemaVersion expects.
            _schemaVersion = ParseSchemaVersion( schemaFileName );

            if( string.IsNullOrEmpty(_identifier) || _identifier.Equals( new ApplicationIdentifier() ) )
            {
                throw new XmlException( "Missing SID Identifier in SID file." );
            }

            // Without an ApplicationDescription attribute, the description is the same as the
            // identifier text.
            if( string.IsNullOrEmpty( _appDescription ) )
            {
                _appDescription = _identifier.ToString();
            }
        }

        #region PUBLIC PROPERTIES

        public string Specification
        {
            get { return _specification; }
            set { _specification = value; }
        }

        public int SchemaVersion
        {
            get { return _schemaVersion; }
            set { _schemaVersion = value; }
        }

        public string ApplicationDescription
        {
            get { return _appDescription; }
            set { _appDescription = value; }
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public uint IdentifierAddress
        {
            get { return _identifierAddress; }
            set { _identifierAddress = value; }
        }

        public int HandleSize
        {
            get { return _handleSize; }
            set { _handleSize = value; }
        }

        public int SidSpecVersion
        {
            get { return _sidSpecVersion; }
            set { _sidSpecVersion = value; }
        }

        public bool IsMostSignificantByteFirst
        {
            get { return _isMostSignificantByteFirst; }
            set { _isMostSignificantByteFirst = value; }
        }

        public bool StrictSpecificationCompatibility
        {
            get { return _strictSpecificationCompatibility; }
            set { _strictSpecificationCompatibility = value; }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Raises the number read from the Version attribute by one, with no upper bound.
        /// </summary>
        public void IncrementSidSpecVersion()
        {
            _sidSpecVersion++;
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// The pattern is anchored at both ends, so "SidSpec3.xsd" gives 3; "schemas/SidSpec3.xsd"
        /// or "SidSpec.xsd" don't match, which leaves Groups[1].Value empty, and int.Parse then
        /// throws FormatException.
        /// </summary>
        private static int ParseSchemaVersion( string sidSchema )
        {
            //Parse schema file name using regular expressions
            //Schemas have the name shown in the format below
            Regex versionRegex = new Regex( @"^SidSpec(\d+)\.xsd$" );
            Match match = versionRegex.Match( sidSchema );

            int version = int.Parse( match.Groups[ 1 ].Value );

            return version;
        }

        #endregion

        #region DATA MEMBERS

        private string _specification;
        private int _schemaVersion;
        private string _appDescription;
        private uint _identifierAddress;
        private string _identifier;
        /// <summary>
        /// This default is the same value that "32bit" sets.
        /// </summary>
        private int _handleSize = 32;
        private int _sidSpecVersion;
        private bool _isMostSignificantByteFirst = true;
        private bool _strictSpecificationCompatibility;

        #endregion
    }
}
