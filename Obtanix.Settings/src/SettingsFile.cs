/*
 * Keeps a set of named settings parameters together with a file header, builds that set from a SID
 * document or from another settings file, and saves it to or loads it from disk. All parameters
 * live in one Hashtable keyed by parameter name. Derived parameters (bit fields, computed values,
 * structure fields) refer to base parameters held in the same table, so adding and removing keeps
 * bases and their dependants together. Header properties read the file lazily while their value
 * still looks unset, and ReadAsync fills the table once. Every added parameter is watched by the
 * change status, which a successful Save clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Settings.Serialization;
using BitFieldsDescriptor = Obtanix.Sid.Descriptors.BitFieldsDescriptor;
using BooleanDescriptor = Obtanix.Sid.Descriptors.BooleanDescriptor;
using StructureFieldParameterDescriptor = Obtanix.Sid.Descriptors.StructureFieldParameterDescriptor;

namespace Obtanix.Settings
{
    /// <summary>
    /// Exposes the settings collection through several document interfaces. Many of their members
    /// return fixed values (null, false or true) or throw. The state that varies is held in the
    /// header, the version number, the settings table and the change status. The table is null
    /// until a building constructor or ReadAsync creates it, so collection members need one of
    /// these to have run first.
    /// </summary>
    public class SettingsFile : IEnumerable, ISettingsFile, ISearchableParameterDocument, IParameterDocument, IDisposable, IDescriptorProvider
    {
        #region Private Members

        /// <summary>
        /// Location used by Save, ReadHeader and ReadAsync. When it is null, CreateStream returns
        /// null, so ReadHeader leaves the default header in place.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Records whether anything watched has changed. HasChanged, the Changed event,
        /// ClearChanged and a successful Save all go through this object, and each add or remove
        /// path reports the table itself as the changed item.
        /// </summary>
        private IChangeStatus _changeStatus = new ChangeStatus();
        /// <summary>
        /// Starts as the default header. The lazy getters below treat default or empty values as a
        /// sign that the header has not been read yet, and call ReadHeader, which replaces this
        /// whole object with the header stored in the file.
        /// </summary>
        private SettingsHeader _header = SettingsHeader.GetDefaultHeader();
        /// <summary>
        /// Format version of the loaded data. CreateStream overwrites it with the version found in
        /// the file, ReadAsync uses it to pick the JSON path (above 24) or the legacy binary path,
        /// and Save resets it to CurrentFileFormatVersion.
        /// </summary>
        private int _version = CurrentFileFormatVersion;
        /// <summary>
        /// Shared with every logic manager and structure parameter this class constructs, so writes
        /// to those parameters are scheduled through one object per file.
        /// </summary>
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        /// <summary>
        /// Writes header and settings in Save, and reads them back for format versions above 24.
        /// </summary>
        private readonly SettingsJsonSerializer _serializer = new SettingsJsonSerializer();

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Only records the path. The settings table stays null and the header stays default until
        /// a header property triggers ReadHeader or ReadAsync loads the settings.
        /// </summary>
        public SettingsFile(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Builds from the whole SID document by passing an empty group list, which
        /// ParameterInGroup treats as including every parameter. A document that supports groups
        /// but forbids group combinations rejects this with ArgumentException, because it requires
        /// exactly one group.
        /// </summary>
        public SettingsFile(ISidDocument sidDocument)
            : this(sidDocument, new List<GroupDescriptor>())
        {
        }

        /// <summary>
        /// Copies the identifying header fields from the SID document but leaves the settings table
        /// null, so the contents still come from ReadAsync.
        /// </summary>
        public SettingsFile(string filePath, ISidDocument sidDocument)
        {
            _filePath = filePath;
            AssociateWith(sidDocument);
        }

        /// <summary>
        /// Creates every setting from the SID document's initial values, restricted to the selected
        /// groups. A step that meets a setting which cannot be created from defaults sets IsPartial
        /// instead of failing.
        /// </summary>
        public SettingsFile(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
        {
            CreateSettingsCollection();

            // Example: with SupportsGroups true and AllowSettingsGroupCombinations false, passing
            // zero or two groups throws, while passing exactly one group proceeds.
            if (sidDocument.SupportsGroups && !sidDocument.AllowSettingsGroupCombinations && (selectedGroups.Count != 1))
                throw new ArgumentException("The SID Document requires one group to be selected");

            // Basic, derived and structure parameters come first. Arrays, lookup tables and logic
            // managers follow, and each step skips descriptors outside the selected groups.
            AddBasicAndDerivedAndStructuresFrom(sidDocument, selectedGroups);
            AddArraysFrom(sidDocument, selectedGroups);
            AddLookupTablesFrom(sidDocument, selectedGroups);
            AddLogicManagersFrom(sidDocument, selectedGroups);
            // AssociateWith touches only the identification fields of the header, so any IsPartial
            // value set by the steps above is kept.
            AssociateWith(sidDocument);
            // Setting Notes also reports a change through the change status. A non-null value
            // keeps the Notes getter from calling ReadHeader.
            Notes = String.Empty;
        }

        /// <summary>
        /// Create a new settings file from an existing settings file using the provided SID document
        /// </summary>
        /// <param name="sourceSettings">SettingsFile to use as a basis for building a new settings file</param>
        /// <param name="sidDocument">SIDDocument used to populate new settings file contents</param>
        /// <param name="fileName">fully qualified filename of the new settings file</param>
        public SettingsFile(SettingsFile sourceSettings, ISidDocument sidDocument, string fileName, SettingsFileDifference fileDifferences) :
            this(fileName)
        {
            // Runs before anything else so the header already carries the target document's
            // specification, which AddBasicAndDerivedAndStructuresFrom compares with the target
            // document before copying values.
            AssociateWith(sidDocument);
            // Needed here because the chained constructor only stores the path.
            CreateSettingsCollection();

            // Each of the four copy steps takes values from sourceSettings where the target
            // document has a matching setting. When fileDifferences is given, it records target
            // settings absent from the source, source settings absent from the target, and values
            // that fail to convert. The first and third kinds also mark the new file partial.
            AddBasicAndDerivedAndStructuresFrom(sourceSettings, sidDocument, fileDifferences);

            AddArraysFrom(sourceSettings, sidDocument, fileDifferences);
            AddLookupTablesFrom(sourceSettings, sidDocument, fileDifferences);
            AddLogicManagersFrom(sourceSettings, sidDocument, fileDifferences);
            // Runs last because UpdateLoadMessage depends on IsPartial, which the copy steps may
            // have set.
            TransferSourceSettingsProperties(sourceSettings);
        }

        /// <summary>
        /// Create a new settings file from an existing settings file using the provided sid document and list of the settings from the settings file
        /// </summary>
        /// <param name="sourceSettings"></param>
        /// <param name="partialSettings"></param>
        public SettingsFile(SettingsFile sourceSettings, IList<IParameter> partialSettings)
        {
            // Builds a file holding only the given parameters plus whatever each one needs: the
            // base of a computed or bit-field parameter, and for a structure a parameter for each
            // of its fields. The given parameter objects themselves are stored in this table.
            CreateSettingsCollection();

            foreach (var setting in partialSettings)
            {
                // Duplicates by name are skipped. A name may already be present because an earlier
                // entry added it as a base parameter or a structure field.
                if (_settingParams.Contains(setting.Name))
                    continue;

                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(setting.Name, setting);

                // Returns the source file's base for computed or bit-field parameters, and null
                // otherwise. The base is added only once, even when several entries share it.
                var baseParameter = GetBaseParameter(sourceSettings, setting);
                if ((baseParameter != null) && !_settingParams.Contains(baseParameter.Name))
                    _settingParams.Add(baseParameter.Name, baseParameter);

                var structure = setting as StructureParameter;
                if (structure != null)
                {
                    foreach (var fieldDescriptor in structure.Descriptor.FieldParameterDescriptors)
                    {
                        // A bit field's base must be in this table before the bit field is
                        // created, because AddDerivedSettingWithExistingBaseParameter looks that
                        // base up here and binds the new bit field to it.
                        if (fieldDescriptor.IsBitField)
                        {
                            var bitFieldBaseName = GetBaseParameterName(fieldDescriptor);
                            if (!SettingExists(bitFieldBaseName))
                            {
                                // The source file's base parameter only supplies the descriptor; a
                                // new parameter object is built for this file from it.
                                var bitFieldBaseParameter = sourceSettings.GetIParameter(bitFieldBaseName) as IBasicParameter;
                                AddDerivedSettingWithExistingBaseParameter(bitFieldBaseParameter.Descriptor);
                            }
                        }
                        // Returns the existing parameter when the field's name is already present,
                        // so fields shared with earlier entries are not added twice.
                        AddDerivedSettingWithExistingBaseParameter(fieldDescriptor);
                    }
                }
            }

            // Header fields come from the source file. The first three getters may read the source
            // header from its file first.
            SidSpecification = sourceSettings.SidSpecification;
            SidIdentifier = sourceSettings.SidIdentifier;
            ApplicationDescription = sourceSettings.ApplicationDescription;
            StrictSpecificationCompatibility = sourceSettings.StrictSpecificationCompatibility;
            PartialSettingsCreationAllowed = sourceSettings.PartialSettingsCreationAllowed;
            // The file is partial when the source already was, or when the counts differ. Example:
            // a source of 40 entries and a selection that ends with 12 entries after bases and
            // fields are added gives 40 != 12, so IsPartial becomes true. Selecting everything
            // gives equal counts.
            IsPartial = sourceSettings.IsPartial || (sourceSettings._settingParams.Count != _settingParams.Count);
            // Placed after IsPartial is set, because UpdateLoadMessage keeps the current load
            // message for a partial file when the source message is empty.
            TransferSourceSettingsProperties(sourceSettings);
        }

        /// <summary>
        /// Adds one parameter together with its base, taken from sourceSettings. For a structure,
        /// its field parameters and the bases of its bit fields are removed from this table through
        /// RemoveSetting, which also removes anything derived from them. This path raises no
        /// SettingAdded event and reports no collection change.
        /// </summary>
        private void AddSetting(SettingsFile sourceSettings, IParameter param)
        {
            if (_settingParams.Contains(param.Name))
                return;
            _changeStatus.ListenForChanges(param);
            _settingParams.Add(param.Name, param);

            var baseParam = GetBaseParameter(sourceSettings, param);
            if ((baseParam != null) && !_settingParams.Contains(baseParam.Name))
                _settingParams.Add(baseParam.Name, baseParam);

            var structure = param as StructureParameter;
            if (structure != null)
            {
                foreach (var fieldDescriptor in structure.Descriptor.FieldParameterDescriptors)
                {
                    RemoveSetting(fieldDescriptor.Name);
                    if (fieldDescriptor.IsBitField)
                    {
                        RemoveSetting(fieldDescriptor.BitFieldBaseParameterName);
                    }
                }
            }
        }
        #endregion Constructors

        /// <summary>
        /// Empty: no stream or other handle is stored in a field. Streams are local to the methods
        /// that open them.
        /// </summary>
        public void Dispose()
        {
        }

        #region Properties
        /// <summary>
        /// Calls ReadHeader only while the header's specification is null or empty. After a file
        /// header has been read, or after AssociateWith has set a value, the in-memory header is
        /// returned without touching the file. ReadHeader replaces the whole header, not just this
        /// field.
        /// </summary>
        public string SidSpecification
        {
            get
            {
                if (String.IsNullOrEmpty(_header.SidSpecification))
                    ReadHeader();
                return _header.SidSpecification;
            }
            protected set { _header.SidSpecification = value; }
        }

        /// <summary>
        /// A value equal to a freshly constructed ApplicationIdentifier counts as unread and
        /// triggers ReadHeader.
        /// </summary>
        public ApplicationIdentifier SidIdentifier
        {
            get
            {
                if (_header.SidIdentifier.Equals(new ApplicationIdentifier()))
                    ReadHeader();
                return _header.SidIdentifier;
            }
            private set { _header.SidIdentifier = value; }
        }

        /// <summary>
        /// The lookup relies on ParameterName's equality and hash code, as every table access in
        /// this class does, and needs the table to have been created.
        /// </summary>
        public bool SettingExists(ParameterName parameterName)
        {
            return _settingParams.Contains(parameterName);
        }

        /// <summary>
        /// Same lazy rule as SidSpecification: a null or empty value triggers ReadHeader.
        /// </summary>
        public string ApplicationDescription
        {
            get
            {
                if (String.IsNullOrEmpty(_header.ApplicationDescription))
                    ReadHeader();
                return _header.ApplicationDescription;
            }
            private set { _header.ApplicationDescription = value; }
        }

        /// <summary>
        /// Unlike the properties above, this one and the next two read the header as it stands and
        /// never call ReadHeader. They return default-header values until some other getter has
        /// loaded the file header.
        /// </summary>
        public bool StrictSpecificationCompatibility
        {
            get { return _header.StrictSpecificationCompatibility; }
            private set { _header.StrictSpecificationCompatibility = value; }
        }

        public PartialSettingsAllowed PartialSettingsCreationAllowed
        {
            get { return _header.PartialSettingsCreationAllowed; }
            private set { _header.PartialSettingsCreationAllowed = value; }
        }

        /// <summary>
        /// Set by the building constructors, by the copy and add steps, and by UpdatePartialFlag.
        /// The setter does not report a change.
        /// </summary>
        public bool IsPartial
        {
            get { return _header.IsPartial; }
            private set { _header.IsPartial = value; }
        }

        /// <summary>
        /// Reads the header from the file only while the whole header is still the default one.
        /// </summary>
        public string LoadMessage
        {
            get
            {
                if (_header.IsDefault)
                    ReadHeader();

                return _header.LoadMessage;
            }
            // Unlike the header setters used by AssociateWith, this setter reports the file itself
            // as changed.
            set
            {
                _header.LoadMessage = value;
                _changeStatus.ItemChanged(this);
            }
        }

        /// <summary>
        /// Reads the header as it stands, without a lazy ReadHeader. The setter reports a change.
        /// </summary>
        public bool ShowLoadMessageAsWarning
        {
            get { return _header.ShowLoadMessageAsWarning; }
            set
            {
                _header.ShowLoadMessageAsWarning = value;
                _changeStatus.ItemChanged(this);
            }
        }

        // The session is no longer used
        public ISession Session
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Always false, for any session, including null.
        /// </summary>
        public bool IsCompatibleWithSession(ISession session)
        {
            return false;
        }

        /// <summary>
        /// The getter always returns null and the setter discards its value.
        /// </summary>
        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get { return null; } set { } }

        /// <summary>
        /// No SID document is kept; only the header fields copied by AssociateWith remain after
        /// construction.
        /// </summary>
        public ISidDocument SidDocument
        {
            get { return null; }
        }

        /// <summary>
        /// The version is loaded by ReadHeader as a side effect of parsing the file. A file whose
        /// header is never read from disk keeps reporting the initial value,
        /// CurrentFileFormatVersion.
        /// </summary>
        public virtual int Version
        {
            get
            {
                if (_header.IsDefault)
                    ReadHeader();
                return _version;
            }
        }

        /// <summary>
        /// Counts every entry in the table, including base parameters, structure fields and hidden
        /// settings, which Export leaves out.
        /// </summary>
        public int Count
        {
            get { return _settingParams.Count; }
        }

        public string FilePath
        {
            get { return _filePath; }
            // Changing the path does not reset the header or the version. Later lazy reads and
            // saves use the new path.
            set { _filePath = value; }
        }

        /// <summary>
        /// Here an empty string counts as read and only null triggers ReadHeader. The value stays
        /// null when there is no file path.
        /// </summary>
        public string Notes
        {
            get
            {
                if (_header.Notes == null)
                    ReadHeader();
                return _header.Notes;
            }
            set
            {
                _header.Notes = value;
                _changeStatus.ItemChanged(this);
            }
        }

        /// <summary>
        /// Always null, like SidDocument.
        /// </summary>
        public ISidDocument Sid
        {
            get { return null; }
        }

        /// <summary>
        /// True once any watched parameter, or the table, has been reported changed. It stays true
        /// until ClearChanged or a successful Save resets the status.
        /// </summary>
        public bool HasChanged
        {
            get { return _changeStatus.HasChanges; }
        }

        public ParameterWriteScheduler ParameterWriteScheduler
        {
            get { return _parameterWriteScheduler; }
        }

        /// <summary>
        /// These three fixed values go together. Lock IO and save values are never offered, LockIO
        /// and SaveValues throw NotSupportedException, and IO is always reported as locked.
        /// </summary>
        public bool SupportsLockIO
        {
            get { return false; }
        }

        public bool SupportsSaveValues
        {
            get { return false; }
        }

        public bool IsIOLocked
        {
            get { return true; }
        }

        /// <summary>
        /// Forgets recorded changes without saving; the file on disk is untouched.
        /// </summary>
        public void ClearChanged()
        {
            _changeStatus.Reset();
        }

        /// <summary>
        /// Handlers are attached to the change status object. They are raised by whatever reports a
        /// change there, including the parameters it listens to.
        /// </summary>
        public event ChangeStatusEventHandler Changed
        {
            add { _changeStatus.StatusChanged += value; }
            remove { _changeStatus.StatusChanged -= value; }
        }

        #endregion Properties

        #region Static Members

        /// <summary>
        /// Extension for settings files. Nothing in this class applies it to FilePath.
        /// </summary>
        public const string SettingsFileExt = ".wset";
        /// <summary>
        /// Every version from 6 to 27 is accepted. CurrentFileFormatVersion is a constant, so using
        /// it here before its declaration is resolved at compile time.
        /// </summary>
        private static int[] _supportedVersions = { 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, CurrentFileFormatVersion };
        /// <summary>
        /// Save always writes this version. Versions above 24 are read with SettingsJsonSerializer
        /// and older ones with BinaryFormatter, so each value from 25 upward takes the JSON path.
        /// </summary>
        public const int CurrentFileFormatVersion = 27;

        /// <summary>
        /// Linear search of the list. Example: 5 gives index -1 and false; 27 gives index 21 and
        /// true.
        /// </summary>
        public static bool IsSupportedVersion(int formatVersion)
        {
            return Array.IndexOf(_supportedVersions, formatVersion) > -1;
        }

        #endregion Static Members

        #region Settings Management

        // Collection to hold the SettingParam objects.
        private Hashtable _settingParams;

        /// <summary>
        /// Creates the table only when it is missing, so every add path can call this without
        /// losing existing entries. The table is non-generic. Its indexer returns null for an
        /// absent key instead of throwing, which the lookups below combine with 'as' to treat
        /// missing and wrong-type entries alike. Add, however, throws ArgumentException when the
        /// key already exists.
        /// </summary>
        private void CreateSettingsCollection()
        {
            if (_settingParams == null)
                _settingParams = new Hashtable();
        }

        /// <summary>
        /// Add a Setting (SettingParam) to the Settings Collection.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            // Uses the descriptor's initial value. For a non-derived descriptor whose name is
            // already present, the existing parameter is returned unchanged.
            return AddSetting(descriptor, descriptor.InitialValue, sidDocument);
        }

        /// <summary>
        /// Search the list of added derived settings for an existing Bitfield parameter. If none are found, a Derived Parameter is created based on the provided descriptor and added to the Settings File.
        /// Bitfield parameters are only created as necessary to ensure setting file compatibility across SID Documents where the DataType for the base parameter does not match.
        /// </summary>
        /// <param name="derivedDescriptor"></param>
        /// <returns></returns>
        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
        {
            // Keyed by the descriptor's name. Bit fields are bound to the base already in this
            // table, computed parameters are built with a null value, and anything else is built
            // through CreateStructureFieldParameter, including the base descriptors passed in for
            // bit fields inside structures. Registration goes through
            // AddSetting(IParameterDescriptor, IParameter), which ignores a null result.
            CreateSettingsCollection();
            var existingParameter = (IParameter)_settingParams[derivedDescriptor.Name];

            if (existingParameter == null)
            {
                if (derivedDescriptor.IsBitField)
                {
                    // If the base is missing, the indexer yields null and the cast passes null on
                    // to CreateBitFieldParameter. A base of another type makes the cast throw
                    // InvalidCastException.
                    existingParameter = ParameterBuilder.CreateBitFieldParameter(derivedDescriptor, (INumericParameter)_settingParams[derivedDescriptor.BitFieldBaseParameterName]);
                }
                else if (derivedDescriptor.IsComputed)
                {
                    existingParameter = ParameterBuilder.CreateSettingParameter(derivedDescriptor, this, null);
                }
                else
                {
                    existingParameter = ParameterBuilder.CreateStructureFieldParameter(derivedDescriptor, this);
                }
                AddSetting(derivedDescriptor, existingParameter);
            }

            return existingParameter;
        }

        /// <summary>
        /// Add a Setting (IParameter) to the Settings Collection. The value is set to the provided IParameter value.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument)
        {
            //Note: bitfields are considered base (not derived) parameters by the descriptor, but draw their base parameter from the settings file to add compatibility across sids
            if (descriptor.IsDerived)
                return AddDerivedSetting(descriptor, value, sidDocument);
            // Non-derived descriptors go to BuildSetting, which ignores the value when the name is
            // already present.
            return BuildSetting(descriptor, value);
        }

        /// <summary>
        /// Add a Derived Parameter (IParameter) to the Setting Collection. The derived parameter does not rely on a sid parameter descriptor or sid document.
        /// Bit field parameters are supported across different sids, so if a base parameter associated with a bit field is not found in the settings file,
        /// The derived parameter is populated with the value provided by value. The description corresponding to the bit field setting may not match the target sid.
        /// </summary>
        /// <param name="derivedDescriptor"></param>
        /// <param name="value"></param>
        /// <param name="sidDocument"></param>
        /// <returns></returns>
        private IParameter AddDerivedSetting(ParameterDescriptor derivedDescriptor, TextValue value, ISidDocument sidDocument)
        {
            // A non-computed derived setting needs its base already in this table; otherwise this
            // method throws. The new parameter is added with Hashtable.Add, so its own name must
            // not be present yet.
            CreateSettingsCollection();

            // Computed settings can bring their base with them, so they take a separate route.
            if (derivedDescriptor.IsComputed)
                return AddComputedSetting(derivedDescriptor, value, sidDocument);

            var baseParameterDescriptor = _settingParams[GetBaseParameterName(derivedDescriptor)] as IParameter;
            if (baseParameterDescriptor == null)
                throw new Exception(String.Format("Cannot add setting: Base parameter for parameter {0} not found in settings file.", derivedDescriptor.Name));

            IParameter setting = null;

            // Bit fields are bound to the base found above. Other derived descriptors become
            // structure field parameters that are given this file as their document.
            if (derivedDescriptor.IsBitField)
            {
                setting = ParameterBuilder.CreateBitFieldParameter(derivedDescriptor, (INumericParameter)baseParameterDescriptor);
            }
            else
            {
                setting = ParameterBuilder.CreateStructureFieldParameter(derivedDescriptor, this);
            }

            _settingParams.Add(derivedDescriptor.Name, setting);

            if (SettingAdded != null)
                SettingAdded(setting);
            return setting;
        }

        /// <summary>
        /// Add a Computed Parameter (IParameter) to the Setting Collection. The Computed parameter relies on the ParameterDocument to verify the base sid meets the criteria for a computed setting to be added.
        /// The computed parameter base parameter must be added before the computed parameter can be added.
        /// </summary>
        /// <param name="derivedDescriptor"></param>
        /// <param name="value"></param>
        /// <param name="sidDocument"></param>
        /// <returns></returns>
        private IParameter AddComputedSetting(ParameterDescriptor derivedDescriptor, TextValue value, ISidDocument sidDocument)
        {
            // Builds a computed setting and creates its base first when needed. If the base is
            // already here, the derived setting is simply built. Otherwise the base descriptor is
            // sought among the SID document's parameter descriptors. With no document, or no
            // match, a trace line is written and null is returned, and nothing is added.
            CreateSettingsCollection();

            if (_settingParams[GetBaseParameterName(derivedDescriptor)] != null)
                return BuildSetting(derivedDescriptor, value);

            var baseDescriptor = GetBaseParameterDescriptor(derivedDescriptor, sidDocument == null ? null : sidDocument.ParameterDescriptors.Values.Cast<ParameterDescriptor>());
            if (baseDescriptor == null)
            {
                Trace.WriteLine(String.Format("Base parameter for parameter {0} not found in parameter document.", derivedDescriptor.Name));
                return null;
            }

            // A numeric value is turned into the base value by InverseEvaluate on the expression,
            // using the base's data type and the invariant culture. A non-numeric value is passed
            // to the base unchanged.
            var computedValue = value.IsNumeric ? derivedDescriptor.ExpressionDescriptor.InverseEvaluate(value, CultureInfo.InvariantCulture, baseDescriptor.DataTypeDescriptor) : value;
            // If the base cannot be built, the derived setting is not built either.
            if (BuildSetting(baseDescriptor, computedValue) == null)
                return null;

            // The derived setting receives the value as given, not the computed base value.
            return BuildSetting(derivedDescriptor, value);
        }

        /// <summary>
        /// Creates a new IParameter based on the provided descriptor and value. Some values cannot be directly parses from a string value (IE StructureParameterDescriptor). Use ParameterBuilder.CreateParameter where necessary.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected IParameter BuildSetting(ParameterDescriptor descriptor, TextValue value)
        {
            // Returns the existing entry unchanged when the name is present, so the value only
            // matters for a new setting. A null result from CreateSettingParameter is returned as
            // null and nothing is added; AddComputedSetting checks for this.
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as IParameter;
            if (setting == null)
            {
                setting = ParameterBuilder.CreateSettingParameter(descriptor, this, value);
                AddSetting(descriptor, setting);
            }
            return setting;
        }

        /// <summary>
        /// Common registration: watch for changes, store under the descriptor's name (not the
        /// parameter's), raise SettingAdded, and report the table as changed. A null parameter is
        /// silently ignored. A name already in the table makes Hashtable.Add throw.
        /// </summary>
        private void AddSetting(IParameterDescriptor descriptor, IParameter param)
        {
            if (param != null)
            {
                _changeStatus.ListenForChanges(param);
                _settingParams.Add(descriptor.Name, param);

                if (SettingAdded != null)
                    SettingAdded(param);

                _changeStatus.ItemChanged(_settingParams);
            }
        }

        /// <summary>
        /// Add a Setting IParameter to the Settings Collection.
        /// The value is set to the provided outputValue, and the indexValues provided.
        /// </summary>
        /// <param name="descriptor"></param>
        public IParameter AddSetting(LookupTableDescriptor descriptor)
        {
            // Creates the table from the descriptor's defaults. If any index array descriptor has
            // no initial value, null is returned and nothing is added. An existing entry of this
            // name is returned only if it is a LookupTableParameter.
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as LookupTableParameter;
            if (setting == null)
            {
                foreach (ParameterDescriptor pd in descriptor.IndexArrayDescriptors)
                {
                    if (pd.InitialValue == null)
                        return null;
                }
                setting = ParameterBuilder.CreateLookupTableParameter(descriptor, this);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(setting.Name, setting);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Same as the default-value overload, but fills the table from the given output and index
        /// values and skips the initial-value check. AddLookupTablesFrom supplies the index values
        /// in the source table's index array order.
        /// </summary>
        public IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as LookupTableParameter;
            if (setting == null)
            {
                setting = ParameterBuilder.CreateLookupTableParameter(descriptor, this, outputValue, indexValues);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(setting.Name, setting);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Returns null and adds nothing when the descriptor has no initial value. Otherwise builds
        /// the parameter around a value cache seeded from the descriptor and the shared write
        /// scheduler.
        /// </summary>
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as ILogicManagerParameter;
            if (setting == null)
            {
                if (descriptor.InitialValue == null)
                    return null;
                setting = new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(descriptor.Name, setting);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Seeds the value cache with the given value and has no initial-value check.
        /// </summary>
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue value)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as ILogicManagerParameter;
            if (setting == null)
            {
                setting = new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor, value), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(descriptor.Name, setting);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Adds only the structure itself. No field parameters are created, unlike the overloads
        /// that take a SID document.
        /// </summary>
        public IParameter AddSetting(StructureParameterDescriptor descriptor)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as StructureParameter;
            if (setting == null)
            {
                if (descriptor.InitialValue == null)
                    return null;
                setting = new StructureParameter(new StructureParameterValueCache(descriptor), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(descriptor.Name, setting);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Adds the structure and then its field parameters before SettingAdded is raised, so
        /// handlers see the fields already present. Returns null without adding anything when the
        /// descriptor has no initial value.
        /// </summary>
        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as StructureParameter;
            if (setting == null)
            {
                if (descriptor.InitialValue == null)
                    return null;
                setting = new StructureParameter(new StructureParameterValueCache(descriptor), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(descriptor.Name, setting);
                AddStructureFieldParameters(setting, sidDocument);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Like the previous overload, but seeded with the given value and without the
        /// initial-value check.
        /// </summary>
        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value)
        {
            CreateSettingsCollection();
            var setting = _settingParams[descriptor.Name] as StructureParameter;
            if (setting == null)
            {
                setting = new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(setting);
                _settingParams.Add(descriptor.Name, setting);
                AddStructureFieldParameters(setting, sidDocument);
                if (SettingAdded != null)
                    SettingAdded(setting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return setting;
        }

        /// <summary>
        /// Seeds the structure with the given value and adds no field parameters.
        /// </summary>
        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value)
        {
            CreateSettingsCollection();
            var structureSetting = _settingParams[descriptor.Name] as StructureParameter;
            if (structureSetting == null)
            {
                structureSetting = new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor, _parameterWriteScheduler);
                _changeStatus.ListenForChanges(structureSetting);
                _settingParams.Add(descriptor.Name, structureSetting);
                if (SettingAdded != null)
                    SettingAdded(structureSetting);
                _changeStatus.ItemChanged(_settingParams);
            }
            return structureSetting;
        }

        /// <summary>
        /// For each field, a bit field first gets its base added, looked up by name in the SID
        /// document's parameter descriptors, and then the field itself is added. The SID document
        /// must therefore be non-null whenever any field is a bit field. Fields already present are
        /// returned rather than duplicated.
        /// </summary>
        private void AddStructureFieldParameters(StructureParameter parameter, ISidDocument sidDocument)
        {
            foreach (var fieldDescriptor in parameter.Descriptor.FieldParameterDescriptors)
            {
                if (fieldDescriptor.IsBitField)
                {
                    var bitFieldBaseName = GetBaseParameterName(fieldDescriptor);
                    if (!SettingExists(bitFieldBaseName))
                    {
                        AddDerivedSettingWithExistingBaseParameter(sidDocument.ParameterDescriptors[bitFieldBaseName] as ParameterDescriptor);
                    }
                }
                AddDerivedSettingWithExistingBaseParameter(fieldDescriptor);
            }
        }

        /// <summary>
        /// Removes a setting together with everything that depends on it: parameters derived from
        /// it and, for a structure, its field parameters and the bases of its bit-field fields.
        /// Each recursive call returns at once when its name is already gone, so a name reached
        /// twice is removed only once. The entry itself is removed last; SettingRemoved is then
        /// raised and the table reported changed.
        /// </summary>
        public void RemoveSetting(ParameterName name)
        {
            if (!_settingParams.Contains(name))
                return;

            var param = (IParameter)_settingParams[name];
            _changeStatus.StopListeningForChanges(param);

            // Remove derived parameters too
            var derivedParameters = GetDerivedParameters(param);
            // GetDerivedParameters scans the whole table and compares bases by reference, so each
            // removal costs a pass over every setting.
            foreach (IParameter derivedParameter in derivedParameters)
            {
                RemoveSetting(derivedParameter.Name);
            }

            // Remove the structure field parameters as well
            var structure = param as StructureParameter;
            if (structure != null)
            {
                foreach (var fieldDescriptor in structure.Descriptor.FieldParameterDescriptors)
                {
                    // Field names not in the table are ignored by the guard at the top of the
                    // recursive call.
                    RemoveSetting(fieldDescriptor.Name);
                    if (fieldDescriptor.IsBitField)
                    {
                        RemoveSetting(fieldDescriptor.BitFieldBaseParameterName);
                    }
                }
            }

            _settingParams.Remove(name);
            if (SettingRemoved != null)
                SettingRemoved(param);
            _changeStatus.ItemChanged(_settingParams);
        }

        #endregion Settings Collection

        #region Events

        /// <summary>
        /// Raised after an entry is stored by most add paths. The partial-settings constructor and
        /// AddSetting(SettingsFile, IParameter) store entries without raising it.
        /// </summary>
        public event Action<IParameter> SettingAdded;
        /// <summary>
        /// Raised once per removed entry, including each dependant removed by the recursion, after
        /// the entry has left the table.
        /// </summary>
        public event Action<IParameter> SettingRemoved;

        #endregion Events

        #region IParameterDocument Implementation

        /// <summary>
        /// Accepts any device name.
        /// </summary>
        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            return true;
        }

        /// <summary>
        /// An unknown name yields an empty array rather than null.
        /// </summary>
        public string[] SearchValue(Regex regex, ParameterName parameterName)
        {
            var param = GetIParameter(parameterName);
            return param == null ? new string[0] : param.GetMatchingValues(regex);
        }

        /// <summary>
        /// Null when the name is absent or the entry is not a basic parameter.
        /// </summary>
        public IBasicParameter Parameter(ParameterName paramName)
        {
            return _settingParams[paramName] as IBasicParameter;
        }

        /// <summary>
        /// Adds the setting from the descriptor's initial value if it is missing, so a lookup can
        /// grow the table and report a change. The result is then read back by name, which gives
        /// null when the stored entry is not basic.
        /// </summary>
        public IBasicParameter Parameter(ParameterDescriptor paramDesc)
        {
            var param = AddSetting(paramDesc, (ISidDocument)null);
            return Parameter(param.Name);
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            return null;
        }

        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            return null;
        }

        /// <summary>
        /// Returns any kind of entry, or null when the name is absent.
        /// </summary>
        public IParameter GetIParameter(ParameterName paramName)
        {
            return _settingParams[paramName] as IParameter;
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return null;
        }

        /// <summary>
        /// Requires the exact LookupTableParameter type. An entry of a derived type gives null
        /// here, unlike the 'as' lookups elsewhere.
        /// </summary>
        public LookupTableParameter GetTableParameter(Sid.Descriptors.ParameterName tableName)
        {
            var param = _settingParams[tableName];
            if (param == null || param.GetType() != typeof(LookupTableParameter))
                return null;
            return (LookupTableParameter)param;
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            return null;
        }

        /// <summary>
        /// This lookup and the next return null both for absent names and for entries of another
        /// type.
        /// </summary>
        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return _settingParams[name] as ILogicManagerParameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            return _settingParams[name] as StructureParameter;
        }

        /// <summary>
        /// Always null, as are the event status and function lookups.
        /// </summary>
        public DataAccess.BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            return null;
        }

        /// <summary>
        /// Both device-settings accessors throw instead of returning a value.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        // Searches for the array in any lookup table
        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            // A top-level array entry is returned first. Only when none exists are the arrays
            // inside lookup tables searched.
            var iParam = GetIParameter(arrayName);
            if (iParam != null && iParam is IArrayParameter)
                return (IArrayParameter)iParam;

            // Lookup tables are visited in the table's enumeration order. If two tables contain an
            // array of the same name, which one is returned depends on that order.
            foreach (var param in _settingParams.Values)
            {
                if (param is LookupTableParameter)
                {
                    var array = ((LookupTableParameter)param).Value.GetArray(arrayName);
                    if (array != null)
                        return array;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns display names in the table's unspecified order, building a fresh array on every
        /// call.
        /// </summary>
        public ICollection<string> GetParameterNames()
        {
            var keys = new ParameterName[_settingParams.Count];
            _settingParams.Keys.CopyTo(keys, 0);
            return keys.Select(name => name.DisplayName).ToArray();
        }

        /// <summary>
        /// The writer receives every entry, including hidden, base and field parameters, in the
        /// table's enumeration order.
        /// </summary>
        public DataAccess.ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            var parameters = new List<IParameter>();
            foreach (var param in _settingParams.Values)
            {
                parameters.Add(param as IParameter);
            }
            return new DataAccess.ParameterWriter(parameters, targetParameterDocument, writeFinished, writeFailed);
        }

        /// <summary>
        /// Names are used as given; no context is applied.
        /// </summary>
        public ParameterName PutInContext(ParameterName paramName)
        {
            return paramName;
        }

        #endregion IParameterDocument Implementation

        #region Compatibility Methods

        /// <summary>
        /// Overwrites the destination from index 0 with all of the source's elements, passing no
        /// completion or failure callbacks.
        /// </summary>
        private void CopyArrayValuesFrom(IArrayParameter source, IArrayParameter destination)
        {
            destination.WriteValues(0, source.TextValue.Elements, null, null);
        }

        /// <summary>
        /// One-way test: every reportable setting in this file must exist in the other file, while
        /// extra settings in the other file do not matter. Base parameters, structure fields and
        /// bit fields based on structure fields are not checked.
        /// </summary>
        public bool IsCompatibleWith(SettingsFile otherFile)
        {
            return GetSettingsMissingFrom(otherFile).Count() == 0;
        }

        /// <summary>
        /// Names of the settings that GetParameterValueDifferences returns.
        /// </summary>
        public IEnumerable<ParameterName> GetParameterValueDifferenceNames(SettingsFile otherSettingsFile)
        {
            return GetParameterValueDifferences(otherSettingsFile).Select(param => param.Name);
        }

        /// <summary>
        /// Lists settings of this file whose value differs from the same-named setting in the other
        /// file. Settings missing from the other file are left out here; GetSettingsMissingFrom
        /// reports them. The query is lazy, so it reflects both files as they are when it is
        /// enumerated.
        /// </summary>
        public IEnumerable<IParameter> GetParameterValueDifferences(SettingsFile otherSettingsFile)
        {
            return from IParameter param in  _settingParams.Values 
                   where IncludeInValueDifferences(param)
                   let otherParameter = otherSettingsFile.GetIParameter(param.Name)
                   where otherParameter != null && !param.HasSameValueAs(otherParameter)
                   select param;
        }

        /// <summary>
        /// Uses the same filter as the comparison above, but compares each setting with its own
        /// initial value, and materializes the result immediately.
        /// </summary>
        public List<IParameter> GetDifferencesFromDefaults()
        {
            return (from IParameter param in _settingParams.Values
                       where IncludeInValueDifferences(param)
                       where param.IsDifferentFromInitialValue
                       select param).ToList();
        }

        /// <summary>
        /// Leaves out structure field parameters, any parameter that is the base of another, and
        /// bit fields whose base is a structure field parameter. IsBaseParameter scans the whole
        /// table on each call, so filtering the full table costs one pass per setting.
        /// </summary>
        private bool IncludeInValueDifferences(IParameter param)
        {
            if (param is StructureFieldParameter || IsBaseParameter(param))
                return false;

            var basicParameter = param as IBasicParameter;
            return (basicParameter == null || !basicParameter.Descriptor.IsBitField || GetIParameter(basicParameter.Descriptor.BitFieldBaseParameterName) as StructureFieldParameter == null);
        }

        /// <summary>
        /// Compares settings with another file, returning the list of settings contained in this file that could not have their values updated.
        /// </summary>
        /// <param name="otherSettingsFile"></param>
        /// <returns>An IEnumerable of ParameterNames that cannot have their values updated by a call to WriteValueFrom.</returns>
        public IEnumerable<ParameterName> GetSettingsMissingFrom(SettingsFile otherSettingsFile)
        {
            // The filter uses this file's setting kinds. A setting counts as missing when the
            // other file has no entry of that name, whatever that entry's type would be.
            return from IParameter param in _settingParams.Values
                   where IsNotBaseOrStructureFieldParameter(param, this)
                   where otherSettingsFile.GetIParameter(param.Name) == null
                   select param.Name;
        }

        /// <summary>
        /// Same test as IncludeInValueDifferences, except that the bit field's base is looked up in
        /// settingsFile. IsBaseParameter still checks this file's table, whichever file is passed.
        /// </summary>
        public bool IsNotBaseOrStructureFieldParameter(IParameter param, SettingsFile settingsFile)
        {
            if ((param is StructureFieldParameter) || IsBaseParameter(param))
                return false;
            var basicParameter = param as IBasicParameter;
            return (basicParameter == null || !basicParameter.Descriptor.IsBitField || settingsFile.GetIParameter(basicParameter.Descriptor.BitFieldBaseParameterName) as StructureFieldParameter == null);
        }
        #endregion Compatibility Methods

        #region Export

        /// <summary>
        /// The header is rendered with only the file name part of FilePath plus the caller's extra
        /// text.
        /// </summary>
        public void ExportHeader(IExportFormatter formatter, string additionalText)
        {
            _header.RenderHeader(Path.GetFileName(FilePath), formatter, additionalText);
        }

        /// <summary>
        /// Exports the visible settings sorted by key, then closes the formatter.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat)
        {
            // SortedList orders keys by their default comparison, so the export order follows
            // ParameterName's own comparison rather than the culture-aware StringSortComparer used
            // by SortedSettings.
            var parameters = new SortedList(_settingParams.Count);
            foreach (DictionaryEntry setting in _settingParams)
            {
                if (!((IParameter)setting.Value).IsHidden)
                    parameters.Add(setting.Key, setting.Value);
            }

            // Example: 57 visible settings give the extra text "57 Total Settings". Hidden
            // settings are not counted.
            ExportHeader(formatter, parameters.Count + " Total Settings");

            foreach (IParameter param in parameters.Values)
            {
                // Values are formatted in the current culture with the caller's number format.
                param.Export(formatter, numberFormat, CultureInfo.CurrentCulture);
            }

            formatter.Close();
        }

        #endregion Export

        #region Save/Read

        /// <summary>
        /// Neither lock IO nor save values is supported, matching SupportsLockIO and
        /// SupportsSaveValues.
        /// </summary>
        public void LockIO(Action<SessionRequestResult> lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            throw new NotSupportedException();
        }

        public void SaveValues(Action<SessionRequestResult> saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues, Action<string, Action> confirmSaveValues, Action<string> saveValuesDisabled)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes the current file format. A FormattedStream of type Settings carrying the current
        /// version wraps the file, and the header and settings are serialized through a GZipStream.
        /// Every failure is reported through saveFailed instead of being thrown.
        /// </summary>
        public void Save(Action saveFinished, Action<string> saveFailed)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the previous contents are gone as
                // soon as this succeeds. If it fails, for example with a null path or a missing
                // directory, the outermost handler only reports the error.
                var fileStream = new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.None);

                FormattedStream formattedStream = null;
                try
                {
                    var gzipStream = new GZipStream(fileStream, CompressionMode.Compress);
                    formattedStream = new FormattedStream(fileStream, gzipStream, FormattedStream.FormatTypes.Settings, (ushort)CurrentFileFormatVersion);

                    try
                    {
                        // The formatted stream is closed before the version and change status are
                        // updated, so a failure while closing also counts as a failed save.
                        _serializer.Serialize(_header, _settingParams, gzipStream, CurrentFileFormatVersion);
                        formattedStream.Close();
                        // After a successful save the in-memory version matches the file, and
                        // recorded changes are cleared before saveFinished runs.
                        _version = CurrentFileFormatVersion;
                        _changeStatus.Reset();
                        if (saveFinished != null)
                            saveFinished();
                    }
                    catch (Exception ex)
                    {
                        // On a serialization failure the partly written file is emptied, closed
                        // and deleted, so a failed save leaves no file at the path.
                        formattedStream.SetLength(0);
                        formattedStream.Close();
                        File.Delete(_filePath);

                        IndicateSaveFailure(ex, saveFailed);
                    }
                }
                catch (Exception ex)
                {
                    (formattedStream ?? (Stream)fileStream).Close();
                    // On a failure while building the streams, whichever wrapper exists is closed
                    // and the file is removed.
                    File.Delete(_filePath);
                    IndicateSaveFailure(ex, saveFailed);
                }
            }
            catch (Exception ex)
            {
                IndicateSaveFailure(ex, saveFailed);
            }
        }

        /// <summary>
        /// A null callback means the failure is dropped silently.
        /// </summary>
        private static void IndicateSaveFailure(Exception e, Action<string> saveFailed)
        {
            if (saveFailed != null)
                saveFailed(e.Message);
        }

        public void CancelSave()
        {
            // nothing to do
        }

        /// <summary>
        /// Copies the specification, identifier, description and two compatibility flags from the
        /// SID document into the header. These setters do not report a change, and no other header
        /// field is touched.
        /// </summary>
        public void AssociateWith(ISidDocument sidDocument)
        {
            SidSpecification = sidDocument.Specification;
            SidIdentifier = sidDocument.Identifier;
            ApplicationDescription = sidDocument.ApplicationDescription;
            StrictSpecificationCompatibility = sidDocument.StrictSpecificationCompatibility;
            PartialSettingsCreationAllowed = sidDocument.AllowPartialSettingsCreation;
        }

        /// <summary>
        /// Exact, case-sensitive string match. The getter may first load the header from the file.
        /// </summary>
        public bool IsCompatibleWith(ISidDocument sidDocument)
        {
            return SidSpecification.Equals(sidDocument.Specification);
        }

        /// <summary>
        /// Loads the header by opening the file through CreateStream, which parses and stores the
        /// header and version as a side effect, then closes the stream at once. With no path
        /// nothing is read. Read errors propagate to the caller.
        /// </summary>
        public virtual void ReadHeader()
        {
            Stream stream = null;
            try
            {
                stream = CreateStream();
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Opens the file, checks its type and version, reads the header into _header, and returns
        /// a stream positioned after the header. The file is opened with FileShare.None, so opening
        /// fails while any other handle has it open.
        /// </summary>
        private Stream CreateStream()
        {


            if (_filePath == null)
            {
                return null;
            }
            else
            {
                var fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                FormattedStream formattedStream;
                try
                {
                    formattedStream = new FormattedStream(fileStream);
                    try
                    {
                        // Both checks throw FormatException. The handlers below close the streams,
                        // trace the message and rethrow.
                        if (formattedStream.FormatType != FormattedStream.FormatTypes.Settings)
                            throw new FormatException("Unsupported file type.");
                        if (!IsSupportedVersion(formattedStream.Version))
                            throw new FormatException("Unsupported file version: " + formattedStream.Version + ".");

                        _version = formattedStream.Version;

                        // Example: version 25 or later is gzip-compressed and its header is read
                        // by the JSON serializer, and the decompressing stream is returned.
                        // Version 24 or earlier has an uncompressed BinaryFormatter header, and
                        // the formatted stream itself is returned.
                        if (formattedStream.Version > 24)
                        {
                            var gzipStream = new GZipStream(formattedStream, CompressionMode.Decompress);
                            _header = _serializer.DeserializeHeader(gzipStream);
                            return gzipStream;
                        }

                        //legacy deserialize
                        using (var serializationContext = new SettingsFileSerializationContext(_version))
                        {
                            var formatter = CreateFormatter(serializationContext);
                            // The binder resolves the type names stored in older files during
                            // deserialization.
                            formatter.Binder = new LegacySerializationBinder();
                            _header = (SettingsHeader)formatter.Deserialize(formattedStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The formatted stream is closed here and the file stream in the outer
                        // handler, so any failure after opening releases the file before the
                        // exception continues.
                        formattedStream.Close();
                        Trace.WriteLine(string.Format("Error reading settings file {0}: {1}", _filePath, ex.Message), typeof(SettingsFile).Name);
                        throw;
                    }
                }
                catch
                {
                    fileStream.Close();
                    throw;
                }

                //binary writer/reader need an open stream
                return formattedStream;
            }
        }

        /// <summary>
        /// Loads the settings only once: if the table already exists, including one built by a
        /// constructor, nothing is read. The work runs on a thread-pool task. The header is read
        /// first while still default, which also sets _version and so chooses the format path.
        /// </summary>
        public virtual async Task ReadAsync(ISidDocument sidDoc)
        {
            if (_settingParams != null)
                return;

            await Task.Run(() =>
            {
                Stream stream = null;
                SettingsFileSerializationContext serializationContext = null;
                if (_header.IsDefault)
                    ReadHeader();
                try
                {
                    if (_version > 24)
                    {
                        // The JSON path opens its own stream on the whole file and passes the
                        // serializer the version and the path as well.
                        stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                        // The context carries this file as the IParameterDocument for the
                        // parameters being deserialized, and is told when deserialization has
                        // finished.
                        serializationContext = CreateSettingsFileSerializationContext();
                        _settingParams = _serializer.DeserializeSettingsParams(_version, new StreamingContext(StreamingContextStates.File, serializationContext), stream, _filePath);
                        serializationContext.SignalDeserializationFinished();
                    }
                    else
                    {
                        // The legacy path reuses CreateStream, which reads the header again and
                        // leaves the stream at the settings table.
                        stream = CreateStream();

                        //legacy deserialize
                        serializationContext = CreateSettingsFileSerializationContext();
                        // Legacy data also gets the caller's SID document in the context, under
                        // the key ISidDocument.
                        serializationContext.StoreTemporary(sidDoc, null, "ISidDocument");

                        var formatter = CreateFormatter(serializationContext);
                        formatter.Binder = new LegacySerializationBinder();

                        _settingParams = (Hashtable)formatter.Deserialize(stream);
                        // Conversion must come before FixInvalidValues, which casts every entry to
                        // IParameter and reads lookup table arrays as parameters. Unconverted
                        // wrapper objects would fail those casts.
                        ConvertPreVersion15Settings();
                        FixInvalidValues();
                        
                        serializationContext.SignalDeserializationFinished();
                    }

                    // Watching starts after conversion and clean-up, so the Boolean rewrites in
                    // FixInvalidValues happen before any parameter is watched.
                    ListenForStatusChanges();
                }
                finally
                {
                    // Both the stream and the context are released whether loading succeeded or
                    // threw. An exception still reaches the awaiting caller.
                    if (stream != null)
                        stream.Close();
                    if (serializationContext != null)
                        serializationContext.Dispose();
                }
            });
        }

        /// <summary>
        /// Each load gets its own context, holding the version and this file under the key
        /// IParameterDocument.
        /// </summary>
        private SettingsFileSerializationContext CreateSettingsFileSerializationContext()
        {
            var serializationContext = new SettingsFileSerializationContext(_version);
            serializationContext.StoreTemporary(this, null, "IParameterDocument");
            return serializationContext;
        }

        /// <summary>
        /// Watches every parameter except lookup tables whose output array is not a multi-parameter
        /// array.
        /// </summary>
        private void ListenForStatusChanges()
        {
            foreach (var parameter in _settingParams.Values)
            {
                var param = parameter as IParameter;
                if (param != null && (!(param is LookupTableParameter) || ((LookupTableParameter)param).OutputArray.IsMultiParameterArray))
                    _changeStatus.ListenForChanges(param);
            }
        }

        //Deal with EnumParameter not being written correctly (index vs value) and changes from ClassConverter to StructureParameter in version 15
        private void ConvertPreVersion15Settings()
        {
            // Files of version 15 and later need no conversion.
            if (_version >= 15)
                return;

            // Keys are copied first because entries are replaced during the loop, and changing a
            // Hashtable invalidates an enumerator over its live keys.
            var keys = new ParameterName[_settingParams.Count];
            _settingParams.Keys.CopyTo(keys, 0);
            foreach (var key in keys)
            {
                // Wrapper entries are replaced by the parameter they hold. Lookup tables keep
                // their entry but get a new value built from the parameter inside each array
                // wrapper, which assumes every array in the table is such a wrapper.
                var converter = _settingParams[key] as ParameterClassConverter;
                if (converter != null)
                {
                    _settingParams[key] = converter.Parameter;
                    continue;
                }
                var lookupTableParam = _settingParams[key] as LookupTableParameter;
                if (lookupTableParam != null)
                {
                    var value = lookupTableParam.Value;
                    var converters = new IArrayParameter[value.Arrays.Length];
                    for (var i = 0; i < converters.Length; i++)
                    {
                        converters[i] = ((IArrayParameterClassConverter)value.Arrays[i]).Parameter;
                    }

                    lookupTableParam.Value = new LookupTableValue(converters);
                    continue;
                }
                var logicManagerParameter = _settingParams[key] as LogicManagerParameterClassConverter;
                if (logicManagerParameter != null)
                {
                    _settingParams[key] = logicManagerParameter.Parameter;
                }
            }
        }

        /// <summary>
        /// Cleans loaded legacy data. Lookup tables with any unvalued array are removed, and
        /// Boolean basic parameters are rewritten from their own text.
        /// </summary>
        private void FixInvalidValues()
        {
            var keysToRemove = new List<ParameterName>();

            foreach (IParameter param in _settingParams.Values)
            {
                if (param is LookupTableParameter)
                {
                    var lookupTableParam = param as LookupTableParameter;
                    foreach (var array in lookupTableParam.Value.Arrays)
                    {
                        if (!((IParameter)array).IsValued)
                        {
                            // One unvalued array is enough, and the break keeps the same table
                            // from being listed twice. Removal waits until after the loop because
                            // removing entries while enumerating the table's values is not
                            // allowed.
                            keysToRemove.Add(param.Name);
                            break;
                        }
                    }
                }

                var basicParam = param as BasicParameter;
                // Re-parsing the stored text through the Boolean data type and writing it back
                // stores the value in the form that the data type produces.
                if (basicParam != null && basicParam.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                    basicParam.WriteValue(basicParam.Descriptor.DataTypeDescriptor.CreateValue(basicParam.TextValue.AsString()), null, null);
            }

            foreach (ParameterName key in keysToRemove)
            {
                RemoveSetting(key);
            }
        }

        /// <summary>
        /// The context object travels inside the StreamingContext, where deserialized objects can
        /// reach it.
        /// </summary>
        private IFormatter CreateFormatter(object additionalContext)
        {
            return new BinaryFormatter(null,
                    new StreamingContext(StreamingContextStates.File, additionalContext));
        }
        #endregion Save/Read

        #region Enumeration

        /// <summary>
        /// Enumerates the Settings.
        /// </summary>
        /// <returns>IEnumerator object</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates values in the table's unspecified order. The LINQ queries over 'this' in
            // this class rely on this enumerator.
            return _settingParams.Values.GetEnumerator();
        }

        /// <summary>
        /// Settings IEnumerable, for use in ForEach loops, etc.
        /// </summary>
        public IEnumerable<IParameter> SortedSettings
        {
            get 
            {
                // Sorted by display name with the current culture's string sort, in which hyphens
                // and apostrophes count as symbols that sort before letters and digits; for
                // example, "a-b" comes before "aa". The order can differ between cultures and is
                // computed anew each time it is enumerated.
                return _settingParams.Values.Cast<IParameter>().OrderBy(parameter => parameter.Name.DisplayName, new StringSortComparer()); 
            }
        }

        private class StringSortComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, CompareOptions.StringSort);
            }
        }
        #endregion Enumeration

        #region ISettingsFile Implementation

        /// <summary>
        /// Lock IO is unsupported, so there is no confirmation message.
        /// </summary>
        public string LockIOConfirmationMessage
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// make partial settings complete by adding settings where possible or updating the is complete flag
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="sidDocument"></param>
        public void MakeComplete(IEnumerable<IParameterDescriptor> settings, ISidDocument sidDocument)
        {
            // When the header allows partial settings creation with settings, all given
            // descriptors are added with initial values and the file is marked complete, even if
            // some add steps set IsPartial along the way. Otherwise nothing is added and the flag
            // is recomputed from IncludesAllSettings.
            if (PartialSettingsCreationAllowed == PartialSettingsAllowed.AllowWithSettings)
            {
                AddSettingsWithInitialValues(settings, sidDocument);
                UpdatePartialFlag(false);
                return;
            }

            UpdatePartialFlag(!IncludesAllSettings(sidDocument));
        }

        /// <summary>
        /// Returns false at the first setting descriptor in the SID document that has no same-named
        /// entry. Arrays belonging to lookup tables are exempt because they live inside their
        /// table, and logic managers are required whether or not they are flagged as settings.
        /// </summary>
        public bool IncludesAllSettings(ISidDocument sidDocument)
        {
            foreach (ParameterDescriptor parameterDescriptor in sidDocument.ParameterDescriptors.Values)
            {
                if (parameterDescriptor.IsSetting && !_settingParams.ContainsKey(parameterDescriptor.Name))
                    return false;
            }
            foreach (ParameterDescriptor arrayDescriptor in sidDocument.ArrayDescriptors.Values)
            {
                // The lookup-table array list is rebuilt for each array descriptor; the result is
                // the same each time.
                var lookupTableArrays = LookupArrays(sidDocument);
                if (arrayDescriptor.IsSetting && !lookupTableArrays.Contains(arrayDescriptor) && !_settingParams.ContainsKey(arrayDescriptor.Name))
                    return false;
            }
            foreach (LookupTableDescriptor lookupTableDescriptor in sidDocument.LookupTableDescriptors.Values)
            {
                if (lookupTableDescriptor.IsSetting && !_settingParams.ContainsKey(lookupTableDescriptor.Name))
                    return false;
            }
            foreach (LogicManagerDescriptor logicManagerDescriptor in sidDocument.LogicManagerDescriptors.Values)
            {
                if (!_settingParams.ContainsKey(logicManagerDescriptor.Name))
                    return false;
            }
            foreach (StructureParameterDescriptor structureParameterDescriptor in sidDocument.StructureParameterDescriptors.Values)
            {
                if (structureParameterDescriptor.IsSetting && !_settingParams.ContainsKey(structureParameterDescriptor.Name))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Order: basic, array, lookup table, logic manager, then structure parameters. Each step
        /// takes only the descriptors of its own kind from settings.
        /// </summary>
        public void AddSettingsWithInitialValues(IEnumerable<IParameterDescriptor> settings, ISidDocument sidDocument)
        {
            AddBasicParametersWithInitialValues(settings, sidDocument);
            AddArrayParametersWithInitialValues(settings, sidDocument);
            AddLookupTableParametersWithInitialValues(settings);
            AddLogicManagerParametersWithInitialValues(settings);
            AddStructureParametersWithInitialValues(settings, sidDocument);
        }

        /// <summary>
        /// Sets the flag without reporting a change.
        /// </summary>
        public void UpdatePartialFlag(bool isPartial)
        {
            IsPartial = isPartial;
        }

        /// <summary>
        /// Dispatches on the entry's kind. An unknown name, a null name or an entry of another kind
        /// gives null.
        /// </summary>
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            if (toolParameterName == null)
                return null;
            if (_settingParams.Contains(toolParameterName.ParameterName))
            {
                var param = _settingParams[toolParameterName.ParameterName];

                if (param is IBasicOrArrayParameter)
                {
                    return (((IBasicOrArrayParameter)param).Descriptor);
                }
                if (param is LookupTableParameter)
                {
                    return ((LookupTableParameter)param).Descriptor;
                }
                if (param is LogicManagerParameter)
                {
                    return ((LogicManagerParameter)param).Descriptor;
                }
                if (param is StructureParameter)
                {
                    return ((StructureParameter)param).Descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each access, holding the descriptors of all basic, array, lookup
        /// table, logic manager and structure entries. Entries of other kinds contribute nothing.
        /// </summary>
        public IEnumerable<IParameterDescriptor> ParameterDescriptors
        {
            get
            {
                var list = new List<IParameterDescriptor>();
                foreach (var param in _settingParams.Values)
                {
                    var basicParam = param as IBasicOrArrayParameter;
                    if (basicParam != null)
                    {
                        list.Add(basicParam.Descriptor);
                    }
                    var lookupParam = param as LookupTableParameter;
                    if (lookupParam != null)
                    {
                        list.Add(lookupParam.Descriptor);
                    }
                    var logicManagerParam = param as LogicManagerParameter;
                    if (logicManagerParam != null)
                    {
                        list.Add(logicManagerParam.Descriptor);
                    }
                    var structureParam = param as StructureParameter;
                    if (structureParam != null)
                    {
                        list.Add(structureParam.Descriptor);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Attempts to get the BasicDescriptor for the parameter passed in
        /// </summary>
        /// <param name="toolParameterName"></param>
        /// <returns></returns>
        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            // A present name whose entry is not a basic or array parameter makes the cast throw
            // InvalidCastException, while an absent or null name gives null. The typed lookups
            // below follow the same rule for their own kinds.
            if ((toolParameterName == null) || !_settingParams.Contains(toolParameterName.ParameterName))
                return null;

            return (((IBasicOrArrayParameter)_settingParams[toolParameterName.ParameterName]).Descriptor);
        }

        /// <summary>
        /// Attempts to get the LookupTableDescriptor for the parameter passed in
        /// </summary>
        /// <param name="toolParameterName"></param>
        /// <returns></returns>
        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            if ((toolParameterName == null) || !_settingParams.Contains(toolParameterName.ParameterName))
                return null;

            return (((LookupTableParameter)_settingParams[toolParameterName.ParameterName]).Descriptor);
        }

        /// <summary>
        /// Attempts to get the BasicDescriptor of an array used for a lookup table from the name of the array.
        /// </summary>
        /// <param name="toolParameterName"></param>
        /// <returns></returns>
        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            // Only top-level entries are searched, so an array held inside a lookup table's value
            // is not found here, unlike in GetArrayParameter.
            if ((toolParameterName == null) || !_settingParams.Contains(toolParameterName.ParameterName))
                return null;

            return (((IBasicOrArrayParameter)_settingParams[toolParameterName.ParameterName]).Descriptor);
        }

        /// <summary>
        /// Always null; neither event status nor function descriptors are kept.
        /// </summary>
        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            if ((toolParameterName == null) || !_settingParams.Contains(toolParameterName.ParameterName))
                return null;

            return (((LogicManagerParameter)_settingParams[toolParameterName.ParameterName]).Descriptor);
        }

        public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
        {
            if ((toolParameterName == null) || !_settingParams.Contains(toolParameterName.ParameterName))
                return null;

            return (((StructureParameter)_settingParams[toolParameterName.ParameterName]).Descriptor);
        }

        /// <summary>
        /// Returns only the file name part; a null path gives null.
        /// </summary>
        public override string ToString()
        {
            return Path.GetFileName(_filePath);
        }

        #endregion ISettingsFile Implementation

        #region SettingsFile Adding

        /// <summary>
        /// Takes the non-array parameter descriptors and fills each one from the same-named
        /// descriptor in the SID document. A name the document lacks, or a null initial value, is
        /// therefore treated as a missing value.
        /// </summary>
        private void AddBasicParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings, ISidDocument sidDocument)
        {
            var basicParameters = missingSettings.Where(setting => (setting is ParameterDescriptor) && !(((ParameterDescriptor)setting).DataTypeDescriptor is ArrayDescriptor)).Cast<ParameterDescriptor>();
            AddBasicAndDerivedAndStructureParameters(basicParameters, sidDocument, null,
                parameterName =>
                {
                    var settingDescriptor = sidDocument.ParameterDescriptors[parameterName] as ParameterDescriptor;
                    return (settingDescriptor == null) ? null : settingDescriptor.InitialValue;
                });
        }

        /// <summary>
        /// Non-derived arrays that may not be created from default values are skipped and mark the
        /// file partial. The rest are added with their initial values.
        /// </summary>
        private void AddArrayParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings, ISidDocument sidDocument)
        {
            var arrayParameters = missingSettings.Where(setting => ((setting is ParameterDescriptor) && (((ParameterDescriptor)setting).DataTypeDescriptor is ArrayDescriptor))).Cast<ParameterDescriptor>();
            foreach (var descriptor in arrayParameters)
            {
                if (!descriptor.IsDerived && !descriptor.AllowSettingsCreationFromDefaultValues)
                {
                    IsPartial = true;
                    continue;
                }
                AddSetting(descriptor, sidDocument);
            }
        }

        /// <summary>
        /// Every lookup table descriptor is passed on. AddSetting itself skips tables whose index
        /// arrays lack initial values, without marking the file partial.
        /// </summary>
        private void AddLookupTableParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings)
        {
            var lookupTableParameters = missingSettings.Where(setting => setting is LookupTableDescriptor).Cast<LookupTableDescriptor>();
            foreach (var descriptor in lookupTableParameters)
            {
                AddSetting(descriptor);
            }
        }

        /// <summary>
        /// Logic managers without an initial value are skipped by AddSetting.
        /// </summary>
        private void AddLogicManagerParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings)
        {
            var logicManagerParameters = missingSettings.Where(setting => setting is LogicManagerDescriptor).Cast<LogicManagerDescriptor>();
            foreach (var descriptor in logicManagerParameters)
            {
                AddSetting(descriptor);
            }
        }

        /// <summary>
        /// Structures are added with their field parameters, using the SID document to find
        /// bit-field bases.
        /// </summary>
        private void AddStructureParametersWithInitialValues(IEnumerable<IParameterDescriptor> missingSettings, ISidDocument sidDocument)
        {
            var structureParameters = missingSettings.Where(setting => setting is StructureParameterDescriptor).Cast<StructureParameterDescriptor>();
            foreach (var descriptor in structureParameters)
            {
                AddSetting(descriptor, sidDocument);
            }
        }
        /// <summary>
        /// Keeps the descriptors in the selected groups and uses each one's initial value, looked
        /// up again in the SID document by name.
        /// </summary>
        private void AddBasicAndDerivedAndStructuresFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
        {
            var allowedDescriptors = from ParameterDescriptor descriptor in sidDocument.ParameterDescriptors.Values
                                     where ParameterInGroup(descriptor.Name, selectedGroups)
                                     select descriptor;
            AddBasicAndDerivedAndStructureParameters(allowedDescriptors, sidDocument, null,
                         parameterName => ((ParameterDescriptor)sidDocument.ParameterDescriptors[parameterName]).InitialValue);
        }

        /// <summary>
        /// Copies values from the source file into settings described by the target document. The
        /// specification check throws if the header's specification differs from the target's.
        /// </summary>
        private void AddBasicAndDerivedAndStructuresFrom(SettingsFile sourceSettings, ISidDocument targetSidDocument, SettingsFileDifference settingsFileDifferences)
        {
            if (!SidSpecification.Equals(targetSidDocument.Specification))
                throw new Exception("The sid document must have the same specification as the settings file.");

            // All target descriptors are used here; no group filter applies when copying from a
            // file.
            var parameterDescriptors = (from ParameterDescriptor descriptor in targetSidDocument.ParameterDescriptors.Values select descriptor);

            AddBasicAndDerivedAndStructureParameters(parameterDescriptors, targetSidDocument, settingsFileDifferences,
                                                     parameterName =>
                                                     {
                                                         // Only basic parameters of the source provide
                                                         // values. A structure or array under that name
                                                         // yields null and is treated as missing.
                                                         var setting = sourceSettings.Parameter(parameterName);
                                                         return (setting == null) ? null : setting.TextValue;
                                                     });

            // Extra source settings are basic parameters whose names the target lacks, excluding
            // bases and structure fields. Those whose descriptor is the base of another extra are
            // dropped as well, so only the top of each chain is reported.
            IEnumerable<IBasicParameter> extraSourceSettings = GetExtraSourceSettings<IBasicParameter, ParameterDescriptor>(sourceSettings, targetSidDocument.ParameterDescriptors, settingsFileDifferences);
            var extraNonBaseSourceSettingDescriptors = new HashSet<ParameterDescriptor>(GetNonBaseParameterDescriptors(extraSourceSettings.Select(setting => setting.Descriptor)));

            foreach (var setting in extraSourceSettings.Where(setting => extraNonBaseSourceSettingDescriptors.Contains(setting.Descriptor)))
            {
                AddExtraSourceValueDifference(setting.Descriptor, setting.TextValue, settingsFileDifferences);
            }

            // Source structures that the target document does not describe are reported the same
            // way.
            foreach (var setting in GetExtraSourceSettings<StructureParameter, StructureParameterDescriptor>(sourceSettings, targetSidDocument.StructureParameterDescriptors, settingsFileDifferences))
            {
                AddExtraSourceValueDifference(setting.Descriptor, setting.TextValue, settingsFileDifferences);
            }
        }

        /// <summary>
        /// Core of both build paths. Descriptors that are the base of another descriptor in the
        /// list are not handled directly; they are created through their dependants. Values come
        /// from getValue, and a null value means the setting is missing.
        /// </summary>
        private void AddBasicAndDerivedAndStructureParameters(IEnumerable<ParameterDescriptor> parameterDescriptors, ISidDocument targetSidDocument, SettingsFileDifference settingsFileDifferences, Func<ParameterName, TextValue> getValue)
        {
            // Example: given A, its bit fields A1 and A2, and C computed from D, the bases A and D
            // are removed from the loop, leaving A1, A2 and C. A is later built from A1 and A2 by
            // AddBitFields, and D by AddComputedSetting.
            var nonBaseParameterDescriptors = GetNonBaseParameterDescriptors(parameterDescriptors);
            // These dictionaries collect field and bit values per structure or bit vector, so each
            // base is built once from all its parts after the loop.
            var structureBaseDescriptorsWithFieldValues = new Dictionary<StructureParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>>();
            var bitFieldBaseDescriptorsWithFieldValues = new Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>>();
            var structureBitFieldBaseDescriptorsWithFieldValues = new Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>>();
            // Structures with at least one field that had no value. Each is reported once, after
            // the loop.
            var structureBaseDescriptorsWithoutMatchingTypeFields = new List<StructureParameterDescriptor>();

            foreach (var descriptor in nonBaseParameterDescriptors)
            {
                if (!descriptor.IsSetting)
                    continue;

                var sourceValue = getValue(descriptor.Name);
                if (sourceValue == null)
                {
                    // A computed setting whose own value is missing but whose base has one is
                    // rebuilt from the base value; only the base is added here.
                    if (descriptor.IsComputed)
                    {
                        var sourceBaseValue = getValue(GetBaseParameterName(descriptor));
                        if (sourceBaseValue != null)
                        {
                            AddSetting(GetBaseParameterDescriptor(descriptor, parameterDescriptors), sourceBaseValue, targetSidDocument);
                            continue;
                        }
                    }
                    // A structure field without a value flags its whole structure as missing
                    // fields.
                    if (descriptor is StructureFieldParameterDescriptor)
                    {
                        var structureBaseDescriptor = GetBaseStructureParameterDescriptor(descriptor, targetSidDocument);
                        if (!structureBaseDescriptorsWithoutMatchingTypeFields.Contains(structureBaseDescriptor))
                        {
                            structureBaseDescriptorsWithoutMatchingTypeFields.Add(structureBaseDescriptor);
                        }
                    }
                    else if (descriptor.IsBitField)
                    {
                        // Bit fields whose base is a structure field are skipped here without any
                        // report.
                        if (GetBaseBitFieldParameterDescriptor(descriptor, targetSidDocument) is StructureFieldParameterDescriptor)
                            continue;
                        AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, targetSidDocument);
                    }
                    else
                    {
                        AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, targetSidDocument);
                    }
                    continue;
                }

                // With a value present, the setting is either collected for later assembly
                // (structure fields and bit fields) or added at once; a failure while adding is
                // recorded as a data type difference and marks the file partial. WgTime
                // descriptors of any type other than Normal are dropped with a trace line, leaving
                // no setting, no difference and no partial flag.
                if (descriptor is StructureFieldParameterDescriptor)
                {
                    AssociateStructureFieldValueWithBaseDescriptor(targetSidDocument, descriptor, sourceValue, structureBaseDescriptorsWithFieldValues);
                }
                else if ((descriptor.DataTypeDescriptor is Obtanix.Sid.Descriptors.WgTimeDescriptor) && ((Obtanix.Sid.Descriptors.WgTimeDescriptor)descriptor.DataTypeDescriptor).Type != Obtanix.Sid.Descriptors.WgTimeDescriptor.WgTimeType.Normal)
                {
                    //no support for Timer parameters
                    Trace.WriteLine(string.Format("Setting {0} was discarded because Timer types are not supported.", descriptor.Name.DisplayName));
                }
                else if (descriptor.IsBitField)
                {
                    AssociateBitFieldValueWithBaseDescriptor(targetSidDocument, descriptor, sourceValue, bitFieldBaseDescriptorsWithFieldValues, structureBitFieldBaseDescriptorsWithFieldValues);
                }
                else
                {
                    try
                    {
                        AddSetting(descriptor, sourceValue, targetSidDocument);
                    }
                    catch (Exception ex)
                    {
                        AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
                    }
                }
            }
            // Structures are built before plain bit fields, and the bit-field bases inside
            // structures are built within AddStructures after their structure exists. Structures
            // flagged as missing fields are reported last, even if some of their fields had values
            // and the structure was built.
            AddStructures(settingsFileDifferences, structureBaseDescriptorsWithFieldValues, structureBitFieldBaseDescriptorsWithFieldValues);
            AddBitFields(settingsFileDifferences, bitFieldBaseDescriptorsWithFieldValues);
            foreach (var structureBaseDescriptorWithoutMatchingTypeFields in structureBaseDescriptorsWithoutMatchingTypeFields)
            {
                AddExtraTargetValueDifference(structureBaseDescriptorWithoutMatchingTypeFields, structureBaseDescriptorWithoutMatchingTypeFields.InitialValue, settingsFileDifferences, targetSidDocument);
            }
        }

        /// <summary>
        /// For each structure that received field values, the bit values of bit fields based on
        /// that structure's fields are merged into the same dictionary. The structure is then
        /// created from all of them, and a parameter is added for each of its fields. Any failure
        /// records a data type difference for the structure. Structure-field bit vectors and their
        /// bit fields are added afterwards by AddBitFields, once the structures they read from
        /// exist.
        /// </summary>
        private void AddStructures(SettingsFileDifference settingsFileDifferences,
            Dictionary<StructureParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBaseDescriptorsWithFieldValues, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBitFieldBaseDescriptorsWithFieldValues)
        {
            foreach (var structureBaseDescriptorAndFields in structureBaseDescriptorsWithFieldValues)
            {
                var structureBaseDescriptor = structureBaseDescriptorAndFields.Key;
                try
                {
                    foreach (var structureBitFieldBaseDescriptorAndBitFields in structureBitFieldBaseDescriptorsWithFieldValues)
                    {
                        // Matches a bit vector to this structure when the vector's structure field
                        // names this structure as its base.
                        if (((StructureFieldParameterDescriptor) structureBitFieldBaseDescriptorAndBitFields.Key).BaseParameterName.Equals(structureBaseDescriptor.Name))
                        {
                            foreach (var bitField in structureBitFieldBaseDescriptorAndBitFields.Value)
                            {
                                structureBaseDescriptorAndFields.Value.Add(bitField);
                            }
                        }
                    }
                    // The structure is created from the collected field values, including the
                    // merged bit values.
                    AddSetting(structureBaseDescriptor, (IParameter)ParameterBuilder.CreateStructureParameter(structureBaseDescriptor, structureBaseDescriptorAndFields.Value, _parameterWriteScheduler));
                    // Entries whose key is a structure field descriptor get a field parameter
                    // here; the rest are left for AddBitFields.
                    foreach (var fieldDescriptorAndValue in structureBaseDescriptorAndFields.Value.Where(descriptorFieldValuePair => descriptorFieldValuePair.Key is StructureFieldParameterDescriptor))
                    {
                        AddSetting(fieldDescriptorAndValue.Key, ParameterBuilder.CreateStructureFieldParameter(fieldDescriptorAndValue.Key, this));
                    }
                }
                catch (Exception ex)
                {
                    AddDataTypeDifference(structureBaseDescriptor, settingsFileDifferences, ex);
                }
            }
            AddBitFields(settingsFileDifferences, structureBitFieldBaseDescriptorsWithFieldValues);
        }

        /// <summary>
        /// Groups a structure field's value under its structure's descriptor, creating the group on
        /// first use.
        /// </summary>
        private void AssociateStructureFieldValueWithBaseDescriptor(ISidDocument targetSidDocument, ParameterDescriptor targetDescriptor, TextValue sourceValue, Dictionary<StructureParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBaseDescriptorsWithFieldValues)
        {
            var structureFieldTargetDescriptor = (StructureFieldParameterDescriptor)targetDescriptor;
            var structureBaseDescriptor = GetBaseStructureParameterDescriptor(targetDescriptor, targetSidDocument);
            if (!structureBaseDescriptorsWithFieldValues.ContainsKey(structureBaseDescriptor))
            {
                structureBaseDescriptorsWithFieldValues.Add(structureBaseDescriptor, new Dictionary<ParameterDescriptor, TextValue>());
            }
            structureBaseDescriptorsWithFieldValues[structureBaseDescriptor].Add(structureFieldTargetDescriptor, sourceValue);
        }

        /// <summary>
        /// Finds the structure a field belongs to by looking up the field's base name in the target
        /// document. A null base name gives null.
        /// </summary>
        private StructureParameterDescriptor GetBaseStructureParameterDescriptor(ParameterDescriptor targetDescriptor, ISidDocument targetSidDocument)
        {
            var targetBaseDescriptorName = GetBaseParameterName(targetDescriptor);
            if (targetBaseDescriptorName == null)
                return null;

            return targetSidDocument.StructureParameterDescriptors[targetBaseDescriptorName];
        }

        private void AddBitFields(SettingsFileDifference settingsFileDifferences, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> bitFieldBaseDescriptorsWithFieldValues)
        {
            //order of bitFieldBaseDescriptorsWithFieldValues is not guaranteed (but seems to be sorted by first bit field name). If the order changes, rely on WgValue.SetFromBitField validation to prevent bad behavior
            foreach (var bitFieldBaseDescriptorAndBitFields in bitFieldBaseDescriptorsWithFieldValues)
            {
                // For each base, a structure-field base becomes a structure field parameter that
                // reads from its structure. Any other base is built from the collected bit values
                // combined with its initial value by the bit-fields data type. Each bit field is
                // then bound to that vector. A failure records a data type difference for the
                // base, and bit fields added before the failure remain.
                try
                {
                    INumericParameter bitVector = null;
                    if (bitFieldBaseDescriptorAndBitFields.Key is StructureFieldParameterDescriptor)
                    {
                        bitVector = (INumericParameter)ParameterBuilder.CreateStructureFieldParameter(bitFieldBaseDescriptorAndBitFields.Key, this);
                        AddSetting(bitFieldBaseDescriptorAndBitFields.Key, bitVector);
                    }
                    else
                    {
                        // BuildSetting returns an existing entry unchanged, so if the base is
                        // already present the collected bit values are not applied to it.
                        bitVector = (INumericParameter)BuildSetting(bitFieldBaseDescriptorAndBitFields.Key,
                                                                    ((BitFieldsDescriptor)bitFieldBaseDescriptorAndBitFields.Key.DataTypeDescriptor).CreateValue(bitFieldBaseDescriptorAndBitFields.Value, bitFieldBaseDescriptorAndBitFields.Key.InitialValue));
                    }

                    foreach (var bitField in bitFieldBaseDescriptorAndBitFields.Value)
                    {
                        AddSetting(bitField.Key, ParameterBuilder.CreateBitFieldParameter(bitField.Key, bitVector));
                    }
                }
                catch (Exception ex)
                {
                    AddDataTypeDifference(bitFieldBaseDescriptorAndBitFields.Key, settingsFileDifferences, ex);
                }
            }
        }



        /// <summary>
        /// Sends the bit value to the structure dictionary when its base is a structure field, and
        /// to the plain dictionary otherwise, grouped by base descriptor.
        /// </summary>
        private void AssociateBitFieldValueWithBaseDescriptor(ISidDocument targetSidDocument, ParameterDescriptor targetDescriptor, TextValue sourceValue, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> bitFieldBaseDescriptorsWithFieldValues, Dictionary<ParameterDescriptor, IDictionary<ParameterDescriptor, TextValue>> structureBitFieldBaseDescriptorsWithFieldValues)
        {
            var bitFieldParameterTargetDescriptor = targetDescriptor;
            var bitFieldBaseParameterDescriptor = GetBaseBitFieldParameterDescriptor(bitFieldParameterTargetDescriptor, targetSidDocument);

            var dictionary = (bitFieldBaseParameterDescriptor is StructureFieldParameterDescriptor) ? structureBitFieldBaseDescriptorsWithFieldValues : bitFieldBaseDescriptorsWithFieldValues;

            if (!dictionary.ContainsKey(bitFieldBaseParameterDescriptor))
            {
                dictionary.Add(bitFieldBaseParameterDescriptor, new Dictionary<ParameterDescriptor, TextValue>());
            }
            dictionary[bitFieldBaseParameterDescriptor].Add(targetDescriptor, sourceValue);
        }

        /// <summary>
        /// Looks up the bit field's base by name among the target's parameter descriptors. A null
        /// name, or an entry that is not a ParameterDescriptor, gives null.
        /// </summary>
        private ParameterDescriptor GetBaseBitFieldParameterDescriptor(ParameterDescriptor targetDescriptor, ISidDocument targetSidDocument)
        {
            var targetBaseDescriptorName = GetBaseParameterName(targetDescriptor);
            if (targetBaseDescriptorName == null)
                return null;

            return targetSidDocument.ParameterDescriptors[targetBaseDescriptorName] as ParameterDescriptor;
        }

        /// <summary>
        /// Collects the base name of every derived descriptor and returns the descriptors not named
        /// by any of them. The name set is built at once, but the returned query is lazy and
        /// enumerates the input again each time it is enumerated.
        /// </summary>
        private static IEnumerable<ParameterDescriptor> GetNonBaseParameterDescriptors(IEnumerable<ParameterDescriptor> parameterDescriptors)
        {
            var baseParameterDescriptorNames = new HashSet<ParameterName>(from descriptor in parameterDescriptors
                                                                          where IsDerived(descriptor)
                                                                          let derivedDescriptor = descriptor
                                                                          select GetBaseParameterName(derivedDescriptor));

            return from descriptor in parameterDescriptors
                   where !baseParameterDescriptorNames.Contains(descriptor.Name)
                   select descriptor;
        }

        /// <summary>
        /// Linear search for the first descriptor named as the derived descriptor's base. A null
        /// list, as when no SID document is given, gives null.
        /// </summary>
        private static ParameterDescriptor GetBaseParameterDescriptor(ParameterDescriptor derivedDescriptor, IEnumerable<ParameterDescriptor> parameterDescriptors)
        {
            var baseParameterName = GetBaseParameterName(derivedDescriptor);
            if (parameterDescriptors == null)
                return null;
            return (from descriptor in parameterDescriptors
                    where descriptor.Name.Equals(baseParameterName)
                    select descriptor).FirstOrDefault();
        }

        /// <summary>
        /// A descriptor counts as derived if it is a structure field descriptor or a parameter
        /// descriptor that reports IsDerived.
        /// </summary>
        private static bool IsDerived(IParameterDescriptor descriptor)
        {
            return (((descriptor is StructureFieldParameterDescriptor) && ((StructureFieldParameterDescriptor)descriptor).IsDerived) || ((descriptor is ParameterDescriptor) && ((ParameterDescriptor)descriptor).IsDerived));
        }

        /// <summary>
        /// Arrays inside lookup tables are skipped because the table holds them, and arrays outside
        /// the selected groups are skipped. Arrays that cannot be created from defaults mark the
        /// file partial. The rest are added with their initial values and no SID document.
        /// </summary>
        private void AddArraysFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
        {
            var lookupTableArrays = LookupArrays(sidDocument);

            foreach (ParameterDescriptor descriptor in sidDocument.ArrayDescriptors.Values)
            {
                if (!descriptor.IsSetting)
                    continue;
                if (lookupTableArrays.Contains(descriptor))
                    continue;
                if (!ParameterInGroup(descriptor.Name, selectedGroups))
                    continue;
                if (!descriptor.AllowSettingsCreationFromDefaultValues)
                {
                    IsPartial = true;
                    continue;
                }
                AddSetting(descriptor, (ISidDocument)null);
            }
        }

        /// <summary>
        /// Copies each target array's value from the same-named array in the source. Missing
        /// sources are reported and mark the file partial, conversion failures become data type
        /// differences, and source arrays unknown to the target are reported as extras.
        /// </summary>
        private void AddArraysFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
        {
            var lookupTableArrays = LookupArrays(sidDocument);

            foreach (ParameterDescriptor descriptor in sidDocument.ArrayDescriptors.Values)
            {
                if (!descriptor.IsSetting)
                    continue;
                if (lookupTableArrays.Contains(descriptor))
                    continue;

                var sourceSetting = sourceSettings.GetIParameter(descriptor.Name) as IArrayParameter;
                if (sourceSetting == null)
                {
                    AddExtraTargetValueDifference(descriptor, descriptor.InitialValue, settingsFileDifferences, sidDocument);
                }
                else
                {
                    try
                    {
                        BuildSetting(descriptor, sourceSetting.TextValue);
                    }
                    catch (Exception ex)
                    {
                        AddDataTypeDifference(descriptor, settingsFileDifferences, ex);
                    }
                }
            }

            foreach (var setting in GetExtraSourceSettings<IArrayParameter, ParameterDescriptor>(sourceSettings, sidDocument.ArrayDescriptors, settingsFileDifferences))
            {
                AddExtraSourceValueDifference(setting.Descriptor, setting.TextValue, settingsFileDifferences);
            }
        }

        /// <summary>
        /// Lists every index array and the output array of every lookup table in the document.
        /// </summary>
        private static List<ParameterDescriptor> LookupArrays(ISidDocument sidDocument)
        {
            var lookupTableArrays = new List<ParameterDescriptor>();

            foreach (LookupTableDescriptor lookupTableDescriptor in sidDocument.LookupTableDescriptors.Values)
            {
                lookupTableArrays.AddRange(lookupTableDescriptor.IndexArrayDescriptors);
                lookupTableArrays.Add(lookupTableDescriptor.OutputArrayDescriptor);
            }
            return lookupTableArrays;
        }

        /// <summary>
        /// Lookup tables are added with defaults when they are settings, lie in the selected groups
        /// and can be created from defaults. Tables that cannot be created from defaults mark the
        /// file partial instead.
        /// </summary>
        private void AddLookupTablesFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
        {
            foreach (LookupTableDescriptor descriptor in sidDocument.LookupTableDescriptors.Values)
            {
                if (!descriptor.IsSetting)
                    continue;
                if (!ParameterInGroup(descriptor.Name, selectedGroups))
                    continue;
                if (!descriptor.AllowSettingsCreationFromDefaultValues)
                {
                    IsPartial = true;
                    continue;
                }
                AddSetting(descriptor);
            }
        }

        /// <summary>
        /// Copies each target table's output and index values from the source table of the same
        /// name. A missing source table is reported with a null value.
        /// </summary>
        private void AddLookupTablesFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
        {
            foreach (LookupTableDescriptor lookupTableDescriptor in sidDocument.LookupTableDescriptors.Values)
            {
                if (!lookupTableDescriptor.IsSetting)
                    continue;
                var sourceSetting = sourceSettings.GetIParameter(lookupTableDescriptor.Name) as LookupTableParameter;
                if (sourceSetting == null)
                {
                    AddExtraTargetValueDifference(lookupTableDescriptor, null, settingsFileDifferences, sidDocument);
                }
                else
                {
                    try
                    {
                        /// write to 'this'. 
                        //Note: does not persist index array parameters with current implementation
                        var indexValues = new List<TextValue>();
                        // Index values are gathered in the source table's index array order and
                        // passed to the new table together with its output values.
                        foreach (IArrayParameter param in sourceSetting.IndexArrays)
                        {
                            indexValues.Add(param.TextValue);
                        }
                        AddSetting(lookupTableDescriptor, sourceSetting.OutputArray.TextValue, indexValues);
                    }
                    catch (Exception ex)
                    {
                        AddDataTypeDifference(lookupTableDescriptor, settingsFileDifferences, ex);
                    }
                }
            }

            foreach (var setting in GetExtraSourceSettings<LookupTableParameter, LookupTableDescriptor>(sourceSettings, sidDocument.LookupTableDescriptors, settingsFileDifferences))
            {
                // Extra source tables are reported with their whole value.
                AddExtraSourceValueDifference(setting.Descriptor, setting.Value, settingsFileDifferences);
            }
        }

        /// <summary>
        /// Every logic manager in the selected groups is considered, without an IsSetting check.
        /// Those that cannot be created from defaults mark the file partial.
        /// </summary>
        private void AddLogicManagersFrom(ISidDocument sidDocument, ICollection<GroupDescriptor> selectedGroups)
        {
            foreach (LogicManagerDescriptor descriptor in sidDocument.LogicManagerDescriptors.Values)
            {
                if (!ParameterInGroup(descriptor.Name, selectedGroups))
                    continue;
                if (!descriptor.AllowSettingsCreationFromDefaultValues)
                {
                    IsPartial = true;
                    continue;
                }
                AddSetting(descriptor);
            }
        }

        /// <summary>
        /// Creates each logic manager from its default, then writes the source value into it.
        /// </summary>
        private void AddLogicManagersFrom(SettingsFile sourceSettings, ISidDocument sidDocument, SettingsFileDifference settingsFileDifferences)
        {
            foreach (LogicManagerDescriptor logicManagerDescriptor in sidDocument.LogicManagerDescriptors.Values)
            {
                var sourceLogicManagerSetting = sourceSettings.GetIParameter(logicManagerDescriptor.Name) as ILogicManagerParameter;
                if (sourceLogicManagerSetting == null)
                {
                    AddExtraTargetValueDifference(logicManagerDescriptor, logicManagerDescriptor.InitialValue, settingsFileDifferences, sidDocument);
                }
                else
                {
                    // Returns null when the descriptor has no initial value; the source value is
                    // then not copied and no difference is recorded.
                    var targetSetting = AddSetting(logicManagerDescriptor);
                    try
                    {
                        if (sourceLogicManagerSetting != null && targetSetting != null)
                        {
                            targetSetting.WriteValue(sourceLogicManagerSetting.Value, null, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        AddDataTypeDifference(logicManagerDescriptor, settingsFileDifferences, ex);
                    }
                }
            }
            foreach (var setting in GetExtraSourceSettings<ILogicManagerParameter, LogicManagerDescriptor>(sourceSettings, sidDocument.LogicManagerDescriptors, settingsFileDifferences))
            {
                AddExtraSourceValueDifference(setting.Descriptor, setting.Value, settingsFileDifferences);
            }
        }

        /// <summary>
        /// Always marks the file partial, even when no difference record is given. This is how a
        /// missing value makes a file built from a SID document partial.
        /// </summary>
        private void AddExtraTargetValueDifference(IParameterDescriptor targetDescriptor, object value, SettingsFileDifference settingsFileDifferences, ISidDocument targetSidDocument)
        {
            IsPartial = true;
            if (settingsFileDifferences != null)
                settingsFileDifferences.AddReferenceSettingDifference(targetDescriptor, targetSidDocument, value);
        }

        /// <summary>
        /// Reports only: settings present in the source but not in the target do not make the
        /// target partial.
        /// </summary>
        private void AddExtraSourceValueDifference(IParameterDescriptor setting, object value, SettingsFileDifference settingsFileDifferences)
        {
            if (settingsFileDifferences != null)
                settingsFileDifferences.AddOtherSettingDifference(setting, value);
        }

        /// <summary>
        /// A value that could not be converted marks the file partial.
        /// </summary>
        private void AddDataTypeDifference(IParameterDescriptor targetDescriptor, SettingsFileDifference settingsFileDifferences, Exception ex)
        {
            IsPartial = true;
            if (settingsFileDifferences != null)
                settingsFileDifferences.AddDataTypeDifference(targetDescriptor, ex);
        }

        /// <summary>
        /// An empty group list admits every parameter; otherwise the parameter must belong to at
        /// least one group. Example: with groups G1 and G2, a parameter only in G2 is admitted.
        /// </summary>
        private bool ParameterInGroup(ParameterName paramName, ICollection<GroupDescriptor> groups)
        {
            if (groups.Count <= 0)
                return true;

            foreach (var group in groups)
            {
                if (group.IncludesParameter(paramName))
                    return true;
            }
            return false;
        }

        #endregion SettingsFile Adding

        #region Static Members
        /// <summary>
        /// Finds the base of a basic parameter in sourceSettings: the computed base when the
        /// descriptor has an expression (checked first), else the bit-field base, else null.
        /// Non-basic parameters have no base here, and a base that is absent or not basic gives
        /// null.
        /// </summary>
        public static IBasicParameter GetBaseParameter(SettingsFile sourceSettings, IParameter param)
        {
            if (!(param is IBasicParameter))
                return null;

            var basicParam = (IBasicParameter)param;
            if (basicParam.Descriptor.ExpressionDescriptor != null)
                return sourceSettings.Parameter(basicParam.Descriptor.ComputedBaseParameterName);
            if (basicParam.Descriptor.IsBitField)
                return sourceSettings.Parameter(basicParam.Descriptor.BitFieldBaseParameterName);
            return null;
        }

        /// <summary>
        /// Bases are compared by reference, so only parameters whose base is this exact object
        /// count.
        /// </summary>
        public IParameter[] GetDerivedParameters(IParameter baseParam)
        {
            var list = from IParameter setting in this
                       let baseParameter = GetBaseParameter(this, setting)
                       where baseParameter != null
                       where baseParameter == baseParam
                       select setting;
            return list.ToArray();
        }

        /// <summary>
        /// Stops at the first dependant found, but in the worst case scans the whole table.
        /// </summary>
        private bool IsBaseParameter(IParameter param)
        {
            return (from IParameter setting in this
                    let baseParameter = GetBaseParameter(this, setting)
                    where baseParameter != null
                    where baseParameter == param
                    select setting).Any();
        }

        #endregion Static Members

        /// <summary>
        /// Copies the load message, the warning flag and the notes. Reading them from the source
        /// may first load the source header from its file.
        /// </summary>
        private void TransferSourceSettingsProperties(SettingsFile sourceSettings)
        {
            UpdateLoadMessage(sourceSettings.LoadMessage, sourceSettings.ShowLoadMessageAsWarning);
            Notes = sourceSettings.Notes;
        }

        /// <summary>
        /// Example: for a partial file, an empty source message keeps the current load message,
        /// while a non-empty one replaces it; for a complete file the source message is always
        /// copied. The warning flag is copied in every case, and each setter reports a change.
        /// </summary>
        public void UpdateLoadMessage(string sourceLoadMessage, bool showLoadMessageAsWarning)
        {
            if (!IsPartial || !String.IsNullOrEmpty(sourceLoadMessage))
                LoadMessage = sourceLoadMessage;
            ShowLoadMessageAsWarning = showLoadMessageAsWarning;
        }

        /// <summary>
        /// Yields source settings of type TParameter whose names the target descriptors lack,
        /// excluding bases and structure fields. The name set is built at once, but the query is
        /// lazy.
        /// </summary>
        private IEnumerable<TParameter> GetExtraSourceSettings<TParameter, TDescriptor>(SettingsFile sourceSettings, IDictionary descriptors, SettingsFileDifference settingsFileDifferences)
            where TParameter : IParameter
            where TDescriptor : IParameterDescriptor
        {
            var allSettingsNames = new HashSet<ParameterName>(from TDescriptor descriptor in descriptors.Values
                                                              select descriptor.Name);

            return from TParameter sourceSetting in from IParameter sourceSetting in sourceSettings
                                                    where (sourceSetting is TParameter)
                                                    where IsNotBaseOrStructureFieldParameter(sourceSetting, sourceSettings)
                                                    where !allSettingsNames.Contains(sourceSetting.Name)
                                                    select sourceSetting
                   select sourceSetting;
        }

        /// <summary>
        /// Returns the structure name for a structure field descriptor, the bit-field base name for
        /// a bit field, the computed base name for any other parameter descriptor, and null for
        /// other descriptor kinds. For a parameter descriptor that is neither a bit field nor
        /// computed, whatever ComputedBaseParameterName holds is returned.
        /// </summary>
        public static ParameterName GetBaseParameterName(IParameterDescriptor descriptor)
        {
            ParameterName parameterName = null;
            if (descriptor is StructureFieldParameterDescriptor)
            {
                parameterName = ((StructureFieldParameterDescriptor)descriptor).BaseParameterName;
            }
            else if (descriptor is ParameterDescriptor)
            {
                var parameterDescriptor = (ParameterDescriptor)descriptor;
                parameterName = parameterDescriptor.IsBitField ? parameterDescriptor.BitFieldBaseParameterName : parameterDescriptor.ComputedBaseParameterName;
            }
            return parameterName;
        }

        private enum DifferenceTypes
        {
            ValuesEqual = 0,
            ValuesNotEqual,
            DataTypeNotEqual,
        }

    }
}
