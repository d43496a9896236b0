/*
 * Holds an editable SID specification: descriptor maps for parameters, computed parameters,
 * arrays, lookup tables, enumerations, groups, functions and event statuses, plus protocol and
 * settings-policy flags. A document is built new from a file name, read by Open from an XML stream
 * that may be gzip-wrapped, or imported from a legacy spec reader. Parsing fills the shared maps
 * by handing them to per-element parsers. IsValid checks the maps against each other and against a
 * compiled ISidDocument, and Merge reconciles them with that document, dropping items it lacks.
 * Most setters raise HasChanged, which fires OnChanged, and OnSaved clears it.
 */
using Obtanix.SidBuilder.Specification.Descriptors;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Linq;

using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.SidWriter;
using Obtanix.Utility;
using EnumerationDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumerationDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;
using EventStatusDescriptor = Obtanix.SidBuilder.Specification.Descriptors.EventStatusDescriptor;
using GroupDescriptor = Obtanix.Sid.Descriptors.GroupDescriptor;
using Path=System.IO.Path;
using FunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using IFunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.IFunctionDescriptor;
using BitFieldsDescriptor = Obtanix.SidBuilder.Specification.Descriptors.BitFieldsDescriptor;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;
using MomentaryFunctionDescriptor = Obtanix.SidBuilder.Specification.Descriptors.MomentaryFunctionDescriptor;
using LegacyFunction1Descriptor = Obtanix.SidBuilder.Specification.Descriptors.LegacyFunction1Descriptor;
using LegacyFunction2Descriptor = Obtanix.SidBuilder.Specification.Descriptors.LegacyFunction2Descriptor;


namespace Obtanix.SidBuilder.Specification
{
	class SidSpecDocument
	{
		public const int CurrentSchemaVersion = 17;
        /// <summary>
        /// Schema versions that ParseSidAttributes accepts; a file whose declared version is not in
        /// this list is rejected with an XmlException. 13 is absent from the list, so version 13
        /// files are refused even though newer ones load.
        /// </summary>
        private static readonly int[] SupportedSchemaVersions = new[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 14, 15, 16, 17 };

		/// <summary>
		/// Not read or written anywhere in this class.
		/// </summary>
		private XmlHeaderDescriptor _headerDescriptor;
		/// <summary>
		/// Keyed collections filled by the parsers in ParseContent and exposed as-is by the
		/// matching properties, so callers edit the same instances.
		/// </summary>
		private readonly IDictionary _lookupTableDescriptors = new HybridDictionary();
		private readonly IDictionary _arrayDescriptors = new HybridDictionary();
		/// <summary>
		/// Ordinary parameters keyed by name; Merge and IsValid treat these as the base parameters
		/// that computed parameters and groups refer to.
		/// </summary>
		private readonly Dictionary<ParameterName, SpecItemDescriptor> _parameterDescriptors = new Dictionary<ParameterName, SpecItemDescriptor>();
		/// <summary>
		/// Computed parameters, each tied to a base parameter through its
		/// ExpressionDescriptor.ParameterName.
		/// </summary>
		private readonly IDictionary   _computedParamDescriptors = new HybridDictionary();
		/// <summary>
		/// Replaced wholesale by ParseSecurityProtocol; an empty collection means security is off
		/// (see IsSecurityEnabled).
		/// </summary>
		private SecurityLevelDescriptorCollection _securityLevelDescriptors = new SecurityLevelDescriptorCollection();
		private readonly Dictionary<string, Obtanix.Sid.Descriptors.GroupDescriptor> _groupDescriptors = new Dictionary<string, Obtanix.Sid.Descriptors.GroupDescriptor>();
		private readonly IDictionary _functionDescriptors = new HybridDictionary();
		/// <summary>
		/// Parameters that belong to functions, filled by FunctionDescriptor.Parse and
		/// MomentaryFunctionDescriptor.Parse, kept apart from _parameterDescriptors.
		/// </summary>
		private readonly Dictionary<ParameterName, SpecItemDescriptor> _functionParameterDescriptors = new Dictionary<ParameterName, SpecItemDescriptor>();
		private readonly IDictionary _bitVectorEventDescriptors = new HybridDictionary();
		private readonly IDictionary _eventStatusDescriptors = new HybridDictionary();
		/// <summary>
		/// Cache of enumerations: filled by parsing and then topped up lazily by the
		/// EnumerationDescriptors getter from enumerated-integer parameters.
		/// </summary>
		private readonly Dictionary<ParameterName, EnumerationDescriptor> _enumerationDescriptors = new Dictionary<ParameterName, EnumerationDescriptor>();
		private SidAttributesDescriptor _sidAttributes = new SidAttributesDescriptor();
		private ServlinkHandleBuilder.HandleFormat _handleFormat;
		/// <summary>
		/// Field default used by the stream and legacy constructors; the public new-file
		/// constructor overrides it with NonVolatileGroup2, and ParseNonVolatileProtocol overrides
		/// it when the file declares one.
		/// </summary>
		private NonVolatileProtocolType _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup1;
		private string _fileName;
		/// <summary>
		/// Dirty flag; set directly by ImportLegacySidSpec (without raising OnChanged) and through
		/// HasChanged everywhere else.
		/// </summary>
		private bool _hasChanged;
		/// <summary>
		/// True until the document is saved or was loaded from a stream, so callers can tell a
		/// never-written spec apart.
		/// </summary>
		private bool _isNewSpec = true;
		/// <summary>
		/// Settings-policy flags read from the SettingsPolicies element; only the combinations flag
		/// starts true.
		/// </summary>
		private bool _allowSettingsGroupCombinations = true;
		private bool _enforceStrictSettingsConversion;
		private bool _partialSettingsCreationAllowed;
		/// <summary>
		/// Optional hook pair that IsValid requires to be set together, both or neither.
		/// </summary>
		private FunctionDescriptor _postSettingsLoadFunction;
		private FunctionDescriptor _preSettingsLoadFunction;

		/// <summary>
		/// Raised on every HasChanged assignment, including assignments of false and assignments
		/// that do not change the value.
		/// </summary>
		public event Action OnChanged;

		/// <summary>
        /// When a new file is created, a default specification
		/// declaration is created and the protocol defaults to 
		/// NonVolatileGroup2.  
		/// </summary>
        public SidSpecDocument(string fileName, ServlinkHandleBuilder.HandleFormat handleFormat)
        {
		    // Overrides the field initializer, so only documents created here start on
		    // NonVolatileGroup2.
		    _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup2;
            _handleFormat = handleFormat;
            // Goes through the property setter, so the specification name is derived from the file
            // name and SidSpecVersion is reset to 1.
            FileName = fileName;
        }

        /// <summary>
        /// Used by Open once the right stream is chosen; the whole stream is parsed inside the
        /// constructor, so the caller may close it as soon as this returns.
        /// </summary>
        internal SidSpecDocument(System.IO.Stream sidStream, string filePath)
        {
			_isNewSpec = false;
			// Assigned to the field, not the FileName property, so the version read from the file
			// is not reset to 1.
			_fileName = filePath;
            ParseDescriptors(sidStream);
        }

	    /// <summary>
	    /// Empty constructor for OpenLegacySidSpec; it keeps the field defaults, including
	    /// NonVolatileGroup1 and IsNewSpec true.
	    /// </summary>
	    private SidSpecDocument()
	    {
	    }

