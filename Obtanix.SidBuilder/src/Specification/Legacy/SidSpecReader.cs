using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Xml;
using System;

namespace Obtanix.SidBuilder.Specification.Legacy
{
    /// <summary>
    /// Class for reading Legacy Sid Specification Files
    /// </summary>
    public class SidSpecReader
    {
        private string _sidSpecFileName;
        private DataItem _dataItem;
        private EnumerationDataType _enumDataType;

        private ServiceInterfaceDefinitionSpecification _serviceInterfaceDefSpec = 
            new ServiceInterfaceDefinitionSpecification();

        private bool _scanChildren = true; // special handling for enum values

        //List containing the parsed data items by name
        private SortedList<string, DataItem> _accessList = new SortedList<string, DataItem>();

        //List containing parsable nodes
        private SortedList<string, Action<XmlNode>> _parseNodeList = new SortedList<string, Action<XmlNode>>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SidSpecFileName"></param>
        public SidSpecReader(string SidSpecFileName)
        {
            _sidSpecFileName = SidSpecFileName;
            // The whole file is parsed in the constructor, so a bad file fails at construction and
            // no partly built reader is returned.
            Parse();

        }

        /// <summary>
        /// Get the data item in the access list
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public DataItem GetDataItem(string nodeName)
        {
            // Lookup is by the item's Name and is case-sensitive. Null is returned for an unknown
            // name.
            if (_accessList.ContainsKey(nodeName))
            {
                return _accessList[nodeName];
            }

            return null;
        }

        /// <summary>
        /// Read only property returning the service interface definition specification
        /// </summary>
        public ServiceInterfaceDefinitionSpecification ServiceInterfaceDefinitionSpecification
        {
            get
            {
                return _serviceInterfaceDefSpec;
            }
        }



        /// <summary>
        /// Extracts the deflated XML from the .SIDSpec file and places it in a memory stream
        /// </summary>
        /// <returns></returns>
        private MemoryStream ExtractXMLData()
        {
            MemoryStream ms = null;
            using (FileStream fileStream = new FileStream(_sidSpecFileName, System.IO.FileMode.Open, 
                FileAccess.Read))
            {
                // 26 byte header
                // Following the header, there is a 2-byte little endian count of the number of characters
                // in the file name, followed by those bytes encoding the file name (unnecessary as we
                // already know the file name).

                fileStream.Position = 26;
                // The two bytes after the 26-byte header hold the file name length, low byte
                // first; for bytes 0x0A, 0x01 the count is 0x010A = 266.
                int fileNameCount = fileStream.ReadByte() | fileStream.ReadByte() << 8;

                //Skip past the file name
                fileStream.Position += 2 + fileNameCount;

                //Perform the decompression
                ms = ReadAllBytesFromStream(new DeflateStream(fileStream, CompressionMode.Decompress,true));
            }

            return ms;
        }

        /// <summary>
        /// Read all bytes from the file and place in memory stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private MemoryStream ReadAllBytesFromStream(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            byte[] buffer = new byte[100];
            
            while (true)
            {
                // This reads until Read returns 0, which marks the end of the decompressed data.
                // Short reads are appended as they come.
                int length = stream.Read(buffer, 0, buffer.Length);
                if (length == 0)
                {
                    break;
                }

                ms.Write(buffer, 0, length);
            }

            //Initialize the pointer to the beginning of the stream
            ms.Position = 0;

