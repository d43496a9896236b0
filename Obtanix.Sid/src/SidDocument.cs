/*
 * Builds an in-memory SID from a file or a stream. The FormattedStream header must be a SID type,
 * and the rest is gunzipped into one XmlDocument. Load then walks the root's children in document
 * order and hands each one to a reader that fills a table keyed by ParameterName. Readers look up
 * what earlier elements registered, so an Enumeration must precede the integers and logic managers
 * that name it, and arrays must precede the lookup tables that index them. Settings, group ids and
 * the security descriptor are recomputed from these tables on every read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Sid
{
    /// <summary>
    /// A SID file read into memory. The file is a <see cref="FormattedStream"/> header (type Sid,
    /// or Compress as the SID builder writes it) followed by gzip'd XML: a ServiceInterfaceDefinition
    /// root holding the non-volatile protocol, security levels, settings policies, enumerations,
    /// data items nested in Namespace elements, arrays, lookup tables, groups, functions,
    /// event lists, logic managers, structures and the XCP seed-and-key libraries.
    /// </summary>
    public class SidDocument : ISidDocument
    {
        /// <summary>
        /// Category under which unexpected elements and attributes are traced, shared with the
        /// descriptors' own parsers.
        /// </summary>
        private const string TraceCategory = "SID Parser";

        /// <summary>
        /// These tables are keyed by ParameterName, and values are set with the indexer. A later
        /// element with the same name therefore replaces the earlier one without error, and looking
        /// up an absent name returns null.
        /// </summary>
        private readonly Hashtable _parameterDescriptors = new Hashtable();
        private readonly Hashtable _arrayDescriptors = new Hashtable();
        private readonly Hashtable _lookupTableDescriptors = new Hashtable();
        private readonly Hashtable _groupDescriptors = new Hashtable();
        private readonly Hashtable _functionDescriptors = new Hashtable();
        private readonly Hashtable _eventStatusDescriptors = new Hashtable();
        private readonly Hashtable _enumerationDescriptors = new Hashtable();
        private readonly Hashtable _bitVectorEventDescriptors = new Hashtable();
        private readonly Hashtable _logicManagerDescriptors = new Hashtable();
        /// <summary>
        /// Structures are kept here, while their fields are also entered in _parameterDescriptors.
        /// </summary>
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors = new Dictionary<ParameterName, StructureParameterDescriptor>();
        /// <summary>
        /// Maps a level number to its name; a repeated Number keeps the last Name read.
        /// </summary>
        private readonly Dictionary<int, string> _securityLevels = new Dictionary<int, string>();
        /// <summary>
        /// Used when the schema location holds no digits. Any value below 22 makes String
        /// MaximumSize attributes count one more byte for the terminator.
        /// </summary>
        private int _schemaVersion = 17;
        /// <summary>
        /// Set only by a SecurityProtocol element. Without one, SecurityDescriptor reports no
        /// authentication and a null level table.
        /// </summary>
        private bool _hasSecurityProtocol;
        private SecurityDescriptor.AuthenticationTypes _authenticationType;

        /// <exception cref="FormatException">The file is not a SID file.</exception>
        /// <exception cref="XmlException">The SID's XML is malformed.</exception>
        public SidDocument(string filePath)
        {
            // Set before Read, because ReadXcpApplicationProtocolConfiguration resolves relative
            // library names against this file's folder.
            FilePath = filePath;
            // FileShare.Read lets other readers open the file meanwhile. The file is closed as
            // soon as Read returns, so the document holds no handle afterwards.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Read(fileStream, "'" + filePath + "'");
            }
        }

        /// <summary>
        /// A SID read from a stream, e.g. a file packed in a sealed tool; it has no file path.
        /// </summary>
        /// <exception cref="FormatException">The stream holds no SID.</exception>
        /// <exception cref="XmlException">The SID's XML is malformed.</exception>
        public SidDocument(Stream stream)
        {
            // FilePath stays null here, so library names are kept exactly as written.
            Read(stream, "The stream");
        }

        private void Read(Stream stream, string source)
        {
            // The header is read first; the gzip data follows it in the same stream.
            var formattedStream = new FormattedStream(stream);
            // Only the two SID format types are accepted. Any other header throws FormatException,
            // naming the source and the type found.
            if (formattedStream.FormatType != FormattedStream.FormatTypes.Sid && formattedStream.FormatType != FormattedStream.FileFormat.SidSpec)
                throw new FormatException(source + " is not a SID file (file type " + formattedStream.FormatType + ").");
            // leaveOpen is true, so disposing the GZipStream leaves the underlying stream to its
            // owner. That owner is the using block for a file, or the caller for a stream.
            using (var gzip = new GZipStream(formattedStream, CompressionMode.Decompress, true))
            {
                var xml = new XmlDocument();
                // The whole document is in memory before Load starts. Malformed XML throws
                // XmlException here, before anything is registered.
                xml.Load(gzip);
                Load(xml);
            }
        }

        public string FilePath { get; }

        #region Reading

        private void Load(XmlDocument xml)
        {
            var root = xml.DocumentElement;
            // A missing root, or a root with another name, is a FormatException, not an empty SID.
            if (root == null || root.Name != "ServiceInterfaceDefinition")
                throw new FormatException("The SID has no ServiceInterfaceDefinition element.");

            // Attribute returns null for an absent attribute, so Specification and
            // ApplicationDescription may be null.
            Specification = Attribute(root, "Specification");
            // A missing Identifier attribute gives empty text rather than null to
            // ApplicationIdentifier.
            var identifier = Attribute(root, "Identifier") ?? string.Empty;
            Identifier = new ApplicationIdentifier(identifier, ".sid");
            ApplicationDescription = Attribute(root, "ApplicationDescription");
            // An absent attribute means false. A present one must be "true", "false", "1" or "0"
            // for XmlConvert.ToBoolean, or a FormatException is thrown.
            StrictSpecificationCompatibility = Attribute(root, "StrictSpecificationCompatibility") is string strict && XmlConvert.ToBoolean(strict);
            // GetAttribute returns empty text when the xsi attribute is absent, and the regex then
            // fails, keeping the default.
            var schemaLocation = root.GetAttribute("noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            // Takes the first run of digits, so "Schema23.xsd" gives 23 and "Sid_v2_1.xsd" gives
            // 2.
            var match = Regex.Match(schemaLocation ?? string.Empty, @"(\d+)");
            if (match.Success)
                _schemaVersion = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);

            // Children are read in document order. That order matters because each reader only
            // sees what earlier siblings registered.
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
            {
                switch (element.Name)
                {
                    case "NonVolatileProtocol":
                        // Enum.Parse is case-sensitive, accepts the alias names (e.g.
                        // "NonVolatile" gives NonVolatileGroup), and throws on an unknown or
                        // missing Type.
                        NonVolatileProtocol = (NonVolatileProtocolType)Enum.Parse(typeof(NonVolatileProtocolType), Attribute(element, "Type"));
                        break;
                    case "SecurityProtocol":
                        ReadSecurityProtocol(element);
                        break;
                    case "SettingsPolicies":
                        ReadSettingsPolicies(element);
                        break;
                    case "Enumeration":
                        ReadEnumeration(element);
                        break;
                    case "Namespace":
                        // A top-level namespace has no parent, so its own name starts every name
                        // below it.
                        ReadNamespace(element, null);
                        break;
                    case "DataItem":
                        // A top-level data item's Name is used whole, without qualification.
                        ReadDataItem(element, null, true);
                        break;
                    case "LookupTable":
                        ReadLookupTable(element);
                        break;
                    case "Group":
                        ReadGroup(element);
                        break;
                    case "Function":
                    case "MomentaryFunction":
                    case "LegacyFunction1":
                    case "LegacyFunction2":
                    case "LegacyFunction3":
                        // ReadFunction picks the descriptor type from the element name, so all
                        // five function element kinds share this path.
                        var function = ReadFunction(element);
                        // A later function with the same name replaces the earlier one.
                        _functionDescriptors[function.Name] = function;
                        break;
                    case "EventStatus":
                        ReadEventStatus(element, null);
                        break;
                    case "LogicManager":
                        ReadLogicManager(element);
                        break;
                    case "Structure":
                        ReadStructure(element);
                        break;
                    case "XcpApplicationProtocolConfiguration":
                        ReadXcpApplicationProtocolConfiguration(element);
                        break;
                    default:
                        // Unknown elements are traced and skipped, so a SID with newer elements
                        // still loads.
                        Trace.WriteLine("Unexpected element (" + element.Name + ") in SID file.", TraceCategory);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null, not empty text, for an absent attribute, which lets callers tell missing
        /// from empty.
        /// </summary>
        private static string Attribute(XmlElement element, string name)
        {
            var attribute = element.Attributes[name];
            return attribute?.Value;
        }

        /// <summary>
        /// Searches direct children only and returns the first match, or null.
        /// </summary>
        private static XmlElement Child(XmlElement element, string name) => element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);

        private void ReadSecurityProtocol(XmlElement element)
        {
            // Enum.TryParse is case-sensitive. A missing, misspelled or otherwise unknown Type
            // falls back to Password, and an alias such as "PasswordBased" parses to Password as
            // well.
            _hasSecurityProtocol = true;
            // The SID builder writes Type="Servlink", the level-password login; other types are named as the login they need.
            _authenticationType = Enum.TryParse(Attribute(element, "Type"), out SecurityDescriptor.AuthenticationTypes type)
                ? type : SecurityDescriptor.AuthenticationTypes.Password;
            // A Level without a Number cannot be converted and throws. A missing Name is stored as
            // null.
            foreach (XmlElement level in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Level"))
                _securityLevels[XmlConvert.ToInt32(Attribute(level, "Number"))] = Attribute(level, "Name");
        }

        private void ReadSettingsPolicies(XmlElement element)
        {
            // Only attributes that are present override the defaults: group combinations allowed,
            // no strict conversion, and partial creation left to Default.
            if (Attribute(element, "AllowGroupCombinations") is string combinations)
                AllowSettingsGroupCombinations = XmlConvert.ToBoolean(combinations);
            if (Attribute(element, "StrictConversion") is string strict)
                EnforceStrictSettingsConversion = XmlConvert.ToBoolean(strict);
            // Examples: "1" gives Allow, "AllowWithSettings" gives that value, and "Yes" gives
            // Allow through its alias. "True" is neither boolean literal tried here, and
            // case-sensitive Enum.Parse rejects it with an exception.
            if (Attribute(element, "AllowPartial") is string partial)
            {
                // Written as a boolean; a policy name is accepted too.
                if (partial == "true" || partial == "1")
                    AllowPartialSettingsCreation = PartialSettingsAllowed.Allow;
                else if (partial == "false" || partial == "0")
                    AllowPartialSettingsCreation = PartialSettingsAllowed.NotAllowed;
                else
                    AllowPartialSettingsCreation = (PartialSettingsAllowed)Enum.Parse(typeof(PartialSettingsAllowed), partial);
            }
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                // ReadFunction returns a FunctionDescriptor for any element name outside its
                // special cases, so this cast holds. These two functions are not entered in
                // FunctionDescriptors.
                if (child.Name == "PreLoadFunction")
                    PreSettingsLoadFunction = (FunctionDescriptor)ReadFunction(child);
                else if (child.Name == "PostLoadFunction")
                    PostSettingsLoadFunction = (FunctionDescriptor)ReadFunction(child);
            }
        }

        private void ReadEnumeration(XmlElement element)
        {
            // Element values are read as 64-bit integers, and only children named Element count.
            // The Else attribute is passed on as given, possibly null.
            var elements = element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Element")
                .Select(e => new EnumerationDescriptor.EnumerationElement(Attribute(e, "Name"), XmlConvert.ToInt64(Attribute(e, "Value"))))
                .ToArray();
            var enumeration = new EnumerationDescriptor(Attribute(element, "Name"), elements, Attribute(element, "Else"));
            // Integer and logic manager inputs later find this entry by a ParameterName built from
            // their Enumeration attribute.
            _enumerationDescriptors[enumeration.Name] = enumeration;
        }

        private void ReadNamespace(XmlElement element, ParameterName parent)
        {
            // ParameterName(parent, name) composes nested namespaces, so each level qualifies the
            // names below it.
            var name = new ParameterName(parent, Attribute(element, "Name"));
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "Namespace":
                        ReadNamespace(child, name);
                        break;
                    case "DataItem":
                        // Passing false makes the item's name qualified by this namespace.
                        ReadDataItem(child, name, false);
                        break;
                    case "EventStatus":
                        ReadEventStatus(child, name);
                        break;
                    default:
                        // Other children of a namespace, including functions and lookup tables,
                        // are traced and skipped.
                        Trace.WriteLine("Unexpected element (" + child.Name + ") in Namespace " + name.DisplayName + ".", TraceCategory);
                        break;
                }
            }
        }

        /// <summary>Reads a data item and registers it as a parameter or an array.</summary>
        private void ReadDataItem(XmlElement element, ParameterName parent, bool fullName)
        {
            var descriptor = ParseDataItem(element, parent, fullName);
            // Arrays go only to the array table. This keeps them out of ParameterDescriptors and
            // out of the bit expansion below.
            if (descriptor.DataTypeDescriptor is IArrayDescriptor)
            {
                _arrayDescriptors[descriptor.Name] = descriptor;
                return;
            }
            _parameterDescriptors[descriptor.Name] = descriptor;

            // Each named bit of a BitFields item is also a boolean parameter "Name-Field".
            if (descriptor.DataTypeDescriptor is BitFieldsDescriptor bitFields)
            {
                // Example: BitFields item "Status" with "Run" at position 0 and "Stop" at 3 adds
                // "Status-Run" and "Status-Stop", each reading its own bit. Unnamed positions add
                // nothing.
                for (int position = 0; position < bitFields.BitFieldNames.Length; position++)
                {
                    var fieldName = bitFields.BitFieldNames[position];
                    if (string.IsNullOrEmpty(fieldName)) continue;
                    // Both parts are escaped, so a field name containing the separator cannot
                    // merge into another name.
                    var bitName = new ParameterName(descriptor.Name.EscapedName + "-" + ParameterName.Escape(fieldName));
                    var bitType = new BitFieldBooleanDescriptor(bitFields, position);
                    // The bit shares the base item's communication properties, address and access,
                    // so it is read and written through the same device value.
                    var bit = new ParameterDescriptor(bitName, descriptor.CommunicationProperties, descriptor.Address, descriptor.Access, false, bitType)
                    {
                        BitFieldBaseParameterName = descriptor.Name,
                        // The bits of a setting are the settings that a settings file holds.
                        IsSetting = descriptor.IsSetting,
                        NonVolatileGroupId = descriptor.NonVolatileGroupId,
                        InitialValue = descriptor.InitialValue == null ? null : bitType.Extract(descriptor.InitialValue),
                        ReadSecurityLevel = descriptor.ReadSecurityLevel,
                        WriteSecurityLevel = descriptor.WriteSecurityLevel,
                        Units = descriptor.Units,
                        Description = descriptor.Description,
                    };
                    // Bits go into the same table as ordinary parameters, so a data item named
                    // like a bit replaces it, or is replaced by it, depending on document order.
                    _parameterDescriptors[bit.Name] = bit;
                }
            }
        }

        /// <exception cref="FormatException">The data item is incomplete or has an unknown type.</exception>
        private ParameterDescriptor ParseDataItem(XmlElement element, ParameterName parent, bool fullName)
        {
            // A nameless data item stops the whole load, because it could not be keyed.
            var nameText = Attribute(element, "Name") ?? throw new FormatException("A DataItem has no Name.");
            // fullName is true for top-level items and function data items, whose names are taken
            // as written.
            var name = fullName || parent == null ? new ParameterName(nameText) : new ParameterName(parent, nameText);
            // An absent Access attribute means ReadOnly.
            var access = ReadAccess(element);

            IDataTypeDescriptor dataType = null;
            CommunicationProperties communication = null;
            ExpressionDescriptor expression = null;
            XmlElement multiParamArray = null;
            string units = null, description = null;
            TextValue initialValue = null;
            RangeLimitDescriptor minimum = null, maximum = null;
            // Level 0 is kept when the item has no Security child for that operation.
            int readLevel = 0, writeLevel = 0;
            // Stays null unless a NonVolatileGroupId child is present. Its presence, not its
            // value, makes the item a setting.
            uint? groupId = null;

            // Known child names fill the locals. Any other child is tried as a type, and
            // ParseDataType returns null for non-types, so the last type element found wins.
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "CommunicationProperties":
                        communication = CommunicationProperties.Parse(child);
                        break;
                    case "Units":
                        units = child.InnerText;
                        break;
                    case "InitialValue":
                        initialValue = new TextValue(child.InnerText);
                        break;
                    case "Minimum":
                        minimum = ReadRange(child);
                        break;
                    case "Maximum":
                        maximum = ReadRange(child);
                        break;
                    case "Security":
                        int level = XmlConvert.ToInt32(Attribute(child, "Level"));
                        // Any Operation other than exactly "Write", including a missing one, sets
                        // the read level.
                        if (Attribute(child, "Operation") == "Write") writeLevel = level; else readLevel = level;
                        break;
                    case "Description":
                        description = child.InnerText;
                        break;
                    case "NonVolatileGroupId":
                        // Even a value of 0 makes the item a setting, because groupId then has a
                        // value.
                        groupId = XmlConvert.ToUInt32(child.InnerText);
                        break;
                    case "Expression":
                        expression = ExpressionDescriptor.Parse(child.InnerText);
                        break;
                    case "MultiParamArray":
                        multiParamArray = child;
                        break;
                    default:
                        // Keeping the earlier dataType means a non-type child such as an unknown
                        // element does not erase a type already found.
                        dataType = ParseDataType(child) ?? dataType;
                        break;
                }
            }

            // A MultiParamArray replaces any type element. It is given the item's expression,
            // which the item itself then drops.
            if (multiParamArray != null)
            {
                dataType = ParseMultiParamArray(multiParamArray, expression);
                // The elements of a settings array carry its non-volatile group.
                var elementGroup = multiParamArray.GetElementsByTagName("NonVolatileGroupId").OfType<XmlElement>().FirstOrDefault();
                // GetElementsByTagName searches all descendants and takes the first group id
                // found. It is used only when the item has no NonVolatileGroupId of its own.
                if (groupId == null && elementGroup != null)
                    groupId = XmlConvert.ToUInt32(elementGroup.InnerText);
            }
            // An item with no recognized type stops the load, so a typo in a type name is caught
            // here.
            if (dataType == null)
                throw new FormatException("DataItem " + name.DisplayName + " has no known data type.");
            // An array's initial value is one space-delimited text, e.g. "1 2 3", split into its
            // element values.
            if (initialValue != null && dataType is IArrayDescriptor)
                initialValue = TextValue.FromSpaceDelimited(initialValue.AsString());

            // Minimum, maximum and initial value go to the constructor, while the rest is set
            // afterwards.
            return new ParameterDescriptor(name, communication, null, access, false, dataType, minimum, maximum, initialValue)
            {
                Units = units,
                Description = description,
                ReadSecurityLevel = readLevel,
                WriteSecurityLevel = writeLevel,
                NonVolatileGroupId = groupId ?? 0,
                IsSetting = groupId.HasValue,
                // An array's expression scales its values; it is part of its type.
                ExpressionDescriptor = dataType is IArrayDescriptor ? null : expression,
            };
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts the alias names READ_ONLY and READ_WRITE.
        /// </summary>
        private static AccessType ReadAccess(XmlElement element)
            => Attribute(element, "Access") is string accessText ? (AccessType)Enum.Parse(typeof(AccessType), accessText) : AccessType.ReadOnly;

        private static RangeLimitDescriptor ReadRange(XmlElement element)
        {
            // Inclusive defaults to true when absent. A present value must be an XML boolean.
            bool inclusive = !(Attribute(element, "Inclusive") is string text) || XmlConvert.ToBoolean(text);
            // A Constant child is preferred over ParameterValue. Its text is kept as written and
            // is not checked against the item's type here.
            if (Child(element, "Constant") is XmlElement constant)
                return new RangeLimitDescriptor(inclusive, new TextValue(constant.InnerText));
            if (Child(element, "ParameterValue") is XmlElement parameter)
                return new RangeLimitDescriptor(inclusive, null, new ParameterName(parameter.InnerText));
            // A Minimum or Maximum with neither child gives no limit at all.
            return null;
        }

        /// <summary>Reads a type element (Integer, Float, ...); null for an element that is not a type.</summary>
        private IDataTypeDescriptor ParseDataType(XmlElement element)
        {
            switch (element.Name)
            {
                case "Integer":
                case "EnumeratedInteger":
                {
                    // Size is required, and a missing Size throws.
                    int size = XmlConvert.ToInt32(Attribute(element, "Size"));
                    // For integers IsSigned defaults to true, unlike BitFields and BitVector,
                    // where it defaults to false.
                    bool isSigned = !(Attribute(element, "IsSigned") is string signed) || XmlConvert.ToBoolean(signed);
                    IntegerDescriptor integer;
                    // Either element name may carry an Enumeration. An EnumeratedInteger without
                    // one becomes a plain IntegerDescriptor.
                    if (Attribute(element, "Enumeration") is string enumerationName)
                    {
                        // The Hashtable returns null for an enumeration not yet read, which is
                        // turned into a FormatException. So the Enumeration element must come
                        // earlier in the file.
                        var enumeration = (EnumerationDescriptor)_enumerationDescriptors[new ParameterName(enumerationName)]
                            ?? throw new FormatException("Enumeration " + enumerationName + " is not defined in the SID.");
                        integer = new EnumeratedIntegerDescriptor(size, enumeration, isSigned);
                    }
                    else
                    {
                        integer = new IntegerDescriptor(size, isSigned);
                    }
                    SetPercentageChange(integer, element);
                    return integer;
                }
                case "Float":
                {
                    // An absent Precision means Single. A present one must match a PrecisionEnum
                    // name exactly.
                    var precision = Attribute(element, "Precision") is string p
                        ? (FloatDescriptor.PrecisionEnum)Enum.Parse(typeof(FloatDescriptor.PrecisionEnum), p)
                        : FloatDescriptor.PrecisionEnum.Single;
                    var floatDescriptor = new FloatDescriptor(precision);
                    SetPercentageChange(floatDescriptor, element);
                    return floatDescriptor;
                }
                case "FixedReal":
                {
                    // Whole and Fraction are both required.
                    var fixedReal = new FixedRealDescriptor(XmlConvert.ToInt32(Attribute(element, "Whole")), XmlConvert.ToInt32(Attribute(element, "Fraction")));
                    SetPercentageChange(fixedReal, element);
                    return fixedReal;
                }
                case "Boolean":
                    // Size defaults to 8 when absent.
                    return new BooleanDescriptor(XmlConvert.ToInt32(Attribute(element, "Size") ?? "8"));
                case "String":
                    // The schema version read in Load decides whether MaximumSize counts the
                    // terminator. That is why Load reads it before any data item.
                    return new StringDescriptor(element, true, _schemaVersion);
                case "Timer":
                    return new TimerDescriptor(element);
                case "WGTime":
                    // An absent Type means a duration. A name such as "DateTime" or "NonRelative"
                    // parses to TimeOfDay through the enum's aliases.
                    return new WgTimeDescriptor(Attribute(element, "Type") is string type
                        ? (WgTimeDescriptor.WgTimeType)Enum.Parse(typeof(WgTimeDescriptor.WgTimeType), type)
                        : WgTimeDescriptor.WgTimeType.Normal);
                case "BitFields":
                case "BitField":
                {
                    int size = XmlConvert.ToInt32(Attribute(element, "Size"));
                    bool isSigned = Attribute(element, "IsSigned") is string signed && XmlConvert.ToBoolean(signed);
                    // The array has one slot per bit. A Position at or beyond Size throws, a
                    // repeated Position keeps the last name, and unlisted positions stay null.
                    var names = new string[size];
                    foreach (XmlElement field in element.ChildNodes.OfType<XmlElement>())
                        names[XmlConvert.ToInt32(Attribute(field, "Position"))] = Attribute(field, "Name");
                    return new BitFieldsDescriptor(size, isSigned, names);
                }
                case "BitVector":
                {
                    int size = XmlConvert.ToInt32(Attribute(element, "Size"));
                    bool isSigned = Attribute(element, "IsSigned") is string signed && XmlConvert.ToBoolean(signed);
                    // Same layout as BitFields, but each slot holds a ParameterName. A missing
                    // Name attribute here throws rather than leaving a gap.
                    var names = new ParameterName[size];
                    foreach (XmlElement bit in element.ChildNodes.OfType<XmlElement>())
                        names[XmlConvert.ToInt32(Attribute(bit, "Position"))] = new ParameterName(Attribute(bit, "Name"));
                    return new BitVectorDescriptor(size, isSigned, names);
                }
                case "Array":
                {
                    // The first child that is a type is the element type, so an Array nested in an
                    // Array recurses here.
                    var elementType = element.ChildNodes.OfType<XmlElement>().Select(ParseDataType).FirstOrDefault(t => t != null)
                        ?? throw new FormatException("An Array has no element type.");
                    return new ArrayDescriptor(elementType, XmlConvert.ToInt32(Attribute(element, "Size")));
                }
                default:
                    return null;
            }
        }

        private static void SetPercentageChange(INumericDescriptor descriptor, XmlElement element)
        {
            // Applied only when the attribute is present; otherwise the descriptor keeps its own
            // default.
            if (Attribute(element, "MaximumPercentageChange") is string change)
                descriptor.MaximumPercentageChange = XmlConvert.ToUInt32(change);
        }

        private IDataTypeDescriptor ParseMultiParamArray(XmlElement element, ExpressionDescriptor expression)
        {
            IDataTypeDescriptor elementType = null;
            var names = new List<ParameterName>();
            foreach (XmlElement arrayElement in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "MultiParamArrayElement"))
            {
                // A null is added for an unnamed element, so the names stay aligned with the
                // element positions.
                names.Add(Attribute(arrayElement, "Name") is string n ? new ParameterName(n) : null);
                foreach (XmlElement child in arrayElement.ChildNodes.OfType<XmlElement>())
                    elementType = ParseDataType(child) ?? elementType;
            }
            // Children other than MultiParamArrayElement are ignored, and an array without any
            // typed element stops the load.
            if (elementType == null)
                throw new FormatException("A MultiParamArray has no elements.");
            return new MultiParameterArrayDescriptor(elementType, names.ToArray(), expression);
        }

        private void ReadLookupTable(XmlElement element)
        {
            // Output and index arrays must already be in the array table. The Input names are not
            // checked against anything here.
            var output = ArrayNamed(Attribute(element, "OutputArray"));
            var indexes = new List<ParameterDescriptor>();
            var inputs = new List<ParameterName>();
            foreach (XmlElement index in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Index"))
            {
                indexes.Add(ArrayNamed(Attribute(index, "Name")));
                inputs.Add(new ParameterName(Attribute(index, "Input")));
            }
            var table = new LookupTableDescriptor(output, indexes.ToArray(), inputs.ToArray())
            {
                IsRangeIndexing = Attribute(element, "IsRangeIndexing") is string range && XmlConvert.ToBoolean(range),
            };
            _lookupTableDescriptors[table.Name] = table;
        }

        private ParameterDescriptor ArrayNamed(string escapedName)
        {
            // A missing name becomes an empty ParameterName, which is never found, so it fails
            // with the same FormatException.
            var name = new ParameterName(escapedName ?? string.Empty);
            return (ParameterDescriptor)_arrayDescriptors[name]
                ?? throw new FormatException("Lookup table array " + name.DisplayName + " is not defined in the SID.");
        }

        private void ReadGroup(XmlElement element)
        {
            // GroupDescriptor.Parse adds the group to the table itself.
            GroupDescriptor.Parse(element, _groupDescriptors);
        }

        private IFunctionDescriptor ReadFunction(XmlElement element)
        {
            // The function's data items are parsed with full names. They are not entered in
            // ParameterDescriptors.
            var name = new ParameterName(Attribute(element, "Name") ?? throw new FormatException("A function has no Name."));
            ParameterDescriptor invoke = null, result = null;
            var parameters = new List<ParameterDescriptor>();
            var errorMessages = new Dictionary<int, string>();
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "InvokeDataItem":
                        invoke = ParseDataItem(child, null, true);
                        break;
                    case "ResultDataItem":
                        result = ParseDataItem(child, null, true);
                        break;
                    case "ParameterDataItem":
                        parameters.Add(ParseDataItem(child, null, true));
                        break;
                    case "ErrorMessage":
                        // Maps each error value to its message; a repeated Value keeps the last
                        // message.
                        errorMessages[XmlConvert.ToInt32(Attribute(child, "Value"))] = Attribute(child, "Message");
                        break;
                }
            }
            // Every function kind needs an invoke data item. A function without one stops the
            // load.
            if (invoke == null)
                throw new FormatException("Function " + name.DisplayName + " has no invoke parameter.");
            switch (element.Name)
            {
                case "MomentaryFunction":
                    // An absent TimeoutTime reads as 0. Default and invoke values are kept as text
                    // and may be null.
                    return new MomentaryFunctionDescriptor(name, invoke, Attribute(element, "DefaultValue"),
                        Attribute(element, "InvokeValue"), XmlConvert.ToDouble(Attribute(element, "TimeoutTime") ?? "0"));
                case "LegacyFunction1":
                    // In the SID's order: the inputs are written to the device in this order.
                    var table = new OrderedDictionary();
                    // OrderedDictionary keeps the SID's order. A repeated name replaces the value
                    // but keeps its first position.
                    foreach (var p in parameters) table[p.Name] = p;
                    return new LegacyFunction1Descriptor(name, invoke, result, table);
                case "LegacyFunction2":
                case "LegacyFunction3":
                    // Only the name and invoke item are used; result, parameters and error
                    // messages are ignored for these two kinds.
                    return new LegacyFunction2Descriptor(name, invoke);
                default:
                    // Function, PreLoadFunction, PostLoadFunction and any other name end here,
                    // with InvokeValue defaulting to 1.
                    return new FunctionDescriptor(name, invoke, XmlConvert.ToUInt32(Attribute(element, "InvokeValue") ?? "1"),
                        parameters, errorMessages, Attribute(element, "ConfirmationMessage"));
            }
        }

        /// <summary>
        /// A LogicManager element: Name, DelayOnText, DelayOffText and DelayUnits attributes; CommunicationProperties,
        /// one Input (Enumeration attribute) per input, InitialValue (the ten fields space-delimited), Security and Description children.
        /// </summary>
        private void ReadLogicManager(XmlElement element)
        {
            // Each Input must name an enumeration read earlier. An Input without an Enumeration
            // attribute is looked up as an empty name and fails.
            var inputs = element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Input")
                .Select(e => (EnumerationDescriptor)_enumerationDescriptors[new ParameterName(Attribute(e, "Enumeration") ?? string.Empty)]
                    ?? throw new FormatException("Enumeration " + Attribute(e, "Enumeration") + " is not defined in the SID."))
                .ToArray();
            var communication = Child(element, "CommunicationProperties") is XmlElement c ? CommunicationProperties.Parse(c) : null;
            // The InitialValue text is split on spaces into one value per field.
            var initialValue = Child(element, "InitialValue") is XmlElement i ? TextValue.FromSpaceDelimited(i.InnerText) : null;
            var logicManager = new LogicManagerDescriptor(new ParameterName(Attribute(element, "Name") ?? throw new FormatException("A LogicManager has no Name.")),
                communication, inputs, Attribute(element, "DelayOnText"), Attribute(element, "DelayOffText"), Attribute(element, "DelayUnits"), initialValue)
            {
                Description = Child(element, "Description")?.InnerText,
            };
            foreach (XmlElement security in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Security"))
            {
                int level = XmlConvert.ToInt32(Attribute(security, "Level"));
                // Any Operation other than "Write" sets the read level, as for data items.
                if (Attribute(security, "Operation") == "Write") logicManager.WriteSecurityLevel = level; else logicManager.ReadSecurityLevel = level;
            }
            _logicManagerDescriptors[logicManager.Name] = logicManager;
        }

        /// <summary>
        /// A Structure element: Name and Access attributes; CommunicationProperties, one DataItem per field (named within
        /// the structure, in order) and NonVolatileGroupId (a setting) children. Each field is also a parameter.
        /// </summary>
        private void ReadStructure(XmlElement element)
        {
            var name = new ParameterName(Attribute(element, "Name") ?? throw new FormatException("A Structure has no Name."));
            // Only the presence of this child makes the structure and all its fields settings. Its
            // value is read once per field.
            var group = Child(element, "NonVolatileGroupId");
            // Passing false qualifies each field's name with the structure's name. The field keeps
            // the structure's name to find its owner.
            var fields = element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "DataItem").Select(e => ParseDataItem(e, name, false))
                .Select(d => new StructureFieldParameterDescriptor(d.Name, name, d.Access, d.DataTypeDescriptor, d.Minimum, d.Maximum, d.InitialValue)
                {
                    Units = d.Units,
                    Description = d.Description,
                    ReadSecurityLevel = d.ReadSecurityLevel,
                    WriteSecurityLevel = d.WriteSecurityLevel,
                    // The fields of a setting are the settings that a settings file holds the structure by.
                    IsSetting = group != null,
                    NonVolatileGroupId = group == null ? 0 : XmlConvert.ToUInt32(group.InnerText),
                })
                .ToArray();
            var communication = Child(element, "CommunicationProperties") is XmlElement c ? CommunicationProperties.Parse(c) : null;
            // Every field must have an initial value to give one to the structure. With no fields,
            // All is true and the value is an empty array.
            var initialValue = fields.All(f => f.InitialValue != null) ? new TextValue(fields.Select(f => f.InitialValue).ToArray()) : null;
            var structure = new StructureParameterDescriptor(name, communication, ReadAccess(element), fields, initialValue)
            {
                IsSetting = group != null,
            };
            _structureParameterDescriptors[name] = structure;
            // Fields are also plain parameters, so they appear in ParameterDescriptors, in
            // Settings and in NonVolatileGroupIds.
            foreach (var field in fields)
                _parameterDescriptors[field.Name] = field;
        }

        /// <summary>
        /// The seed-and-key libraries (x64SeedAndKeyFunctionDllPath, x86SeedAndKeyFunctionDllPath attributes); a relative
        /// name is beside the SID file. A SID read from a stream keeps the names as written (a sealed tool extracts them).
        /// </summary>
        private void ReadXcpApplicationProtocolConfiguration(XmlElement element)
        {
            // Empty names, and names from a stream-read SID, are kept as they are. Path.Combine
            // returns a rooted name unchanged, so only relative names move next to the SID file.
            string Resolve(string library) => string.IsNullOrEmpty(library) || FilePath == null
                ? library
                : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), library);
            XcpApplicationProtocolConfiguration.x64SeedAndKeyFunctionDllPath = Resolve(Attribute(element, "x64SeedAndKeyFunctionDllPath"));
            XcpApplicationProtocolConfiguration.x86SeedAndKeyFunctionDllPath = Resolve(Attribute(element, "x86SeedAndKeyFunctionDllPath"));
        }

        private void ReadEventStatus(XmlElement element, ParameterName parent)
        {
            // A top-level event list has a null parent, so its Name is used alone.
            var name = new ParameterName(parent, Attribute(element, "Name"));
            var attributes = new List<EventStatusDescriptor.AttributeDescriptor>();
            var events = new List<EventStatusDescriptor.EventDescriptor>();
            var commands = new List<EventStatusDescriptor.CommandDescriptor>();
            // Both commands share one 8-bit boolean type and are sent with the value true.
            var commandType = new BooleanDescriptor(8);
            if (Attribute(element, "CommandName") is string command)
                commands.Add(new EventStatusDescriptor.CommandDescriptor(command, false, new TextValue(bool.TrueString), commandType));
            if (Attribute(element, "CommandAllName") is string commandAll)
                commands.Add(new EventStatusDescriptor.CommandDescriptor(commandAll, true, new TextValue(bool.TrueString), commandType));

            var descriptor = new EventStatusDescriptor(name, attributes, events, commands);
            // The lists handed to the descriptor are filled by this loop after it is built.
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                switch (child.Name)
                {
                    case "CommunicationProperties":
                        descriptor.CommunicationProperties = CommunicationProperties.Parse(child);
                        break;
                    case "CommandCommunicationProperties":
                        descriptor.CommandCommunicationProperties = CommunicationProperties.Parse(child);
                        break;
                    case "StateCommunicationProperties":
                        descriptor.StateCommunicationProperties = CommunicationProperties.Parse(child);
                        break;
                    case "SelectorCommunicationProperties":
                        descriptor.SelectorCommunicationProperties = CommunicationProperties.Parse(child);
                        break;
                    case "Security":
                        int level = XmlConvert.ToInt32(Attribute(child, "Level"));
                        if (Attribute(child, "Operation") == "Write") descriptor.WriteSecurityLevel = level; else descriptor.ReadSecurityLevel = level;
                        break;
                    case "Attribute":
                        // An attribute's type is its first child that is a type, or null when it
                        // has none.
                        var type = child.ChildNodes.OfType<XmlElement>().Select(ParseDataType).FirstOrDefault(t => t != null);
                        // bool.Parse ignores case, and IsConst defaults to false when absent.
                        attributes.Add(new EventStatusDescriptor.AttributeDescriptor(Attribute(child, "Name"),
                            bool.Parse(Attribute(child, "IsConst") ?? bool.FalseString), type, Child(child, "Description")?.InnerText));
                        break;
                    case "Event":
                        // The Constant children are kept in document order.
                        var constants = child.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Constant").Select(e => new TextValue(e.InnerText)).ToList();
                        events.Add(new EventStatusDescriptor.EventDescriptor(XmlConvert.ToInt32(Attribute(child, "Identifier")), constants,
                            Child(child, "Description")?.InnerText));
                        break;
                }
            }
            _eventStatusDescriptors[name] = descriptor;
        }

        #endregion

        #region ISidDocument

        public string Specification { get; private set; }

        public ApplicationIdentifier Identifier { get; private set; }

        /// <summary>Only object files give the address of the identifier.</summary>
        public uint? IdentifierAddress => null;

        public string ApplicationDescription { get; private set; }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; } = new XcpApplicationProtocolConfiguration();

        public bool StrictSpecificationCompatibility { get; private set; }

        /// <summary>
        /// True until a SettingsPolicies element sets AllowGroupCombinations.
        /// </summary>
        public bool AllowSettingsGroupCombinations { get; private set; } = true;

        public bool EnforceStrictSettingsConversion { get; private set; }

        /// <summary>
        /// Default until a SettingsPolicies element sets AllowPartial. NullSidDocument reports
        /// NotAllowed instead.
        /// </summary>
        public PartialSettingsAllowed AllowPartialSettingsCreation { get; private set; } = PartialSettingsAllowed.Default;

        /// <summary>True when every setting has an initial value.</summary>
        public bool AllowSettingsCreationFromDefaultValues
            => _parameterDescriptors.Values.Cast<ParameterDescriptor>().Concat(_arrayDescriptors.Values.Cast<ParameterDescriptor>())
                .Where(d => d.IsSetting).All(d => d.InitialValue != null);

        public NonVolatileProtocolType NonVolatileProtocol { get; private set; } = NonVolatileProtocolType.None;

        /// <summary>
        /// Set from SettingsPolicies and kept apart from FunctionDescriptors, so
        /// NonVolatileGroupSaveFunction and similar lookups never see it.
        /// </summary>
        public FunctionDescriptor PreSettingsLoadFunction { get; private set; }

        public FunctionDescriptor PostSettingsLoadFunction { get; private set; }

        public IDictionary ParameterDescriptors => _parameterDescriptors;

        public IDictionary LookupTableDescriptors => _lookupTableDescriptors;

        public IDictionary ArrayDescriptors => _arrayDescriptors;

        /// <summary>Everything a settings file holds: settings parameters, arrays, lookup tables and structures.</summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                // The order is structures, parameters, arrays, lookup tables, then every logic
                // manager, which is not filtered by IsSetting. A setting structure appears
                // together with its fields, which are parameters too. Distinct drops repeats by
                // the descriptors' equality.
                return _structureParameterDescriptors.Values.Where(d => d.IsSetting).Cast<IParameterDescriptor>()
                    .Concat(_parameterDescriptors.Values.Cast<ParameterDescriptor>().Where(d => d.IsSetting))
                    .Concat(_arrayDescriptors.Values.Cast<ParameterDescriptor>().Where(d => d.IsSetting))
                    .Concat(_lookupTableDescriptors.Values.Cast<LookupTableDescriptor>().Where(d => d.IsSetting))
                    .Concat(_logicManagerDescriptors.Values.Cast<IParameterDescriptor>())
                    .Distinct();
            }
        }

        /// <summary>
        /// A new descriptor on every read, but it shares the live level table rather than a copy.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor
            => new SecurityDescriptor(_hasSecurityProtocol ? _authenticationType : SecurityDescriptor.AuthenticationTypes.None,
                _hasSecurityProtocol ? _securityLevels : null);

        public bool SupportsServlinkSecurity => _hasSecurityProtocol;

        /// <summary>
        /// True when either the 64-bit or the 32-bit library path is non-empty.
        /// </summary>
        public bool SupportsXcpSecurity => XcpApplicationProtocolConfiguration.ContainsSecurityDllName;

        public IDictionary GroupDescriptors => _groupDescriptors;

        /// <summary>
        /// True when at least one Group element was read.
        /// </summary>
        public bool SupportsGroups => _groupDescriptors.Count > 0;

        public IDictionary FunctionDescriptors => _functionDescriptors;

        public IDictionary EventStatusDescriptors => _eventStatusDescriptors;

        public IDictionary BitVectorEventDescriptors => _bitVectorEventDescriptors;

        public IDictionary LogicManagerDescriptors => _logicManagerDescriptors;

        public IDictionary EnumerationDescriptors => _enumerationDescriptors;

        /// <summary>The function named "SaveValues", which the SID builder adds for group-wise non-volatile protocols.</summary>
        public IFunctionDescriptor NonVolatileGroupSaveFunction => (IFunctionDescriptor)_functionDescriptors[new ParameterName("SaveValues")];

        /// <summary>The function named "PrepareValues".</summary>
        public FunctionDescriptor NonVolatileGroupPrepareFunction => _functionDescriptors[new ParameterName("PrepareValues")] as FunctionDescriptor;

        /// <summary>
        /// Returns the live dictionary, so entries a caller adds become part of this document.
        /// </summary>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors => _structureParameterDescriptors;

        /// <summary>The non-volatile groups of the settings, in order.</summary>
        public uint[] NonVolatileGroupIds
            => _parameterDescriptors.Values.Cast<ParameterDescriptor>().Concat(_arrayDescriptors.Values.Cast<ParameterDescriptor>())
                .Where(d => d.IsSetting).Select(d => d.NonVolatileGroupId).Distinct().OrderBy(id => id).ToArray();

        /// <summary>SID files describe big-endian (Servlink) devices.</summary>
        public bool IsMostSignificantByteFirst => true;

        /// <summary>
        /// SID files give no lock command, so this and SaveValuesCommand are always null here.
        /// </summary>
        public FunctionCommandDescriptor LockIOCommand => null;

        public FunctionCommandDescriptor SaveValuesCommand => null;

        /// <summary>
        /// Nothing to release: the file was closed when the constructor returned.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// A null Specification leaves only " (identifier)".
        /// </summary>
        public override string ToString() => Specification + " (" + Identifier + ")";
    }
}