	    /// <summary>
	    /// Opens a spec file either gzip-compressed or plain. FormattedStream inspects the header;
	    /// if it reports the SidSpec format, the content is read through the GZipStream, otherwise
	    /// the raw FileStream is rewound to 0 and parsed as plain XML. All streams are closed in
	    /// the finally block whichever way control leaves, including when parsing throws a
	    /// FormatException.
	    /// </summary>
	    public static SidSpecDocument Open(string filePath)
	    {
	        var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            GZipStream gzipStream = null;
            FormattedStream formattedStream = null;
            System.IO.Stream openStream = null;
            try
            {
                formattedStream = new FormattedStream(fileStream);
                gzipStream = new GZipStream(formattedStream, CompressionMode.Decompress);
                if (formattedStream.FormatType == FormattedStream.FileFormat.SidSpec)
                {
                    openStream = gzipStream;
                }
                else
                {
                    // Rewinding is needed because FormattedStream has already consumed header
                    // bytes while detecting the format.
                    fileStream.Position = 0;
                    openStream = fileStream;
                }
                return new SidSpecDocument(openStream, filePath);
            }
            finally
            {
                // openStream is one of gzipStream or fileStream, so the same stream may be closed
                // twice; the later Close calls are harmless for these stream types.
                if (openStream != null)
                    openStream.Close();
                if (gzipStream != null)
                    gzipStream.Close();
                if (formattedStream != null)
                    formattedStream.Close();
                fileStream.Close();
            }
	    }

		/// <summary>
		/// Builds a document from a legacy spec file; the resulting document has no functions,
		/// groups or events, only parameters converted from the legacy data items.
		/// </summary>
		public static SidSpecDocument OpenLegacySidSpec(string fileName)
		{
			var legacyDocument = new SidSpecDocument();
		    legacyDocument.ImportLegacySidSpec(fileName);
		    return legacyDocument;
		}

		/// <summary>
		/// Maps each legacy data item to a parameter descriptor by its value type. Integer, Real
		/// and String items are keyed by Name, Enumeration items by ProgramDefinedName. A None type
		/// only writes a trace line and any other type is skipped silently. Dictionary.Add throws
		/// on a duplicate name, so two legacy items with the same key stop the import.
		/// </summary>
		private void ImportLegacySidSpec(string fileName)
		{
			// Setting FileName first fills in the Specification attribute from the file name and
			// resets the version before any parameters are added.
			FileName = fileName;

            var sidSpecReader = new Legacy.SidSpecReader(_fileName);
            
            foreach (var dataItem in sidSpecReader.ServiceInterfaceDefinitionSpecification.DataItem)
			{
				if (dataItem.DataType.TypeValue.Equals(Legacy.ValueType.Integer))
                    ParameterDescriptors.Add(new ParameterName(dataItem.Name), BuildIntegerDescriptor(dataItem));
				else if (dataItem.DataType.TypeValue.Equals(Legacy.ValueType.Real))
                    ParameterDescriptors.Add(new ParameterName(dataItem.Name), BuildFloatDescriptor(dataItem));
				else if (dataItem.DataType.TypeValue.Equals(Legacy.ValueType.String))
                    ParameterDescriptors.Add(new ParameterName(dataItem.Name), BuildStringDescriptor(dataItem));
				else if (dataItem.DataType.TypeValue.Equals(Legacy.ValueType.Enumeration))
                    ParameterDescriptors.Add(new ParameterName(dataItem.ProgramDefinedName), BuildEnumerationDescriptor(dataItem));
				else if (dataItem.DataType.TypeValue.Equals(Legacy.ValueType.None))
					System.Diagnostics.Trace.WriteLine(string.Format("Found a value type of NONE in file {0}", _fileName), "SID Legacy Parser");
			}

			// Marks the import dirty only when at least one parameter came across; the field is
			// set directly, so no OnChanged is raised here.
			_hasChanged = _parameterDescriptors.Count > 0;
		}

        /// <summary>
        /// Assigning a different name (or the first name) resets SidSpecVersion to 1 and re-derives
        /// Specification; assigning the same name does nothing.
        /// </summary>
        public string FileName
		{
			get { return _fileName; }
			set
			{
				if (_fileName == null || !_fileName.Equals(value))
				{
					_fileName = value;
					_sidAttributes.SidSpecVersion = 1;
					SetSpecificationFromFileName();
				}
			}
		}