            return ms;
        }

 
        /// <summary>
        /// Traverses the nodeList containing the XML enum definitions
        /// </summary>
        private void TraverseEnumChildNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (node.Name.Equals("Name"))
                {
                    _enumDataType = new EnumerationDataType();
                    _enumDataType.Name = GetLeafValue(node.ChildNodes);
                }
                else if (node.Name.Equals("Value"))
                {
                    _enumDataType.Value = GetLeafValue(node.ChildNodes);
                    _dataItem.DataType.EnumType.Add(_enumDataType);
                    _enumDataType = null;
                }

            }
        }

        /// <summary>
        /// Traverses the nodeList containing the XML bit vector definitions
        /// </summary>
        /// <param name="nodeList"></param>
        private void TraverseBitVectorChildNodes(XmlNodeList nodeList)
        {
            foreach (XmlNode node in nodeList)
            {
                if (node.Name.Equals("ExposeBaseType"))
                {
                    _dataItem.DataType.BitVector.ExposeBaseType = GetLeafValue(node.ChildNodes);
                }
                else if (node.Name.Contains("Bit"))
                {
                    _dataItem.DataType.BitVector.BitValues.Add(GetLeafValue(node.ChildNodes));
                }
            }
        }
        /// <summary>
        /// Gets the value for the node's text
        /// </summary>
        /// <param name="nodeList"></param>
        /// <returns></returns>
        private string GetLeafValue(XmlNodeList nodeList)
        {
            // This returns the first direct text child, or null when the node has no text, such as
            // an empty element.
            foreach (XmlNode node in nodeList)
            {
                //Hack, just grab the value of #text to get the leaf value
                if (node.Name.Equals("#text"))
                {
                    return node.Value.ToString();
                }
            }

            return null;
        }


        /// <summary>
        /// Traverse the nodes for the Sid Spec file
        /// </summary>
        private void TraverseChildNodes(XmlNodeList nodeList)
        {

            foreach (XmlNode node in nodeList)
            {
                // The handler runs before the node's children are visited. Because of this, a
                // DataItem handler sees the previous item before the new one's fields overwrite
                // it.
                if (_parseNodeList.ContainsKey(node.Name))
                {
                    _parseNodeList[node.Name].Invoke(node);
                }

                if (node.HasChildNodes)
                {
                    if (_scanChildren)
                    {
                        TraverseChildNodes(node.ChildNodes);
                    }

                    // The skip flag is reset after every node that has children, so a false value
                    // set by an Enumeration node suppresses the descent only into that node's own
                    // children.
                    _scanChildren = true;
                }
            }
        }


        //Build the parse node list for the legacy sid spec file
        private void BuildParseNodeList()
        {
            _parseNodeList.Add("SIDNameVariable", ParseSIDNameVariable);
            _parseNodeList.Add("WordSize", ParseWordSize);
            _parseNodeList.Add("DataItem", ParseDataItem);
            // A Name node anywhere in the tree is routed to ParseName, apart from enum value
            // names, which are read by the enum traversal because the descent into them is
            // skipped.
            _parseNodeList.Add("Name", ParseName);
            _parseNodeList.Add("ProgramDefinedName", ParseProgramDefinedName);
            _parseNodeList.Add("Access", ParseAccess);
            _parseNodeList.Add("InitialValue", ParseInitialValue);
            _parseNodeList.Add("InputMinimum", ParseInputMinimum);
            _parseNodeList.Add("InputMaximum", ParseInputMaximum);
            _parseNodeList.Add("Real", ParseReal);
            _parseNodeList.Add("Integer", ParseInteger);
            _parseNodeList.Add("Enumeration", ParseEnumeration);
            _parseNodeList.Add("String", ParseString);
            _parseNodeList.Add("ExposeBaseType", ParseExposeBaseType);
            _parseNodeList.Add("Size", ParseSize);
            _parseNodeList.Add("BitVector8", ParseBitVector);
            _parseNodeList.Add("BitVector16", ParseBitVector);
            _parseNodeList.Add("BitVector32", ParseBitVector);
            _parseNodeList.Add("Units", ParseUnits);
          
        }

        //Methods to parse the nodes
        private void ParseSIDNameVariable(XmlNode node)
        {
            _serviceInterfaceDefSpec.Header.SIDNameVariable = GetLeafValue(node.ChildNodes);
        }

        private void ParseWordSize(XmlNode node)
        {
            _serviceInterfaceDefSpec.Header.WordSize = GetLeafValue(node.ChildNodes);
        }

        private void ParseDataItem(XmlNode node)
        {
            // At the start of each DataItem the item built so far is stored. The first DataItem
            // has nothing before it, and the last one is stored by Parse after traversal ends.
            if (_dataItem != null)
            {
                _serviceInterfaceDefSpec.DataItem.Add(_dataItem);
                // SortedList.Add throws on a duplicate key, so two data items with the same name
                // stop the parse.
                _accessList.Add(_dataItem.Name, _dataItem);
            }
           _dataItem = new DataItem();
        }

        private void ParseName(XmlNode node)
        {
            _dataItem.Name = GetLeafValue(node.ChildNodes);
        }

        private void ParseProgramDefinedName(XmlNode node)
        {
            _dataItem.ProgramDefinedName = GetLeafValue(node.ChildNodes);
        }

        private void ParseAccess(XmlNode node)
        {
            // The leaf text must name an Access member. Null or unknown text makes Enum.Parse
            // throw.
            _dataItem.Access = (Access)Enum.Parse(typeof(Access), GetLeafValue(node.ChildNodes));
        }

        private void ParseInitialValue(XmlNode node)
        {
            _dataItem.InitialValue = GetLeafValue(node.ChildNodes);
        }

        private void ParseInputMinimum(XmlNode node)
        {
            _dataItem.InputMinimum = GetLeafValue(node.ChildNodes);
        }
        private void ParseInputMaximum(XmlNode node)
        {
            _dataItem.InputMaximum = GetLeafValue(node.ChildNodes);
        }

        private void ParseReal(XmlNode node)
        {
            _dataItem.DataType.Value = GetLeafValue(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Real;
        }

        private void ParseInteger(XmlNode node)
        {
            _dataItem.DataType.Value = GetLeafValue(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Integer;
      
        }

        private void ParseEnumeration(XmlNode node)
        {
            // Each Name starts a new enum entry and the next Value completes and adds it. A Value
            // that comes with no Name before it dereferences a null entry.
            TraverseEnumChildNodes(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.Enumeration;

            //Don't recursively process child nodes because the enum values are already processed
            _scanChildren = false;

        }

        private void ParseString(XmlNode node)
        {
            // The children are walked here and then walked again by the caller, because the skip
            // flag stays true. Size and ExposeBaseType handlers therefore run twice with the same
            // values.
            TraverseChildNodes(node.ChildNodes);
            _dataItem.DataType.TypeValue = ValueType.String;
  
        }
        private void ParseExposeBaseType(XmlNode node)
        {
            _dataItem.DataType.StringDataType.ExposeBaseType = GetLeafValue(node.ChildNodes);
        }
        private void ParseSize(XmlNode node)
        {
            _dataItem.DataType.StringDataType.Size = GetLeafValue(node.ChildNodes);
        }
 

        private void ParseBitVector(XmlNode node)
        {
            // The node name, such as BitVector16, must match a ValueType member name exactly, or
            // Enum.Parse throws.
            _dataItem.DataType.TypeValue = (ValueType)Enum.Parse(typeof(ValueType), node.Name);
            TraverseBitVectorChildNodes(node.ChildNodes);
        }

        private void ParseUnits(XmlNode node)
        {
            _dataItem.Units = GetLeafValue(node.ChildNodes);
        }


        /// <summary>
        /// Parse the Sid Spec File
        /// </summary>
        private void Parse()
        {
            XmlDocument xmlDocument = new XmlDocument();
        
            BuildParseNodeList();

            using (MemoryStream ms = ExtractXMLData())
            {
                xmlDocument.Load(ms);
                TraverseChildNodes(xmlDocument.ChildNodes);

                // This stores the last data item, since no later DataItem node is left to store
                // it. A file without any DataItem passes null here, and the next line then throws.
                _serviceInterfaceDefSpec.DataItem.Add(_dataItem);
                _accessList.Add(_dataItem.Name, _dataItem);
            }

        }


    }

    /// <summary>
    /// The String DataType class
    /// </summary>
    public class StringDataType
    {
        private string _exposeBaseType;
        private string _size;

        /// <summary>
        /// Constructor
        /// </summary>
        public StringDataType()
        {


        }

        /// <summary>
        /// Read/write property
        /// </summary>
        public string ExposeBaseType
        {
            get
            {
                return _exposeBaseType;
            }

            set
            {
                _exposeBaseType = value;
            }
        }

        /// <summary>
        /// Read/write property
        /// </summary>
        public string Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
            }
        }
    }

}
