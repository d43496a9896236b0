/*
 * Builds a parameter catalogue from a compiled object file. The constructor picks an ELF or COFF
 * parser by file extension and passes itself as the listener. The parser then calls back
 * OnDataItem, OnArray, OnEnumeration, OnEnumerationDefinition and OnEventsStatusDefinition, which
 * fill hashtables keyed by parameter name, enumeration name or event-status name. Once parsing
 * ends, parameter names may be rewritten as a whole to add or drop leading underscores. The
 * ISidDocument members expose those tables. Most other members return fixed values, null or a
 * fresh empty table, so this document carries parameters, event statuses and the application
 * identifier.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ObjectFile;
using Obtanix.ObjectFile.Coff;
using Obtanix.ObjectFile.ELF;
using System.Diagnostics;


namespace Obtanix.SidBuilder
{
    public class ObjectSidDocument : ISidDocument, IDisposable, IObjectFileParserListener
    {
        // Generalized parameter names for non-volatile memory function (as of SID version 1.9 / .elf version 1.3)
        public const string NonVolatileParameterName = "ToolCmdNonVolatileRequest";
        public const string NonVolatileGroupIdParameterName = "ToolCmdNonVolatileGroupId";

        // Legacy options for names:
        public const string LegacyNonVolatile1InvokeParameterName = "UpdateRequest";
        public const string LegacyNonVolatile1ResultParameterName = "UpdateResult";
        public const string LegacyNonVolatile1GroupIdParameterName = "UpdateRequestGroupNumber";
        public const string LegacyNonVolatile2And3InvokeParameterName1 = "WRITE_OK";
        public const string LegacyNonVolatile2And3InvokeParameterName2 = "ParameterBlockSaveRequest";

        /// <summary>
        /// First descriptor registered under _ApplicationId or ApplicationId with an integer
        /// element type; Identifier and IdentifierAddress read it. It refers to the object built
        /// during parsing, not to the copies that AddUnderscore or RemoveUnderscore put into the
        /// table later.
        /// </summary>
        private ParameterDescriptor _appIdParamDescrptr;

        /// <summary>
        /// Parameter descriptors keyed by ParameterName. Scalars, string views of one-dimensional
        /// arrays and every array element land here, and the first entry for a name wins.
        /// </summary>
        private readonly Hashtable _descriptors = new Hashtable();
        private readonly Hashtable _eventStatusDescriptors = new Hashtable();
        /// <summary>
        /// Address of each event status, keyed by the descriptor object itself; EventStatusAddress
        /// reads it back.
        /// </summary>
        private readonly Dictionary<EventStatusDescriptor, uint> _eventStatusAddresses = new Dictionary<EventStatusDescriptor, uint>();
        /// <summary>
        /// Enumeration definitions keyed by name, looked up by OnEnumeration when it builds an
        /// enumerated parameter.
        /// </summary>
        private readonly Hashtable _enumerationDefinitionDescriptors = new Hashtable();

        public ObjectSidDocument(string objectFilePath, bool startParameterNamesWithUnderscore)
        {
            string extension = Path.GetExtension(objectFilePath);

            // The comparison is case-sensitive, so only exactly ".abs" or ".elf" take the ELF
            // path; anything else, including upper-case spellings, goes to the COFF parser.
            if (extension.Equals(".abs") || extension.Equals(".elf"))
            {
                // Closing in finally means an exception thrown during parsing does not leave the
                // file open.
                Stream stream = File.OpenRead(objectFilePath);
                try
                {
                    ElfParser parser = new ElfParser(stream);
                    parser.Parse(this);
                }
                finally
                {
                    stream.Close();
                }
            }
            else
            {
                CoffFileParser parser = new CoffFileParser(objectFilePath, this);
                parser.Parse();
                parser.Close();
            }

            // underscore takes precedence over non-underscore.  In the XML,
            // if you say to include an underscore, that means the name is
            // really the underscore, and the name without the underscore is
            // just an alias.

            // additional adaptation of parameter names didn't apply to .eds file but may need to for .elf files too
            
            AdjustParameterNames(startParameterNamesWithUnderscore);
        }

        #region IDisposable Members

        /// <summary>
        /// Nothing is held to release, because the ELF stream is already closed in the constructor.
        /// </summary>
        public void Dispose()
        {
            // unused
        }

        #endregion

        /// <summary>
        /// The exact key _ApplicationId is taken as the sign that names already carry underscores,
        /// and all names are converted only when that state differs from the request. Example: a
        /// request for underscores with ApplicationId stored calls AddUnderscore. With no
        /// application-id parameter at all, a request for underscores still adds them, while a
        /// request without underscores leaves names unchanged.
        /// </summary>
        private void AdjustParameterNames(bool startParameterNamesWithUnderscore)
        {
            const string _appIdParamName = "_ApplicationId";

            if (startParameterNamesWithUnderscore && !_descriptors.Contains(new ParameterName(_appIdParamName)))
            {
                //The list does not contain parameter names with leading _ so add one.
                AddUnderscore();
            }
            else if (!startParameterNamesWithUnderscore && _descriptors.Contains(new ParameterName(_appIdParamName)))
            {
                //The list does contain parameter names with the leading _ so remove them.
                RemoveUnderscore();
            }
        }

        /// <summary>
        /// Turns a char array's per-element initial values, each a decimal byte string, into text.
        /// The loop stops before the last entry and leaves out zero characters anywhere, so
        /// {"72","105","0"} yields "Hi". Null entries are skipped. Null input, empty input, a
        /// single entry, or entries that read as all zeros return null.
        /// </summary>
        private string BuildCharArrayInitialValue(string[] initialValues)
        {
            if (initialValues == null || initialValues.Length == 0)
            {
                return null;
            }

            string initValue = null;

            for (int i = 0; i < initialValues.Length - 1; ++i)
            {
                if (initialValues[i] != null)
                {
                    string sVal = initialValues[i];
                    const char NullChar = (char)0x0;

                    try
                    {
                        // potential OverflowException when Convert.ToChar
                        // called for if value extracted with sVal has invalid
                        // ASCII character value
                        char charVal = Convert.ToChar(Convert.ToByte(sVal));

                        if (charVal != NullChar) // we can omit the nulls
                        {
                            initValue += Convert.ToString(charVal);
                        }
                    }
                    catch(System.OverflowException)
                    {
                        // A value outside 0–255 makes Convert.ToByte throw, and the whole string
                        // is dropped rather than returned half built.
                        initValue = null;
                        break;
                    }
                }
            }

            return initValue;
        }

        /// <summary>
        /// The pattern must match the whole string, so one character outside the listed letters,
        /// digits, space and punctuation rejects it; the empty string passes.
        /// </summary>
        private bool IsValidStringValue(string value)
        {
            Regex checkStringValidity = new Regex(@"^[a-zA-Z0-9! ?&$#@^*(){}\/\[""\]~`<>:;'|.,_=+-]*$");
            return checkStringValidity.IsMatch(value);
        }

        #region IObjectFileParserListener Members

        /// <summary>
        /// OnArray calls this for every one-dimensional array. Only integer element types are
        /// treated as characters. For those, an extra ASCII string parameter is registered under
        /// the array's own name, sized from the element count, and its initial value is kept only
        /// if IsValidStringValue accepts it.
        /// </summary>
        public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size)
        {
            IDataTypeDescriptor dataType = BasicTypeAsDescriptor(type);

            if (dataType is IntegerDescriptor)
            {
                string initSidValue = BuildCharArrayInitialValue(characterInitialValues);

                if (initSidValue != null && !IsValidStringValue(initSidValue))
                {
                    initSidValue = null;
                }

                StringDescriptor stringType = StringDescriptor.CreateWithNullInMaxSize(Encoding.ASCII, size);

                OnDataItem(name,address,stringType,initSidValue);

                // Is this the ApplicationId string? (check if _ApplicationId or ApplicationId)
                if ((_appIdParamDescrptr == null) &&
                    (name.Equals("_ApplicationId") ||
                     name.Equals("ApplicationId")))
                {
                    // Reads back the descriptor stored under this name; if the name was already
                    // present, that earlier entry is what gets recorded.
                    _appIdParamDescrptr = (ParameterDescriptor)_descriptors[new ParameterName(name)];
                }
            }
        }

        /// <summary>
        /// Strips every leading underscore from the last sub-name only and rejoins the sub-names
        /// with dots, so earlier sub-names keep their underscores. The first dot inside a sub-name
        /// is doubled, matching the ".." form AddUnderscore writes; for the leaf this happens only
        /// when it started with an underscore. Example: ["main.c", "_Speed"] gives "main..c.Speed".
        /// </summary>
        private string RemoveUnderscore(ParameterName name)
        {
            StringBuilder sb = new StringBuilder();

            string leafName = name.LastSubName.TrimStart(new char[] { '_' });

            if (name.LastSubName.StartsWith("_"))
            {
                if (leafName.Contains("."))
                {
                    leafName = leafName.Insert(leafName.IndexOf('.'), ".");
                }
            }
            else
            {
                // A leaf without a leading underscore is kept as it is and only traced, not
                // rejected.
                Trace.WriteLine("Parameter " + name.DisplayName + " did not have an underscore when one is expected.");
            }

            for (int i = 0; i < (name.AsArray.Length - 1); i++)
            {
                string subName = name.AsArray[i];

                if (subName.Contains("."))
                {
                    subName = subName.Insert(subName.IndexOf('.'), "."); // repeat insertion should be ok
                }

                sb.Append(subName);
                sb.Append(".");
            }

            sb.Append(leafName);

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds every descriptor under its underscore-free name. Address, access, hidden flag,
        /// type and initial value are kept, but range limits reset to the type's defaults. The
        /// table is then cleared and refilled with copies, and if two names become equal,
        /// Hashtable.Add throws ArgumentException.
        /// </summary>
        private void RemoveUnderscore()
        {
            List<ParameterDescriptor> descriptorsWithoutUnderscore =
                new List<ParameterDescriptor>();

            foreach (ParameterDescriptor desc in _descriptors.Values)
            {
                ParameterDescriptor descWithoutUnderscore = new ParameterDescriptor(
                    RemoveUnderscore(desc.Name),
                    desc.CommunicationProperties,
                    desc.Address,
                    desc.Access,
                    desc.IsHidden,
                    desc.DataTypeDescriptor,
                    desc.DataTypeDescriptor.DefaultMinimumRangeLimit(),
                    desc.DataTypeDescriptor.DefaultMaximumRangeLimit(),
                    desc.InitialValue);

                descriptorsWithoutUnderscore.Add(descWithoutUnderscore);
            }

            _descriptors.Clear();

            foreach (ParameterDescriptor desc  in descriptorsWithoutUnderscore)
            {
                _descriptors.Add(desc.Name, new ParameterDescriptor(desc));
            }
        }

        /// <summary>
        /// Mirrors RemoveUnderscore: each descriptor is rebuilt under the name from
        /// AddUnderscore(ParameterName) with default range limits, and the cleared table is
        /// refilled with copies.
        /// </summary>
        private void AddUnderscore()
        {
            List<ParameterDescriptor> descriptorsWithUnderscore =
                new List<ParameterDescriptor>();

            foreach (ParameterDescriptor desc  in _descriptors.Values)
            {
                ParameterDescriptor descWithUnderscore = new ParameterDescriptor(
                    AddUnderscore(desc.Name),
                    desc.CommunicationProperties,
                    desc.Address,
                    desc.Access,
                    desc.IsHidden,
                    desc.DataTypeDescriptor,
                    desc.DataTypeDescriptor.DefaultMinimumRangeLimit(),
                    desc.DataTypeDescriptor.DefaultMaximumRangeLimit(),
                    desc.InitialValue);

                descriptorsWithUnderscore.Add(descWithUnderscore);
            }

            _descriptors.Clear();

            foreach (ParameterDescriptor desc in descriptorsWithUnderscore)
            {
                _descriptors.Add(desc.Name, new ParameterDescriptor(desc));
            }
        }

        /// <summary>
        /// Prefixes each sub-name with an underscore unless it ends in ".c" in any letter case,
        /// then doubles every dot inside a sub-name before joining with single dots. Example:
        /// ["main.c", "Speed"] gives "main..c._Speed" and ["Motor", "Speed"] gives "_Motor._Speed".
        /// </summary>
        private string AddUnderscore(ParameterName name)
        {
            string[] newSubs = Array.ConvertAll(name.AsArray, origSubName =>
                (origSubName.EndsWith(".c", StringComparison.InvariantCultureIgnoreCase)
                    ? origSubName : "_"+origSubName).Replace(".", ".."));

            return String.Join(".",newSubs);
        }

        /// <summary>
        /// Keeps the first descriptor and address per event-status name and ignores later ones.
        /// Because the address map is keyed by the descriptor object, EventStatusAddress needs that
        /// same instance.
        /// </summary>
        public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address)
        {
            if (_eventStatusDescriptors.ContainsKey(eventStatusDescriptor.Name))
            {
                //Avoid adding duplicates - doesn't need to be an error
                return;
            }
            _eventStatusDescriptors.Add(eventStatusDescriptor.Name, eventStatusDescriptor);
            _eventStatusAddresses.Add(eventStatusDescriptor, address);
        }

        /// <summary>
        /// Registers one parameter per element, named with bracketed indices and addressed through
        /// type.CalculateArrayAddress. A non-empty initialValues is read as a flat list in which
        /// the first index changes fastest, and it needs an entry for every element. Arrays with
        /// more than three dimensions add nothing.
        /// </summary>
        public void OnArray(string name, uint address, IDataType type,
                            int[] dimensionSizes, string[] initialValues)
        {
            // Is this an array of characters? Maybe this is a string
            if (dimensionSizes.Length == 1)
            {
                // A one-dimensional array is also offered as a string, so a char array appears
                // under its bare name as well as name[0], name[1] and so on.
                OnPotentialString(name, address, type, initialValues, dimensionSizes[0]);

                for (int i = 0; i < dimensionSizes[0]; i++)
                {
                    string initialValue = null;
                    if (initialValues != null && initialValues.Length != 0)
                    {
                        initialValue = initialValues[i];
                    }
                    OnDataItem(
                        name + "[" + i.ToString() + "]",
                        type.CalculateArrayAddress(address, new int[] {i}, dimensionSizes),
                        type,
                        initialValue);
                }
            }
                // Is this a 2 dimensional array
            else if (dimensionSizes.Length == 2)
            {
                for (int y = 0; y < dimensionSizes[1]; y++)
                {
                    for (int x = 0; x < dimensionSizes[0]; x++)
                    {
                        string initialValue = null;
                        if (initialValues != null && initialValues.Length != 0)
                        {
                            // The first index varies fastest: with sizes [3, 2], element [1][1]
                            // reads entry 1*3+1 = 4.
                            initialValue = initialValues[y * dimensionSizes[0] + x];
                        }
                        OnDataItem(
                            name + "[" + x.ToString() + "][" + y.ToString() + "]",
                            type.CalculateArrayAddress(address, new int[] {x, y}, dimensionSizes),
                            type,
                            initialValue);
                    }
                }
            }
                // Must be 3 dimensional array!?
            else if (dimensionSizes.Length == 3)
            {
                for (int z = 0; z < dimensionSizes[2]; z++)
                {
                    for (int y = 0; y < dimensionSizes[1]; y++)
                    {
                        for (int x = 0; x < dimensionSizes[0]; x++)
                        {
                            string initialValue = null;
                            if (initialValues != null && initialValues.Length != 0)
                            {
                                // With sizes [2, 3, 4], element [1][2][3] reads entry 3*3*2 +
                                // 2*3... rather 3*(3*2) + 2*2 + 1 = 23.
                                initialValue = initialValues[
                                    z*dimensionSizes[1]*dimensionSizes[0] +
                                    y*dimensionSizes[0] + x];
                            }
                            OnDataItem(
                                name + "[" + x.ToString() + "][" + y.ToString() + "][" + z.ToString() + "]",
                                type.CalculateArrayAddress(address, new int[] {x, y, z}, dimensionSizes),
                                type,
                                initialValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for scalars and array elements. A type whose encoding is not float, signed
        /// or unsigned yields no descriptor and is skipped without notice.
        /// </summary>
        public void OnDataItem(string name, uint address, IDataType type, string initialValue)
        {
            IDataTypeDescriptor dataTypeDescriptor = BasicTypeAsDescriptor(type);
            if (dataTypeDescriptor == null)
            {
                return;
            }
            OnDataItem(name,address,dataTypeDescriptor,initialValue);
        }

        /// <summary>
        /// Stores a read-write, visible parameter with no communication properties and the type's
        /// default range limits; an empty initial value is stored as null. A name already present
        /// keeps its first descriptor.
        /// </summary>
        private void OnDataItem(string name, uint address, IDataTypeDescriptor dataTypeDescriptor, string initialValue)
        {
            const AccessType readWriteAccess = AccessType.ReadWrite;
            ParameterName n = new ParameterName(name);

            if (_descriptors.ContainsKey(n))
            {
                //Avoid adding duplicates - doesn't need to be an error
                //May happen if a variable is included twice
                return;
            }

            _descriptors.Add(
                n,
                new ParameterDescriptor(
                    name,
                    null,
                    address,
                    readWriteAccess,
                    false,
                    dataTypeDescriptor,
                    dataTypeDescriptor.DefaultMinimumRangeLimit(),
                    dataTypeDescriptor.DefaultMaximumRangeLimit(),
                    (String.IsNullOrEmpty(initialValue) ? null : new TextValue(initialValue))));
        }

        /// <summary>
        /// Size and signedness come from the underlying basic type, so the type must have a signed
        /// or unsigned encoding for the IntegerDescriptor casts to succeed.
        /// </summary>
        public void OnEnumeration(string name, string enumName, IDataType type,
            uint address, string initialValue)
        {
            ParameterName n = new ParameterName(name);

            if (_descriptors.ContainsKey(n))
            {
                //Avoid adding duplicates - doesn't need to be an error
                return;
            }

            int size = ((IntegerDescriptor)BasicTypeAsDescriptor(type)).Size;
            bool enumSigned = ((IntegerDescriptor)BasicTypeAsDescriptor(type)).IsSigned;

            // A Hashtable returns null for an unknown key, so an enumeration reported before its
            // OnEnumerationDefinition call gets no definition attached.
            _descriptors.Add(
                new ParameterName(name),
                new ParameterDescriptor(
                    name,
                    null,
                    address,
                    AccessType.ReadWrite,
                    false,
                    new EnumeratedIntegerDescriptor(
                        size,
                        (EnumerationDescriptor)_enumerationDefinitionDescriptors[enumName],
                        enumSigned),
                    BasicTypeAsDescriptor(type).DefaultMinimumRangeLimit(),
                    BasicTypeAsDescriptor(type).DefaultMaximumRangeLimit(),
                    String.IsNullOrEmpty(initialValue) ? null : new TextValue(initialValue)));
        }

        /// <summary>
        /// Keeps the first definition per enumeration name; OnEnumeration reads from this table.
        /// </summary>
        public void OnEnumerationDefinition(string name, ListDictionary enumerations)
        {
            if (_enumerationDefinitionDescriptors.Contains(name))
            {
                //Avoid adding duplicates - doesn't need to be an error
                return;
            }

            _enumerationDefinitionDescriptors.Add(
                name,
                new EnumerationDescriptor(name, enumerations));
        }

        /// <summary>
        /// Maps a parsed type by encoding alone. Floats always become single precision whatever
        /// BitCount says, integers keep BitCount and signedness, and any other encoding returns
        /// null, which callers treat as unsupported.
        /// </summary>
        private IDataTypeDescriptor BasicTypeAsDescriptor(IDataType symbolType)
        {
            switch ( symbolType.DataTypeEncoding )
            {
            case DataTypeEncodings.Float:
                return (new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single));
            case DataTypeEncodings.Signed:
                return (new IntegerDescriptor(symbolType.BitCount, true));
            case DataTypeEncodings.Unsigned:
                return (new IntegerDescriptor(symbolType.BitCount, false));
            default:
                return null;
            }
        }

        #endregion

        #region ISidDocument Members


        public string Specification
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Built fresh on each read from the application-id parameter's initial value, or from an
        /// empty string when there is no such parameter or it has no initial value.
        /// </summary>
        public ApplicationIdentifier Identifier
        {
            get
            {
                return new ApplicationIdentifier((_appIdParamDescrptr == null || _appIdParamDescrptr.InitialValue == null) ? String.Empty : _appIdParamDescrptr.InitialValue.AsString(), ".sid");
            }
        }

        /// <summary>
        /// Null when no application-id parameter was found.
        /// </summary>
        public uint? IdentifierAddress
        {
            get
            {
                return _appIdParamDescrptr == null ? (uint?)null : _appIdParamDescrptr.Address;
            }
        }

        public string ApplicationDescription
        {
            get
            {
                return null;
            }
        }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get { return null; }
        }

        public bool StrictSpecificationCompatibility
        {
            get
            {
                return false;
            }
        }

        public bool AllowSettingsGroupCombinations
        {
            get
            {
                return true;
            }
        }

        public bool EnforceStrictSettingsConversion
        {
            get
            {
                return true;
            }
        }

        public PartialSettingsAllowed AllowPartialSettingsCreation
        {
            get
            {
                return PartialSettingsAllowed.AnySizedFile;
            }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                return false;
            }
        }

        public NonVolatileProtocolType NonVolatileProtocol
        {
            get
            {
                // this default for any non-specific type
                return NonVolatileProtocolType.Version2;
            }
        }

        /// <summary>
        /// Returns the live table, so callers see the parsed descriptors and any change they make
        /// to it.
        /// </summary>
        public IDictionary ParameterDescriptors
        {
            get
            {
                return _descriptors;
            }
        }

        /// <summary>
        /// Each call returns a new empty table, so anything added to it is not kept; the other
        /// empty-table members below behave the same way.
        /// </summary>
        public IDictionary LookupTableDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        public IDictionary ArrayDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// Joins settings from structures, parameters, arrays, lookup tables and logic managers.
        /// Every source except ParameterDescriptors is empty here, so the result is the parameters
        /// whose IsSetting is true. Union also drops repeats by default equality.
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                return
                (from strucDesc in StructureParameterDescriptors.Values where strucDesc.IsSetting select strucDesc).Cast<IParameterDescriptor>().Union(
                (from ParameterDescriptor paramDesc in ParameterDescriptors.Values where paramDesc.IsSetting select paramDesc).Cast<IParameterDescriptor>()).Union(
                (from ParameterDescriptor arrayDesc in ArrayDescriptors.Values where arrayDesc.IsSetting select arrayDesc).Cast<IParameterDescriptor>()).Union(
                (from LookupTableDescriptor lookupDesc in LookupTableDescriptors.Values where lookupDesc.IsSetting select lookupDesc).Cast<IParameterDescriptor>()).Union(
                LogicManagerDescriptors.Values.Cast<IParameterDescriptor>());
            }
        }

        public SecurityDescriptor SecurityDescriptor
        {
            get
            {
                return null;
            }
        }

        public bool SupportsServlinkSecurity
        {
            get
            {
                return false;
            }
        }

        public bool SupportsXcpSecurity
        {
            get
            {
                return false;
            }
        }

        public IDictionary GroupDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        public bool SupportsGroups
        {
            get
            {
                return false;
            }
        }

        public IDictionary FunctionDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        public IDictionary EventStatusDescriptors
        {
            get
            {
                return _eventStatusDescriptors;
            }
        }

        public IDictionary BitVectorEventDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        public IDictionary LogicManagerDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        public IDictionary EnumerationDescriptors
        {
            get
            {
                return new Hashtable();
            }

        }

        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get
            {
                return null; // this can be supported by using ParameterBlockSaveRequest
            }
        }

        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get
            {
                return null; // this can be supported by using UpdateRequest (as opposed to ParameterBlockSaveRequest)
            }
        }

        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get { return new Dictionary<ParameterName, StructureParameterDescriptor>(); }
        }

        public uint[] NonVolatileGroupIds
        {
            get
            {
                return null;
            }
        }

        public bool IsMostSignificantByteFirst
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public FunctionCommandDescriptor LockIOCommand
        {
            get
            {
                return null;
            }
        }

        public FunctionCommandDescriptor SaveValuesCommand
        {
            get
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Reads the address stored by OnEventsStatusDefinition; a descriptor that was not stored
        /// there makes the indexer throw KeyNotFoundException.
        /// </summary>
        internal uint EventStatusAddress(EventStatusDescriptor descriptor)
        {
            return _eventStatusAddresses[descriptor];
        }
    }
}