		/// <summary>
		/// Takes the text after the last directory separator and before the last dot. Example on
		/// Windows: "C:\specs\pump.v2.sid" gives "pump.v2"; a name with no dot is used whole. Only
		/// Path.DirectorySeparatorChar is checked, so the other slash style is left in place.
		/// </summary>
		private void SetSpecificationFromFileName()
		{
			string spec = _fileName;
			if (spec.Contains(Path.DirectorySeparatorChar.ToString()))
				spec = spec.Substring(_fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			if (spec.Contains("."))
				spec = spec.Substring(0, spec.LastIndexOf("."));
			_sidAttributes.Specification = spec;
		}

		/// <summary>
		/// Every set fires OnChanged, so listeners also hear about resets to false from OnSaved.
		/// </summary>
		public bool HasChanged
		{
			get { return _hasChanged; }
			set
			{
				_hasChanged = value;
				if (OnChanged!=null)
					OnChanged();
			}
		}
	
		public bool IsNewSpec
		{
		    get { return _isNewSpec; }
		}

		public bool IsSecurityEnabled
		{
			// Security counts as enabled as soon as any security level is defined.
			get{ return _securityLevelDescriptors.Count > 0; }
		}

		public int SidSpecVersion
		{
			get { return SidAttributes.SidSpecVersion; }
		}

		private SidAttributesDescriptor SidAttributes
		{
			get { return _sidAttributes; }
		}

		public string Specification
		{
			get { return SidAttributes.Specification; }
		}

		public string Identifier
		{
			get { return SidAttributes.Identifier; }
		}

		public uint IdentifierAddress
		{
			get { return SidAttributes.IdentifierAddress; }
		}

	    public int SchemaVersion
	    {
	        get { return SidAttributes.SchemaVersion; }
	    }

		public string ApplicationDescription
		{
			get { return SidAttributes.ApplicationDescription; }
			set { SidAttributes.ApplicationDescription = value; }
		}

		public ServlinkHandleBuilder.HandleFormat ServlinkHandleFormat
		{
			get { return _handleFormat; }
			// Only a real change marks the document dirty; the same pattern is used by the policy
			// and compatibility setters below.
			set 
            { 
                if (value != _handleFormat) 
                { 
                    _handleFormat = value; 
                    HasChanged = true; 
                } 
            }
		}

		public int HandleSize
		{
			get { return SidAttributes.HandleSize; }
		}

		public bool IsMostSignificantByteFirst
		{
			get	{return SidAttributes.IsMostSignificantByteFirst;}
		}

		public bool StrictSpecificationCompatibility
		{
			get { return SidAttributes.StrictSpecificationCompatibility; }
			set 
            {
                if (SidAttributes.StrictSpecificationCompatibility != value)
                {
                    SidAttributes.StrictSpecificationCompatibility = value;
                    HasChanged = true;
                }
            }
		}

		public NonVolatileProtocolType NonVolatileProtocol
		{
			get { return _nonVolatileProtocol; }
			// Unlike the other setters this one does not touch HasChanged; it only raises
			// NonVolatileChangeListener, and does so even when the value is unchanged.
			set
            {
                _nonVolatileProtocol = value;
				if (NonVolatileChangeListener!=null)
					NonVolatileChangeListener();
            }
		}



		public bool AllowSettingsGroupCombinations
		{
			get { return _allowSettingsGroupCombinations; }
			set 
            {
                if (_allowSettingsGroupCombinations != value)
                {
                    _allowSettingsGroupCombinations = value;
                    HasChanged = true;
                }
            }
		}


		public bool PartialSettingsCreationAllowed
		{
			get { return _partialSettingsCreationAllowed; }
			set 
            {
                if (_partialSettingsCreationAllowed != value)
                {
                    _partialSettingsCreationAllowed = value;
                    HasChanged = true;
                }
            }
		}
         
		public bool EnforceStrictSettingsConversion
		{
			get { return _enforceStrictSettingsConversion; }
			set 
            {
                if (_enforceStrictSettingsConversion != value)
                {
                    _enforceStrictSettingsConversion = value;
                    HasChanged = true;
                }
            }
		}

		public IDictionary LookupTableDescriptors
		{
			get { return _lookupTableDescriptors; }
		}

		public IDictionary ArrayDescriptors
		{
			get { return _arrayDescriptors; }
		}

		public Dictionary<ParameterName, SpecItemDescriptor> ParameterDescriptors
		{
			get { return _parameterDescriptors; }
		}

		public Dictionary<ParameterName, SpecItemDescriptor> FunctionParameterDescriptors
		{
			get { return _functionParameterDescriptors; }
		}

		public IDictionary ComputedParamDescriptors
		{
			get { return _computedParamDescriptors; }
		}

		/// <summary>
		/// Builds a fresh map on every access combining ordinary and computed parameters, so edits
		/// to the returned map do not reach the document. HybridDictionary.Add throws if a computed
		/// parameter shares a name with an ordinary one.
		/// </summary>
		public IDictionary AllParameterDescriptors
		{
			get
			{
                var allDescriptors = new HybridDictionary();
				foreach (SpecItemDescriptor descriptor in _parameterDescriptors.Values)
					allDescriptors.Add(descriptor.Name, descriptor);
				foreach (SpecItemDescriptor descriptor in _computedParamDescriptors.Values)
					allDescriptors.Add(descriptor.Name, descriptor);
				return allDescriptors;
			}
		}

		public SecurityLevelDescriptorCollection SecurityDescriptors
		{
			get { return _securityLevelDescriptors; }
		}

		/// <summary>
		/// Scans every parameter on each call and adds any enumeration used by an
		/// enumerated-integer type that is not already cached, comparing by value, then returns the
		/// cached dictionary itself. The getter therefore changes _enumerationDescriptors as a side
		/// effect.
		/// </summary>
		public Dictionary<ParameterName, EnumerationDescriptor> EnumerationDescriptors
		{
			get
			{
				foreach (SpecItemDescriptor spec in _parameterDescriptors.Values)
					if  (spec.DataTypeDescriptor is EnumeratedIntegerDescriptor)
					{
						EnumerationDescriptor enumDescriptor = ((EnumeratedIntegerDescriptor)spec.DataTypeDescriptor).Enumeration;
						if (!_enumerationDescriptors.ContainsValue(enumDescriptor))
							_enumerationDescriptors.Add(enumDescriptor.Name, enumDescriptor);
					}
				return _enumerationDescriptors;
			}
		}

		public Dictionary<string, GroupDescriptor> GroupDescriptors
		{
			get { return _groupDescriptors; }
		}

		public IDictionary FunctionDescriptors
		{
			get { return _functionDescriptors; }
		}

		public IDictionary BitVectorEventDescriptors
		{
			get { return _bitVectorEventDescriptors; }
		}

		public IDictionary EventStatusDescriptors
		{
			get { return _eventStatusDescriptors; }
		}

		public delegate void ParameterRemovedListener(ParameterName ParameterName);

		public event Action NonVolatileChangeListener;

	    public FunctionDescriptor PostSettingsLoadFunction
	    {
			get { return _postSettingsLoadFunction; }
			set
            {
                // Reference comparison: assigning another descriptor that would compare equal
                // still counts as a change.
                if (!ReferenceEquals(_postSettingsLoadFunction,value))
                {
                    _postSettingsLoadFunction = value;
                    HasChanged = true;
                }
            }
	    }

		public FunctionDescriptor PreSettingsLoadFunction
		{
			get { return _preSettingsLoadFunction; }
			set
			{
			    if (!ReferenceEquals(_preSettingsLoadFunction, value))
				{
					_preSettingsLoadFunction = value;
					HasChanged = true;
				}
			}
		}

		/// <summary>
		/// Majority vote over the last sub-name of each ordinary parameter. Example: 3 names
		/// starting with "_" and 2 without gives true; a 2-2 tie or an empty map gives false.
		/// </summary>
		public bool ParameterNamesStartWithUnderscore
		{
			get {
				int underCount = 0;
				int nonUnderCount = 0;
				foreach (SpecItemDescriptor descriptor in ParameterDescriptors.Values)
				{
					if (descriptor.Name.LastSubName.StartsWith("_"))
						underCount++;
					else
						nonUnderCount++;
				}
				return underCount > nonUnderCount;
			}
		}    
		
		/// <summary>
		/// Matches by the function's display name and by whether it uses the given invoke
		/// parameter; only the function map is searched, not the settings pre/post-load functions.
		/// </summary>
		public bool IsFunctionDeclared(string functionName, string invokeParameterName)
		{
			foreach (IFunctionDescriptor item in _functionDescriptors.Values)
				if (item.Name.DisplayName.Equals(functionName) && item.UsingInvokeParameter(invokeParameterName))
					return true;
			return false;
		}

		/// <summary>
		/// Adds every problem to messages and returns true only when no new errors were added. The
		/// error count is captured first, so errors already in messages and any warnings do not
		/// affect the result. It needs the compiled sidDocument only for the event-status checks.
		/// </summary>
		public bool IsValid(IUserMessages messages, ISidDocument sidDocument)
		{
			int errCount = messages.ErrorCount;

			if (string.IsNullOrEmpty(ApplicationDescription))
				messages.AddError("Application Properties: Application description has not been set.");

			// Each function validates itself before the protocol checks look for specific required
			// functions.
			foreach (IFunctionDescriptor functionDescriptor in _functionDescriptors.Values)
				functionDescriptor.Validate(messages);

			// Each protocol needs its save function (and Group1 also PrepareValues) bound to a
			// specific invoke parameter; each name is tried with and without a leading underscore.
			// NonVolatileGroup2 requires no function here.
			if (NonVolatileProtocol == NonVolatileProtocolType.NonVolatileGroup1)
			{
				if (!IsFunctionDeclared("SaveValues", "ToolCmdNonVolatileRequest") &&
					!IsFunctionDeclared("SaveValues", "_ToolCmdNonVolatileRequest"))
					messages.AddError("Functions: NonVolatileGroup protocol declared but the SaveValues function is not declared.");
				if (!IsFunctionDeclared("PrepareValues", "ToolCmdNonVolatileRequest") &&
					!IsFunctionDeclared("PrepareValues", "_ToolCmdNonVolatileRequest"))
					messages.AddError("Functions: NonVolatileGroup protocol declared but the PrepareValues function is not declared.");

			}
			if (NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup1)
			{
				if (!IsFunctionDeclared("SaveValues", "UpdateRequest") &&
					!IsFunctionDeclared("SaveValues", "_UpdateRequest"))
					messages.AddError("Functions: LegacyNonVolatileGroup1 protocol declared but the SaveValues function is not declared.");
			}

			if (NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup2)
			{
				if (!IsFunctionDeclared("SaveValues", "WRITE_OK") &&
					!IsFunctionDeclared("SaveValues", "_WRITE_OK") &&
					!IsFunctionDeclared("SaveValues", "ParameterBlockSaveRequest") &&
					!IsFunctionDeclared("SaveValues", "_ParameterBlockSaveRequest"))
					messages.AddError("Functions: LegacyNonVolatileGroup2 protocol declared but the SaveValues function is not declared.");
			}

			if (NonVolatileProtocol == NonVolatileProtocolType.LegacyNonVolatileGroup3)
			{
				if (!IsFunctionDeclared("SaveValues", "WRITE_OK") &&
					!IsFunctionDeclared("SaveValues", "_WRITE_OK") &&
					!IsFunctionDeclared("SaveValues", "ParameterBlockSaveRequest")&&
					!IsFunctionDeclared("SaveValues", "_ParameterBlockSaveRequest"))
					messages.AddError("Functions: LegacyNonVolatileGroup3 protocol declared but the SaveValues function is not declared.");
			}

			_securityLevelDescriptors.IsValid(messages);

			// Going through the EnumerationDescriptors property first brings in enumerations used
			// by parameters, so they are checked too.
			foreach (EnumerationDescriptor enumDescriptor in EnumerationDescriptors.Values)
				foreach (EnumerationDescriptor.EnumerationElement enumElement in enumDescriptor.Elements.Values)
					if (string.IsNullOrEmpty(enumElement.UserName))
						messages.AddError("Enumeration: " + enumDescriptor.Name + " has an element that is blank.");

			foreach (SpecItemDescriptor specDescriptor in AllParameterDescriptors.Values)
				specDescriptor.Validate(messages);

			// Each computed parameter must find its base among ordinary parameters. Access rules:
			// a read-only base forces a read-only computed parameter, and a device-only base rules
			// out ReadWrite. Security level mismatches are warnings only, so they do not fail
			// validation.
			foreach (ComputedParameterDescriptor computedParameterDescriptor in _computedParamDescriptors.Values)
			{
				bool foundExpression = false;
				foreach (SpecItemDescriptor parameterDescriptor in _parameterDescriptors.Values)
				{
					if (parameterDescriptor.Name.Equals(computedParameterDescriptor.ExpressionDescriptor.ParameterName))
					{
						foundExpression = true;
						if (parameterDescriptor.Access == AccessType.ReadOnly && 
							computedParameterDescriptor.Access != AccessType.ReadOnly)
							messages.AddError("Computed Parameter " + computedParameterDescriptor.Name.DisplayName + " is writeable but the base parameter isn't.");

						if (parameterDescriptor.Access == AccessType.DeviceOnlyWrite && computedParameterDescriptor.Access == AccessType.ReadWrite)
							messages.AddError("Computed Parameter " + computedParameterDescriptor.Name.DisplayName + " AccessType is not compatible with the base parameter's AccessType.");

						if (parameterDescriptor.Access == AccessType.DeviceOnlyHiddenWrite && computedParameterDescriptor.Access == AccessType.ReadWrite)
							messages.AddError("Computed Parameter " + computedParameterDescriptor.Name.DisplayName + " AccessType is not compatible with the base parameter's AccessType.");

						if (parameterDescriptor.ReadSecurityLevel != computedParameterDescriptor.ReadSecurityLevel)
							messages.AddWarning("Computed Parameter " + computedParameterDescriptor.Name.DisplayName + " read security level is not the same as the base parameter.");
                        
						if (parameterDescriptor.WriteSecurityLevel != computedParameterDescriptor.WriteSecurityLevel)
							messages.AddWarning("Computed Parameter " + computedParameterDescriptor.Name.DisplayName + " write security level is not the same as the base parameter.");
						// Stops at the first ordinary parameter with the base name; names are
						// dictionary keys, so at most one can match.
						break;
					}
				}
				if (!foundExpression)
					messages.AddError("Computed Parameter: " + computedParameterDescriptor.Name.DisplayName + " needs base parameter " + computedParameterDescriptor.ExpressionDescriptor.ParameterName.DisplayName + " defined in Parameters panel.");
			}

            foreach (Sid.Descriptors.GroupDescriptor groupDescriptor in _groupDescriptors.Values)
			{
				foreach (var parameterName in groupDescriptor.ParameterNames)
				{
					// The indexer on the rebuilt HybridDictionary returns null for a missing key,
					// which is how undefined group members are detected; computed parameters count
					// as defined here.
					var paramDescriptor = AllParameterDescriptors[parameterName] as SpecItemDescriptor;
					if (paramDescriptor == null)
						messages.AddError("Item: " + parameterName + " is in a settings group but it is not defined in the Parameters list.");
					else if (paramDescriptor.Access == AccessType.ReadOnly)
						messages.AddError("Item: " + paramDescriptor.Name + " is in a settings group but it is not ReadWrite.");
				}
			}

			foreach (LookupTableDescriptor desc in _lookupTableDescriptors.Values)
				desc.Validate(messages, this);

			foreach (MultiParamArrayParameterDescriptor desc in _arrayDescriptors.Values)
				desc.Validate(messages);

			// && binds tighter than ||, so this reads as exactly one of the two hooks being set.
			if (_preSettingsLoadFunction != null && _postSettingsLoadFunction == null || 
				_postSettingsLoadFunction != null && _preSettingsLoadFunction == null)
			{
				messages.AddError("You cannot assign the Settings Pre-Load or Post-Load function without the other.");
			}

			if (_preSettingsLoadFunction != null)
				_preSettingsLoadFunction.Validate(messages);

			if (_postSettingsLoadFunction != null)
				_postSettingsLoadFunction.Validate(messages);

			ValidateEventStatus(messages, sidDocument);

			return messages.ErrorCount == errCount;
		}

		/// <summary>
		/// Checks each event status for attributes, events, unique event identifiers, a matching
		/// events array and State parameter in the compiled document, an optional Invoke parameter,
		/// and its event constants. The Invoke parameter, when named, must exist in the compiled
		/// document as a ParameterDescriptor with an 8-bit integer type.
		/// </summary>
		private void ValidateEventStatus(IUserMessages messages, ISidDocument sidDocument)
		{
			foreach (EventStatusDescriptor eventStatus in _eventStatusDescriptors.Values)
			{
				if (eventStatus.Attributes.Count == 0)
				{
					messages.AddError("Event Status (" + eventStatus.Name + ") has no attributes.");
				}
				foreach (EventAttributeDescriptor attribute in eventStatus.Attributes)
				{
					if (attribute.DataTypeDescriptor == null)
					{
						messages.AddError("Event Status (" + eventStatus.Name + ") attribute " + attribute.Name + " has invalid data type.");
					}
				}
				if (eventStatus.Events.Count == 0)
				{
					messages.AddError("Event Status (" + eventStatus.Name + ") has no events.");
				}
				VerifyUniqueEventIdentifiers(eventStatus.Events, messages, eventStatus.Name);
				if (!sidDocument.EventStatusDescriptors.Contains(eventStatus.Name))
				{
					messages.AddError("Event Status (" + eventStatus.Name + "): can't find events array.");
				}
				if (eventStatus.StateCommunicationParameterName == null ||
				    !sidDocument.ParameterDescriptors.Contains(eventStatus.StateCommunicationParameterName))
				{
					messages.AddError("Event Status (" + eventStatus.Name + "): invalid State parameter.");
				}
				if (eventStatus.InvokeCommuncationParameterName != null &&
				    !string.IsNullOrEmpty(eventStatus.InvokeCommuncationParameterName.EscapedName))
				{
				    var invokeParameter = sidDocument.ParameterDescriptors[eventStatus.InvokeCommuncationParameterName] as ParameterDescriptor;
					if (invokeParameter == null ||
                        !(invokeParameter.DataTypeDescriptor is IntegerDescriptor) ||
						((IntegerDescriptor)invokeParameter.DataTypeDescriptor).Size != 8)
					{
						messages.AddError("Event Status (" + eventStatus.Name + "): invalid Invoke parameter.");
					}
				}
				// Each event must supply one constant per constant attribute; only when the counts
				// agree is each value checked for empty text, then parsability against the
				// attribute's data type, then range, stopping at the first failure for that value.
				var constantAttributes = eventStatus.GetConstantAttributes;
				foreach (EventDescriptor eventDescriptor in eventStatus.Events)
				{
					if (eventDescriptor.Constants.Count != constantAttributes.Count)
					{
						messages.AddError("Event Status: " + eventStatus.Name + " " + eventDescriptor + " has " + eventDescriptor.Constants.Count + " constants, but there are " + constantAttributes.Count + " constant attributes.  The event constant element count must match the number of attributes defined as constants.");
					}
					else
					{
						foreach (KeyValuePair<EventConstantAttributeDescriptor, string> constantPair in eventDescriptor.Constants)
						{
							if (string.IsNullOrEmpty(constantPair.Value))
							{
								messages.AddError("Event Status: " + eventStatus.Name + " " + eventDescriptor + " constant position " + constantPair.Key + " has a null or empty value for a constant.");
							}
							else if (!constantPair.Key.DataTypeDescriptor.CanParse(new TextValue(constantPair.Value)))
							{
								messages.AddError("Event Status: " + eventStatus.Name + " " + eventDescriptor + " constant position " + constantPair.Key + " is not of type " + constantPair.Key.DataTypeDescriptor);
							}
							else if (!constantPair.Key.VerifyValueWithinRange(new TextValue(constantPair.Value)))
							{
								messages.AddError("Event Status: " + eventStatus.Name + " " + eventDescriptor + " constant position " + constantPair.Key + " value " + constantPair.Value + " is not in the range of " + constantPair.Key.DataTypeDescriptor);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// HashSet.Add returns false for an identifier already seen, so each repeat adds one error.
		/// Example: identifiers 3, 5, 3, 3 give two errors, both for 3.
		/// </summary>
		private void VerifyUniqueEventIdentifiers(IList<EventDescriptor> eventDescriptors, IUserMessages messages, ParameterName eventStatusName)
		{
			var eventsIds = new HashSet<int>();
			foreach (var eventDescriptor in eventDescriptors)
			{
				if (!eventsIds.Add(eventDescriptor.Identifier))
				{
					messages.AddError(string.Format("Event Status ({0}): Event identifier ({1}) used multiple times.", eventStatusName, eventDescriptor.Identifier));
				}
			}
		}

		/// <summary>
		/// Reads the XML declaration node, then the next node as the service root, and builds the
		/// attributes from it. A missing declaration or an unsupported schema version throws
		/// XmlException, which ParseDescriptors turns into FormatException. When the root carries
		/// no specification name, it is derived from _fileName, so the stream constructor must set
		/// _fileName before parsing.
		/// </summary>
		private System.Xml.XmlNode ParseSidAttributes(System.Xml.XmlTextReader xmlReader)
		{
			var xdoc = new System.Xml.XmlDocument();
			System.Xml.XmlNode declareNode = xdoc.ReadNode(xmlReader);
			if (declareNode.NodeType != System.Xml.XmlNodeType.XmlDeclaration)
			{
				throw new System.Xml.XmlException("Missing declaration element in SID file.");
			}
			var serviceDocument = xdoc.ReadNode(xmlReader);

			_sidAttributes = new SidAttributesDescriptor(serviceDocument);

			if (!SupportedSchemaVersions.Contains(_sidAttributes.SchemaVersion))
			{
                throw new System.Xml.XmlException(string.Format("Invalid SID Specification file. Unsupported schema version({0}).",_sidAttributes.SchemaVersion));
			}

			if (_sidAttributes.Specification == null)
				SetSpecificationFromFileName();

			return serviceDocument;
		}

        private void ParseDescriptors(System.IO.Stream sidStream)
		{
			// Whitespace is skipped so that ReadNode returns the declaration and root element
			// directly, and XmlResolver is null so external DTDs and entities are not fetched.
			var xmlReader = new System.Xml.XmlTextReader(sidStream);
			xmlReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
			xmlReader.XmlResolver = null;
			try
			{
				System.Xml.XmlNode serviceDocument = ParseSidAttributes(xmlReader);
				ParseContent(serviceDocument);
			}
			catch (System.Xml.XmlException ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception thrown while parsing SID file. Exception: " + ex.Message, "SID Parser");
				throw new System.FormatException("Invalid Sid Project", ex);
			}
			finally
			{
				xmlReader.Close();
			}
		}

		/// <summary>
		/// Read and ReadOnly map to ReadOnly, ReadWrite and Write to ReadWrite; any other legacy
		/// access value falls back to ReadOnly.
		/// </summary>
		private AccessType ConvertToAccessType(Legacy.Access access)
		{
			if (access.Equals(Legacy.Access.Read) || access.Equals(Legacy.Access.ReadOnly))
				return AccessType.ReadOnly;
			if (access.Equals(Legacy.Access.ReadWrite) || access.Equals(Legacy.Access.Write))
				return AccessType.ReadWrite;
			return AccessType.ReadOnly;
		}

		/// <summary>
		/// Range limits are created only for bounds present on the legacy item; absent bounds stay
		/// null. The initial value is kept as text for later parsing.
		/// </summary>
		private SpecItemDescriptor BuildIntegerDescriptor(Legacy.DataItem dataItem)
		{
			RangeLimitDescriptor inputMin = null;
			RangeLimitDescriptor inputMax = null;
			IntegerDescriptor type = ParseLegacyInteger(dataItem);
			if (dataItem.InputMinimum != null)
				inputMin = new RangeLimitDescriptor(true, new TextValue(dataItem.InputMinimum), null);
			if (dataItem.InputMaximum != null)
				inputMax = new RangeLimitDescriptor(true, new TextValue(dataItem.InputMaximum), null);

			return new SpecItemDescriptor(dataItem.Name, 
			    ConvertToAccessType(dataItem.Access), 
				type, 
				0,
				0, 
				dataItem.InitialValue != null ? new TextValue(dataItem.InitialValue) : null, 
				inputMin, 
				inputMax, 
				dataItem.Units, null, 0);
		}

		/// <summary>
		/// Only "Float" and "Double" set a precision; any other type name leaves the data type
		/// null. The initial value uses the invariant culture, so "1.5" reads the same on every
		/// machine locale.
		/// </summary>
		private SpecItemDescriptor BuildFloatDescriptor(Legacy.DataItem dataItem)
		{
			FloatDescriptor type = null;
			RangeLimitDescriptor inputMin = null;
			RangeLimitDescriptor inputMax = null;


			if (dataItem.InputMinimum != null)
				inputMin = new RangeLimitDescriptor(true, new TextValue(dataItem.InputMinimum), null);
			if (dataItem.InputMaximum != null)
				inputMax = new RangeLimitDescriptor(true, new TextValue(dataItem.InputMaximum), null);

			if (dataItem.DataType.Value.Equals("Float"))
				type = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
			else if (dataItem.DataType.Value.Equals("Double"))
				type = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Double);

			return new SpecItemDescriptor(dataItem.Name, 
			    ConvertToAccessType(dataItem.Access), 
				type, 
				0, 
				0, 
				dataItem.InitialValue != null ? new TextValue(dataItem.InitialValue,System.Globalization.CultureInfo.InvariantCulture) : null, 
				inputMin, 
				inputMax, 
				dataItem.Units, null, 0);

		}

		private SpecItemDescriptor BuildStringDescriptor(Legacy.DataItem dataItem)
		{
			// Strings are ASCII with a maximum size from the legacy size field; Convert.ToInt16
			// throws if that size is not a number or exceeds 32767.
			var type = new StringDescriptor(System.Text.Encoding.ASCII, System.Convert.ToInt16(dataItem.DataType.StringDataType.Size));

			return new SpecItemDescriptor(dataItem.Name, 
			    ConvertToAccessType(dataItem.Access), 
				type, 
				0, 0, 
				dataItem.InitialValue != null ? new TextValue(dataItem.InitialValue) : null, null,
			    null, dataItem.Units, null, 0);
		}

		/// <summary>
		/// Copies each legacy enumeration member's name and value into a list (Convert.ToInt32
		/// parses the value) and wraps it in a 16-bit enumerated integer type named after the data
		/// item.
		/// </summary>
		private SpecItemDescriptor BuildEnumerationDescriptor(Legacy.DataItem dataItem)
		{
			var enumList = new ListDictionary();
			foreach (Legacy.EnumerationDataType type in dataItem.DataType.EnumType)	
				enumList.Add(type.Name, System.Convert.ToInt32(type.Value));

			EnumeratedIntegerDescriptor enumeratedType = new EnumeratedIntegerDescriptor(16, new EnumerationDescriptor(dataItem.Name, enumList), true);
						
			return new SpecItemDescriptor(dataItem.Name, 
			    ConvertToAccessType(dataItem.Access), 
				enumeratedType, 
				0,
			    0, dataItem.InitialValue != null ? new TextValue(dataItem.InitialValue) : null, null, null,
			    dataItem.Units, null, 0);
		}

		/// <summary>
		/// Picks the bit width from the legacy type name: 8, 16 or 32 for the integer and Boolean
		/// variants. A name that matches none leaves size at 0.
		/// </summary>
		private IntegerDescriptor ParseLegacyInteger(Legacy.DataItem dataItem)
		{
			int size = 0;
			bool signed = false;

			if (dataItem.DataType.Value.Equals("SignedInteger8"))
			{
				size = 8;
				signed = false;
			}
			else if (dataItem.DataType.Value.Equals("SignedInteger16"))
			{
				size = 16;
				signed = false;
			}
			else if (dataItem.DataType.Value.Equals("SignedInteger32"))
			{
				size = 32;
				signed = false;
			}
			else if (dataItem.DataType.Value.Equals("UnsignedInteger8"))
			{
				size = 8;
				signed = true;
			}
			else if (dataItem.DataType.Value.Equals("UnsignedInteger16"))
			{
				size = 16;
				signed = true;
			}
			else if (dataItem.DataType.Value.Equals("UnsignedInteger32"))
			{
				size = 32;
				signed = true;
			}
			else if (dataItem.DataType.Value.Equals("Boolean8"))
			{
				size = 8;
				signed = true;
			}
			else if (dataItem.DataType.Value.Equals("Boolean16"))
			{
				size = 16;
				signed = true;
			}
			else if (dataItem.DataType.Value.Equals("Boolean32"))
			{
				size = 32;
				signed = true;
			}

			return new IntegerDescriptor(size, signed);
		}

		/// <summary>
		/// Dispatches each child of the service root by element name to the matching parser, which
		/// adds into the shared maps passed in. Unknown element names are traced and skipped rather
		/// than failing the load. SchemaVersion is passed to most parsers because
		/// ParseSidAttributes has already read it.
		/// </summary>
		private void ParseContent(System.Xml.XmlNode serviceIntDefNode)
		{
			foreach (System.Xml.XmlNode node in serviceIntDefNode.ChildNodes)
			{
				// The namespace parser gets a new empty Stack for each top-level Namespace
				// element.
				if (node.Name.Equals("Namespace"))
					new NamespaceParser(_sidAttributes.SchemaVersion, node,
						_lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _functionParameterDescriptors, _computedParamDescriptors, _enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors, new Stack()).ParseNamespace();
				else if (node.Name.Equals("DataItem"))
					new DataItemParser(_sidAttributes.SchemaVersion, node, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors, _enumerationDescriptors).ParseDataItem();
				else if (node.Name.Equals("LookupTable"))
					new LookupTableParser(node, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _computedParamDescriptors).ParseTable();
				else if (node.Name.Equals("NonVolatileProtocol"))
					ParseNonVolatileProtocol(node);
				else if (node.Name.Equals("SecurityProtocol"))
					ParseSecurityProtocol(node);
				else if (node.Name.Equals("SettingsPolicies"))
					ParseSettingsPolicies(node);
				else if (node.Name.Equals("Enumeration"))
					EnumerationDescriptor.Parse(node, _enumerationDescriptors);
				else if (node.Name.Equals("Group"))
					GroupDescriptor.Parse(node, GroupDescriptors);
				else if (node.Name.Equals("Function"))
					FunctionDescriptor.Parse(_sidAttributes.SchemaVersion, node, _functionDescriptors, _functionParameterDescriptors);
				else if (node.Name.Equals("LegacyFunction1"))
					LegacyFunction1Descriptor.Parse(_sidAttributes.SchemaVersion, node, _functionDescriptors);
				else if (node.Name.Equals("LegacyFunction2"))
					LegacyFunction2Descriptor.Parse(_sidAttributes.SchemaVersion, node, _functionDescriptors);
				else if (node.Name.Equals("LegacyFunction3"))
					LegacyFunction3Descriptor.Parse(_sidAttributes.SchemaVersion, node, _functionDescriptors);
				else if (node.Name.Equals("MomentaryFunction") || node.Name.Equals("MomentaryBooleanFunction"))
					MomentaryFunctionDescriptor.Parse(_sidAttributes.SchemaVersion, node, _functionDescriptors, _functionParameterDescriptors);
				else if (node.Name.Equals("EventStatus"))
					EventStatusDescriptor.Parse(_sidAttributes.SchemaVersion, node, _eventStatusDescriptors);
				else if (node.Name.Equals("ServlinkProperties"))
					ParseServlinkProperties(node);
				else
					System.Diagnostics.Trace.WriteLine(string.Format("Unsupported element ({0}) found in Service Interface Definition in SID File.", node.Name), "SID Parser");
			}
		}

		/// <summary>
		/// Accepts only the exact text of Format1 or Format2; any other value leaves the handle
		/// format unchanged, which for a loaded document is the enum default.
		/// </summary>
		void ParseServlinkProperties(System.Xml.XmlNode ServlinkPropsNode)
		{
			foreach (System.Xml.XmlNode attribute in ServlinkPropsNode.Attributes)
			{
				if (attribute.Name.Equals("HandleFormat"))
				{
					if (attribute.Value.Equals(ServlinkHandleBuilder.HandleFormat.Format1.ToString()))
					{
						_handleFormat = ServlinkHandleBuilder.HandleFormat.Format1;
					}
					else if (attribute.Value.Equals(ServlinkHandleBuilder.HandleFormat.Format2.ToString()))
					{
						_handleFormat = ServlinkHandleBuilder.HandleFormat.Format2;
					}
				}
			}
		}

		/// <summary>
		/// Only a protocol whose Type is "Servlink" replaces the security levels; a missing or
		/// different type is traced and leaves the current collection in place.
		/// </summary>
		private void ParseSecurityProtocol(System.Xml.XmlNode securityNode)
		{
			string type = null;
			foreach (System.Xml.XmlNode attribute in securityNode.Attributes)
			{
				if (attribute.Name.Equals("Type"))
				{
					type = attribute.Value;
				}
			}

			if (type == null)
			{
				System.Diagnostics.Trace.WriteLine("Missing Security Protocol Type in Security Protocol element in SID file.", "SID Parser");
				return;
			}

			if (!type.Equals("Servlink"))
			{
				System.Diagnostics.Trace.WriteLine("Unsupported Security Protocol Type in Security Protocol element in SID file.", "SID Parser");
				return;
			}

            this._securityLevelDescriptors = SecurityLevelDescriptorCollection.Parse(securityNode);
		}

		/// <summary>
		/// XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws FormatException for
		/// anything else. The pre- and post-load functions each get a new empty parameter
		/// dictionary instead of _functionParameterDescriptors, so their parameters stay out of the
		/// shared function-parameter map.
		/// </summary>
		private void ParseSettingsPolicies(System.Xml.XmlNode settingsPoliciesNode)
		{
			foreach (System.Xml.XmlNode attribute in settingsPoliciesNode.Attributes)
			{
				if (attribute.Name.Equals("AllowGroupCombinations"))
				{
					this._allowSettingsGroupCombinations = System.Xml.XmlConvert.ToBoolean(attribute.Value);
				}
				if (attribute.Name.Equals("StrictConversion"))
				{
					_enforceStrictSettingsConversion = System.Xml.XmlConvert.ToBoolean(attribute.Value);
				}
				if (attribute.Name.Equals("AllowPartial"))
				{
					_partialSettingsCreationAllowed = System.Xml.XmlConvert.ToBoolean(attribute.Value);
				}
			}

			foreach (System.Xml.XmlNode child in settingsPoliciesNode.ChildNodes)
			{
				if (child.Name.Equals("PreLoadFunction"))
					_preSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.SchemaVersion, child, new Dictionary<ParameterName, SpecItemDescriptor>());
				if (child.Name.Equals("PostLoadFunction"))
					_postSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.SchemaVersion, child, new Dictionary<ParameterName, SpecItemDescriptor>());
			}
		}



		/// <summary>
		/// Enum.Parse is case-sensitive here, so the Type value must match a
		/// NonVolatileProtocolType member name exactly; a bad name becomes FormatException. Each
		/// attribute other than Type writes a trace line.
		/// </summary>
		private void ParseNonVolatileProtocol(System.Xml.XmlNode nonVolatileNode)
		{
			foreach (System.Xml.XmlNode attribute in nonVolatileNode.Attributes)
			{
				if (attribute.Name.Equals("Type"))
				{
				    try
				    {
				        this._nonVolatileProtocol = (NonVolatileProtocolType) Enum.Parse(typeof (NonVolatileProtocolType), attribute.Value);
				    }
				    catch (ArgumentException)
				    {
				        throw new System.FormatException("Invalid NonVolatileProtocol type"); 
				    }
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Missing NonVolatileProtocol element in SID file.", "SID Parser");
				}
			}
		}

		/// <summary>
		/// Reconciles this spec with the compiled document: ordinary parameters, then function
		/// parameters, then event statuses, then computed parameters, collecting names to drop in
		/// invalidItems. Computed parameters must run last because they skip bases already marked
		/// invalid. Removal happens after all loops because removing from a dictionary while
		/// enumerating it throws InvalidOperationException.
		/// </summary>
		public void Merge(ISidDocument sidDocument, List<string> errorStrings)
		{
			var invalidItems = new ArrayList();

			foreach (SpecItemDescriptor specDescriptor in ParameterDescriptors.Values)
				MergeParameter(sidDocument, specDescriptor, errorStrings, invalidItems);

			MergeFunctions(sidDocument, errorStrings, invalidItems);

			MergeEventStatus(sidDocument, errorStrings, invalidItems);

			MergeComputedParmeters(errorStrings, invalidItems);

			foreach (ParameterName itemName in invalidItems)
			{
				// A name is removed from all three maps, since the same invalid list holds
				// parameter, computed and event-status names.
				ParameterDescriptors.Remove(itemName);
				ComputedParamDescriptors.Remove(itemName);
				EventStatusDescriptors.Remove(itemName);
			}

			HasChanged = invalidItems.Count > 0;
		}

		/// <summary>
		/// Looks up the parameter in the compiled document and returns null, recording the name for
		/// removal, when it is missing. Otherwise it copies the compiled access as InitialAccess
		/// and aligns the data type: a type that differs and is not an accepted derivation is
		/// replaced outright. Enumerations with different names are replaced and matching ones
		/// updated in place, and strings take the compiled maximum size.
		/// </summary>
		private SpecItemDescriptor MergeParameter(ISidDocument sidDocument, SpecItemDescriptor specDescriptor, List<string> errorStrings, ArrayList invalidItems)
		{
			if (sidDocument.ParameterDescriptors[specDescriptor.Name] == null)
			{
				errorStrings.Add("Item: " + specDescriptor.Name + " was not found in the object file and was removed.");
				invalidItems.Add(specDescriptor.Name);
				HasChanged = true;
				return null;
			}

			var objSpecDescriptor = (ParameterDescriptor) sidDocument.ParameterDescriptors[specDescriptor.Name];
			specDescriptor.InitialAccess = (AccessType)objSpecDescriptor.Access;
			if (!specDescriptor.DataTypeDescriptor.Equals(objSpecDescriptor.DataTypeDescriptor) && !IsDerivedType(specDescriptor, objSpecDescriptor))
			{
				specDescriptor.SetDataTypeDescriptor(objSpecDescriptor.DataTypeDescriptor, this);
				HasChanged = true;
				errorStrings.Add("Item: " + specDescriptor.Name + ": data type was replaced by object file's data type.");
				// Returns early, so the enumeration and string checks below are skipped once the
				// whole type has been replaced.
				return specDescriptor;
			}

			if (objSpecDescriptor.DataTypeDescriptor is Sid.Descriptors.EnumeratedIntegerDescriptor &&
				specDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
			{
				var specEnum = ((EnumeratedIntegerDescriptor) specDescriptor.DataTypeDescriptor).Enumeration;
				var objEnum = ((Sid.Descriptors.EnumeratedIntegerDescriptor) objSpecDescriptor.DataTypeDescriptor).Enumeration;
				if (!specEnum.Name.Equals(objEnum.Name))
				{
					specDescriptor.SetDataTypeDescriptor(objSpecDescriptor.DataTypeDescriptor, this);
					HasChanged = true;
				}
				else if (specEnum.Update(objEnum))
				{
					HasChanged = true;
				}
			}


			var descriptor = objSpecDescriptor.DataTypeDescriptor as StringDescriptor;
			if (descriptor != null && specDescriptor.DataTypeDescriptor is StringDescriptor &&
				((StringDescriptor) specDescriptor.DataTypeDescriptor).MaxSize != descriptor.MaxSize)
			{
				// Adopting the compiled string type sets no HasChanged and adds no message, unlike
				// the other replacements.
				specDescriptor.SetDataTypeDescriptor(objSpecDescriptor.DataTypeDescriptor, this);
			}

			return specDescriptor;
		}

		/// <summary>
		/// A spec type counts as derived when the compiled type is a plain integer and the spec
		/// refines it as a bit vector, bit fields or enumerated integer, so those spec types are
		/// kept rather than overwritten.
		/// </summary>
		private bool IsDerivedType(SpecItemDescriptor specDescriptor, ParameterDescriptor objectDescriptor)
		{
			if (!(objectDescriptor.DataTypeDescriptor is IntegerDescriptor))
				return false;
			return specDescriptor.DataTypeDescriptor is BitVectorDescriptor ||
				   specDescriptor.DataTypeDescriptor is BitFieldsDescriptor ||
				   specDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor;
		}

		private void MergeFunctionParameters(ISidDocument sidDocument, List<string> errorStrings, ArrayList invalidItems, FunctionDescriptor funcDescriptor)
		{
			// The parameters are copied out and the collection cleared so it can be rebuilt with
			// only the merged survivors, in their original order; parameters missing from the
			// compiled document are left out.
			var specParameters = new SpecItemDescriptor[funcDescriptor.ParameterDescriptors.Count];
			funcDescriptor.ParameterDescriptors.CopyTo(specParameters, 0);
			funcDescriptor.ParameterDescriptors.Clear();
			foreach(SpecItemDescriptor specParameter in specParameters)
			{
				SpecItemDescriptor newDescriptor = MergeParameter(sidDocument, specParameter, errorStrings, invalidItems);
				if (newDescriptor != null)
					funcDescriptor.ParameterDescriptors.Add(newDescriptor);
			}
		}

		private void MergeFunctions(ISidDocument sidDocument, List<string> errorStrings, ArrayList invalidItems)
		{
			foreach (IFunctionDescriptor funcDescriptor in FunctionDescriptors.Values)
			{
				MergeFunction(funcDescriptor, sidDocument, errorStrings, invalidItems);
			}

			if (_preSettingsLoadFunction != null)
				MergeFunction(_preSettingsLoadFunction, sidDocument, errorStrings, invalidItems);

			if (_postSettingsLoadFunction != null)
				MergeFunction(_postSettingsLoadFunction, sidDocument, errorStrings, invalidItems);
		}

		/// <summary>
		/// The invoke parameter is replaced by the merge result, which becomes null when the
		/// compiled document lacks it. Only FunctionDescriptor instances carry a parameter list to
		/// merge.
		/// </summary>
		private void MergeFunction(IFunctionDescriptor functionDescriptor, ISidDocument sidDocument, List<string> errorStrings, ArrayList invalidItems)
		{
			if (functionDescriptor.InvokeParameterDescriptor != null)
				functionDescriptor.InvokeParameterDescriptor = MergeParameter(sidDocument,
				                                                              functionDescriptor.InvokeParameterDescriptor,
				                                                              errorStrings, invalidItems);
			if (functionDescriptor is FunctionDescriptor)
				MergeFunctionParameters(sidDocument, errorStrings, invalidItems, (FunctionDescriptor) functionDescriptor);
		}

		/// <summary>
		/// For each event status, its invoke, state and selector parameters are checked against the
		/// compiled document, then its own entry. When the entry exists, the compiled attributes
		/// are compared with the spec's variable (non-constant) attributes, first by count and then
		/// pairwise by data type in order; any difference replaces them.
		/// </summary>
		private void MergeEventStatus(ISidDocument sidDocument, List<string> errorStrings, ArrayList invalidItems)
		{
			foreach (EventStatusDescriptor sidEventStatus in EventStatusDescriptors.Values)
			{
				ReportMissingEventStatusParameter(sidEventStatus.InvokeCommuncationParameterName, sidDocument, errorStrings, invalidItems);
				ReportMissingEventStatusParameter(sidEventStatus.StateCommunicationParameterName, sidDocument, errorStrings, invalidItems);
				ReportMissingEventStatusParameter(sidEventStatus.SelectorCommuncationParameterName, sidDocument, errorStrings, invalidItems);
				// The compiled descriptor is wrapped in the spec-side EventStatusDescriptor type
				// so its attributes can be compared and copied across.
				var descriptor = sidDocument.EventStatusDescriptors[sidEventStatus.Name] as Sid.Descriptors.EventStatusDescriptor;
				if (descriptor == null)
				{
					errorStrings.Add("EventStatus Item: " + sidEventStatus.Name + " was not found in the object file and was removed.");
					invalidItems.Add(sidEventStatus.Name);
					HasChanged = true;
				}
				else
				{
					var objSpecDescriptor = new EventStatusDescriptor(descriptor);

					var sidVariableAttributes = GetVariableAttributes(sidEventStatus);
					if (objSpecDescriptor.Attributes.Count != sidVariableAttributes.Count)
					{
						ReplaceVariableAttributes(sidEventStatus, objSpecDescriptor, errorStrings);
					}
					else
					{
						int index = 0;
						foreach (var mergedAttribute in objSpecDescriptor.Attributes)
						{
							if (!mergedAttribute.DataTypeDescriptor.Equals(sidVariableAttributes[index].DataTypeDescriptor))
							{
								ReplaceVariableAttributes(sidEventStatus, objSpecDescriptor, errorStrings);
								break;
							}
							index++;
						}
					}
				}
			}
		}

		private List<EventAttributeDescriptor> GetVariableAttributes(EventStatusDescriptor eventStatusDescriptor)
		{
			var descEnum = eventStatusDescriptor.Attributes.GetEnumerator();
			var variableAttributes = new List<EventAttributeDescriptor>();
			while (descEnum.MoveNext())
			{
				if (!descEnum.Current.IsConstant)
					variableAttributes.Add(descEnum.Current);
			}
			return variableAttributes;
		}

		/// <summary>
		/// Removes the spec's variable attributes, keeping its constant ones, then appends every
		/// attribute of the compiled descriptor. Constants therefore end up ahead of the compiled
		/// attributes.
		/// </summary>
		private void ReplaceVariableAttributes(EventStatusDescriptor eventStatusDescriptor, EventStatusDescriptor sidDescriptor, List<string> errorStrings)
		{
			foreach (var variableAttribute in GetVariableAttributes(eventStatusDescriptor))
			{
				eventStatusDescriptor.Attributes.Remove(variableAttribute);
			}
			foreach (var item in sidDescriptor.Attributes)
			{
				eventStatusDescriptor.Attributes.Add(item);
			}

			errorStrings.Add("EventStatus Item: " + eventStatusDescriptor.Name + ": variable attributes changed in the object file.");
			HasChanged = true;
		}

		/// <summary>
		/// A null name means the event status does not use that parameter and is skipped. A missing
		/// parameter's name goes into invalidItems, so Merge later removes it from the parameter
		/// maps rather than removing the event status.
		/// </summary>
		private void ReportMissingEventStatusParameter(ParameterName paramName, ISidDocument sidDocument, List<string> errorStrings, ArrayList invalidItems)
		{
			if (paramName == null)
				return;
			if (sidDocument.ParameterDescriptors[paramName] == null)
			{
				errorStrings.Add("EventStatus Item: " + paramName + " was not found in the object file and was removed.");
				invalidItems.Add(paramName);
				HasChanged = true;
			}
		}

		/// <summary>
		/// A computed parameter survives only when its base is an ordinary parameter that is not
		/// already marked invalid; it then takes over the base's InitialAccess, which
		/// MergeParameter has just set from the compiled document.
		/// </summary>
		private void MergeComputedParmeters(List<string> errorStrings, ArrayList invalidItems)
		{
			foreach (ComputedParameterDescriptor computedDescriptor in ComputedParamDescriptors.Values)
			{
				bool foundExpression = false;
				foreach (SpecItemDescriptor itemDescriptor in _parameterDescriptors.Values)
				{
					if (itemDescriptor.Name.Equals(computedDescriptor.ExpressionDescriptor.ParameterName) &&
						!invalidItems.Contains(itemDescriptor.Name))
					{
						computedDescriptor.InitialAccess = itemDescriptor.InitialAccess;
						foundExpression = true;
						break;
					}
				}
				if (!foundExpression)
				{
					errorStrings.Add("Computed Item: " + computedDescriptor.Name + "'s base parameter was not found in the object file and was removed.");
					invalidItems.Add(computedDescriptor.Name);
					HasChanged = true;
				}
			}
		}

		public void IncrementSidSpecVersion()
		{
			SidAttributes.IncrementSidSpecVersion();
		}

		/// <summary>
		/// Called after a successful write; it clears the dirty flag (raising OnChanged) and marks
		/// the spec as no longer new.
		/// </summary>
		public void OnSaved()
		{
			HasChanged = false;
			_isNewSpec = false;
		}
	}
}
