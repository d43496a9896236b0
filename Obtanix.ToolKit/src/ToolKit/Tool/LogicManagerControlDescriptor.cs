/*
 * Models one logic-manager control placed in a tool layout: its bounds, title, delay labels and
 * units, the three input enumerations, and the parameter it is bound to. Text and enumerations are
 * taken from a LogicManagerDescriptor through SetParameterDescriptor, and the delay text and units
 * setters reject values that differ from that descriptor. The class can be built from a
 * descriptor, copied, restored from JSON or from binary SerializationInfo, and the OnDeserialized
 * hook finishes either restore path. Most setters record an EditOperation holding the old and new
 * value and pass it to SignalPropertyChanged. Changes raised by any subscribed enumeration are
 * relayed as an "InputEnumerations" change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Supports both binary serialization (the SerializationInfo constructor and GetObjectData) and
    /// opt-in JSON, where only fields marked JsonProperty are written.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicManagerControlDescriptor : Node, IControlDescriptor, IParameterAssociate, ILocalizable, IVisualAttributesProvider
    {
        /// <summary>
        /// Fixed-point format with two decimals, used for both delays on export; a delay of 2.5
        /// becomes "2.50", or "2,50" under a culture that uses a comma as decimal separator.
        /// </summary>
        public const string DelayNumberFormat = "F2";

        /// <summary>
        /// Starting bounds, kept unless a constructor or the Location and Size setters replace
        /// them.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 264, 160);

        [JsonProperty(PropertyName = "DelayOffText")]
        private LocalizedString _delayOffText;    // identifier for the delay in jog off.

        [JsonProperty(PropertyName = "DelayOffUnits")]
        private LocalizedString _delayOffUnits = new LocalizedString(string.Empty); // units identifier for jog off delay

        [JsonProperty(PropertyName = "DelayOnText")]
        private LocalizedString _delayOnText;     // identifier for the delay in jog on.

        [JsonProperty(PropertyName = "DelayOnUnits")]
        private LocalizedString _delayOnUnits = new LocalizedString(string.Empty);  // unit identifier for jog on delay.

        [JsonProperty(PropertyName = "Title")]
        private LocalizedString _title;         // header string displayed above control

        [JsonProperty(PropertyName = "ShowRightSeparator")]
        private bool _showRightSeparator;   // controls visibility of separator on right side.

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;        // unique identifier for the parameter

        /// <summary>
        /// Source of the delay texts, units and input enumerations. When it is non-null, the delay
        /// text and units setters only accept values whose DefaultText matches it.
        /// </summary>
        [JsonProperty(PropertyName = "ParameterDescriptor")]
        private LogicManagerDescriptor _parameterDescriptor; // identifier for metadata

        [JsonProperty(PropertyName = "UpdateContinuously")]
        private bool _updateContinuously; // option to specify if continuous updating should be used

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty(PropertyName = "UpdatePriority")]
        private Priority _updatePriority = Priority.Continuous;

        /// <summary>
        /// Expected to hold three entries, one per input; the Input1 to Input3 accessors and the
        /// localization methods index it directly at 0, 1 and 2.
        /// </summary>
        [JsonProperty(PropertyName = "InputEnumerations")]
        private LocalizedEnumeration[] _inputEnumerations;

        /// <summary>
        /// Has no JsonProperty and is not written in GetObjectData, so it is not kept across
        /// serialization.
        /// </summary>
        private SearchableProperty _highlightedProperty;

        #region Initialization
        /// <summary>
        /// This is the copy constructor. Text fields are wrapped in new LocalizedString instances.
        /// _inputEnumerations is a separate array holding the same enumeration instances as the
        /// source's.
        /// </summary>
        private LogicManagerControlDescriptor(LogicManagerControlDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _updateContinuously = descriptor._updateContinuously;
            _updatePriority = descriptor._updatePriority;
            _showRightSeparator = descriptor._showRightSeparator;
            _delayOffText = new LocalizedString(descriptor._delayOffText);
            _delayOnText = new LocalizedString(descriptor._delayOnText);
            _delayOffUnits = new LocalizedString(descriptor._delayOffUnits);
            _delayOnUnits = new LocalizedString(descriptor._delayOnUnits);
            _inputEnumerations = descriptor._inputEnumerations == null
                ? null
                : (LocalizedEnumeration[]) descriptor._inputEnumerations.Clone();

            // The help child is rebuilt from the source's help information instead of being
            // shared, so each copy owns its own child node.
            AddChild(new SidHelpInformationDescriptor(descriptor.HelpInformation, _toolParameterName));

            // The cloned array holds the same enumeration instances, so the copy subscribes
            // separately and hears their Changed events as well.
            SubscribeEnumerationsChanged();
        }

        public LogicManagerControlDescriptor(LocalizedString identifier, ToolParameterName toolParameterName,
                                             LogicManagerDescriptor parameterDescriptor)
        {
            // The name must be stored before SetParameterDescriptor runs, because that method may
            // add a help child built from _toolParameterName.
            _toolParameterName = toolParameterName;
            _title = identifier;
            // parameterDescriptor must be non-null, since SetParameterDescriptor reads its texts
            // and enumerations right away.
            SetParameterDescriptor(parameterDescriptor);
        }

        protected LogicManagerControlDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null context, meaning no document context was supplied, is read as the current
            // format in each version check below.
            var serializationContext = context.Context as ToolKitDocumentSerializationContext;

            // "_paramName" may hold a full ToolParameterName or only a ParameterName; the second
            // case is wrapped with a null device name.
            if (info.CanGetValue("_paramName", typeof (ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }
            _updateContinuously = info.GetBoolean("_updateContinuously");

            // When the value is absent, _updatePriority keeps its field initializer,
            // Priority.Continuous, because initializers run before this constructor's body.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }

            // Documents with a version below 68 store bounds in a legacy layout, which the
            // context's LegacyUIDeserializer converts.
            if (serializationContext == null || serializationContext.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = serializationContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }

            // From version 31 the texts are stored as LocalizedString. Older documents keep them
            // as plain label strings under UI-control keys and have no stored descriptor, so
            // _parameterDescriptor stays null for them.
            if (serializationContext == null || serializationContext.Version >= 31)
            {
                _title = info.Get<LocalizedString>("_title");
                _delayOffText = info.Get<LocalizedString>("_delayOffText");
                _delayOnText = info.Get<LocalizedString>("_delayOnText");
                _delayOffUnits = info.Get<LocalizedString>("_delayOffUnits");
                _delayOnUnits = info.Get<LocalizedString>("_delayOnUnits");
                _parameterDescriptor = info.Get<LogicManagerDescriptor>("_parameterDescriptor");
            }
            else
            {
                _title = new LocalizedString(info.GetString("_topSeparator.Text"));
                _delayOffText = new LocalizedString(info.GetString("_delayOffLabel.Text"));
                _delayOnText = new LocalizedString(info.GetString("_delayOnLabel.Text"));
                _delayOffUnits = new LocalizedString(info.GetString("_delayOffUnitsLabel.Text"));
                _delayOnUnits = new LocalizedString(info.GetString("_delayOnUnitsLabel.Text"));
            }

            _showRightSeparator = info.GetBoolean("_rightSeparator.Visible");

            // Documents before version 32 have no stored enumerations; the field stays null here
            // and OnDeserialized rebuilds it from the descriptor if one exists.
            if (serializationContext == null || serializationContext.Version >= 32)
            {
                _inputEnumerations = info.Get<LocalizedEnumeration[]>("_inputEnumerations");
            }

            // The binary path adds the help child here. The JSON path has no such constructor, so
            // it does the same in Deserialized.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        /// <summary>
        /// Used by JSON deserialization, which fills the JsonProperty fields afterwards;
        /// Deserialized then completes setup.
        /// </summary>
        [JsonConstructor]
        public LogicManagerControlDescriptor()
        {
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // For JSON only, the help child is added here, mirroring what the binary constructor
            // already did.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }

            // With no stored enumerations, they are rebuilt from the descriptor, which also
            // subscribes them. Stored enumerations only need subscribing, because neither restore
            // path subscribes them before this point.
            if (_inputEnumerations == null)
            {
                if (_parameterDescriptor != null)
                {
                    SetInputEnumerations(_parameterDescriptor.InputEnumerations);
                }
            }
            else
            {
                SubscribeEnumerationsChanged();
            }
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Writes under the same keys the serialization constructor reads. A round trip therefore
        /// takes that constructor's newest-format branches, with "_paramName" holding a full
        /// ToolParameterName.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_delayOffText", _delayOffText);
            info.AddValue("_delayOnText", _delayOnText);
            info.AddValue("_delayOffUnits", _delayOffUnits);
            info.AddValue("_delayOnUnits", _delayOnUnits);
            info.AddValue("_title", _title);
            info.AddValue("_rightSeparator.Visible", _showRightSeparator);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_inputEnumerations", _inputEnumerations);
            info.AddValue("_updatePriority", _updatePriority);
        }

        #endregion

        #region IDisposable
        public override void Dispose()
        {
            // Detaches from each enumeration so that shared enumeration instances no longer call
            // back into this disposed node.
            if (_inputEnumerations != null)
            {
                Array.ForEach(_inputEnumerations, enumeration => UnsubscribeEnumerationChanged(enumeration));
            }

            base.Dispose();
        }
        #endregion

        public string DefaultPropertyName { get { return "Title"; } }

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            // The undo operation stores the old bounds and the new bounds, built from the incoming
            // location and the current size, before the field is changed.
            set
            {
                var changeOp = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(changeOp);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            // Same pattern as Location: the operation pairs the old bounds with the current
            // location and the new size.
            set
            {
                var changeOp = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(changeOp);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the same name returns early, so no descriptor lookup, undo entry or
                // notification happens.
                if (_toolParameterName.ParameterName.Equals(value)) return;

                var pName = new ToolParameterName(_toolParameterName.DeviceName, value);

                // The descriptor is looked up under the new name and the current device name
                // through the node's service lookup. If the lookup finds nothing, the setter
                // throws before any state changes.
                var paramDescriptor =
                    ((ToolDeviceToSidSpecificationsMaps) GetService(typeof (ToolDeviceToSidSpecificationsMaps)))
                        .LogicManagerDescriptor(pName);

                if (paramDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // The descriptor is applied before the name changes, so its delay text and units
                // edits run while the old name is still in place. Those edits record their own
                // operations ahead of the name operation.
                SetParameterDescriptor(paramDescriptor);

                var nameOp = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(nameOp);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, a device change is not checked against any descriptor and
                // does not refresh the descriptor.
                var nameOp = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(nameOp);
            }
        }

        /// <summary>
        /// Field that determines whether or not this control should be updated continuously.
        /// </summary>
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var op = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(op);
            }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set
            {
                var op = new EditOperation<Priority>(this, "UpdatePriority", _updatePriority, value);
                _updatePriority = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// Property to determine whether or not to show the vertical separator on the right side of the operand group.
        /// This is necessary in case two operand groups are grouped side by side, if there is no right-separator, the
        /// display for the two groups looks like a single group.
        /// </summary>
        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set
            {
                var op = new EditOperation<bool>(this, "ShowRightSeparator", _showRightSeparator, value);
                _showRightSeparator = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                var op = new EditOperation<LocalizedString>(this, "Title", _title, value);
                _title = value;
                SignalPropertyChanged(op);
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Restricts the parameters offered for binding to those whose descriptor is a
            // LogicManagerDescriptor.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(LogicManagerDescriptor)); }
        }

        #region Methods
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter,
                           CultureInfo cultureInfo)
        {
            // Nothing is exported when the document has no such parameter or when reading it is
            // restricted.
            var lmParam = paramDoc.GetLogicManagerParameter(_toolParameterName.ParameterName);
            if (lmParam == null || lmParam.IsReadRestricted) return;

            var lmValue = (LogicManagerValue) lmParam.Value;
            // The hierarchical name is cloned so that adding the subordinate does not change the
            // caller's name. For example, a parent name with Title "Pump" gets "Pump" appended;
            // with an empty Title, the parameter's display name is appended instead.
            var lmName = (ParameterName) hierarchicalName.Clone();
            if (!LocalizedString.IsNullOrEmpty(Title))
            {
                lmName.AddSubordinate("" + Title);
            }
            else
            {
                lmName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);
            }

            // The "" + x concatenation turns each LocalizedString into text through its string
            // conversion. The single units argument comes from the on-delay units.
            formatter.RenderLogicManagerParameter(lmName, lmValue.ToString(_inputEnumerations), "" + _delayOnText,
                                                  lmValue.DelayOnAsString(DelayNumberFormat, cultureInfo),
                                                  "" + _delayOffText,
                                                  lmValue.DelayOffAsString(DelayNumberFormat, cultureInfo),
                                                  "" + _delayOnUnits);
        }

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
                                         IUserMessages specificationChangedReport)
        {
            var paramDescriptor = toolDeviceToSidSpecificationsMaps.LogicManagerDescriptor(_toolParameterName);
            // The descriptor is only reapplied when the maps still know the parameter and return a
            // different descriptor. When the parameter is missing, the control keeps its current
            // texts.
            if (paramDescriptor != null && !paramDescriptor.Equals(_parameterDescriptor))
            {
                SetParameterDescriptor(paramDescriptor);
            }
        }

        #endregion

        /// <summary>
        /// Every entry reads and writes through this node's public properties, so
        /// search-and-replace edits create undo operations and pass setter checks. A replace that
        /// changes delay text or units away from the descriptor's text therefore throws.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents) {
            return new List<SearchableProperty> {
                new LocaliazedStringSearchableProperty(
                    this, "Title",
                    () => Title,
                    value => Title = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(
                    this, "DelayOnText",
                    () => DelayOnText,
                    value => DelayOnText = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(
                    this, "DelayOffText",
                    () => DelayOffText,
                    value => DelayOffText = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(
                    this, "DelayOnUnits",
                    () => DelayOnUnits,
                    value => DelayOnUnits = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(
                    this, "DelayOffUnits",
                    () => DelayOffUnits,
                    value => DelayOffUnits = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(
                    this, "ParameterName",
                    () => ParameterName,
                    value => ParameterName = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.ParameterName),
                new LocaliazedStringSearchableProperty(
                    this, "Help Text",
                    () => HelpInformation.Description,
                    value => HelpInformation.Description = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Help),
                new StringSearchableProperty(
                    this, "Help Link",
                    () => HelpInformation.HelpLink,
                    value => HelpInformation.HelpLink = value,
                    ImageResourceKey,
                    new ToolGraphNodeSearchInfo(this, parents),
                    SearchableProperty.PropertyCategory.Help)
            };
        }

        /// <summary>
        /// Uses the name-only SignalPropertyChanged overload and builds no EditOperation, unlike
        /// the editing setters.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged("HighlightedProperty");
            }
        }

        #region Localization

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Title, the four delay strings and, when present, the three enumerations each
            // contribute their indices.
            indices.Add(Title.LocalizationIndex);
            indices.Add(_delayOffText.LocalizationIndex);
            indices.Add(_delayOnText.LocalizationIndex);
            indices.Add(_delayOffUnits.LocalizationIndex);
            indices.Add(_delayOnUnits.LocalizationIndex);
            // Only the null case is checked; a non-null array must have three non-null entries, or
            // indexing throws.
            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].AddLocalizationIndicesTo(indices);
                _inputEnumerations[1].AddLocalizationIndicesTo(indices);
                _inputEnumerations[2].AddLocalizationIndicesTo(indices);
            }
        }

        public void AssignLocalizationIndices()
        {
            // Each index is derived from the parameter name path together with the string's
            // default text, so the same text under different parameters gets separate indices.
            // Title goes through its setter and creates an undo operation, while the delay fields
            // are written directly.
            Title = new LocalizedString(Title.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Title.DefaultText));
            _delayOffText = new LocalizedString(_delayOffText.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _delayOffText.DefaultText));
            _delayOnText = new LocalizedString(_delayOnText.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _delayOnText.DefaultText));

            _delayOffUnits = new LocalizedString(_delayOffUnits.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _delayOffUnits.DefaultText));
            _delayOnUnits = new LocalizedString(_delayOnUnits.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, _delayOnUnits.DefaultText));

            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].AssignLocalizationIndices();
                _inputEnumerations[1].AssignLocalizationIndices();
                _inputEnumerations[2].AssignLocalizationIndices();
            }
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default text of each string, removing any assigned index. As in
            // AssignLocalizationIndices, only Title passes through its setter.
            Title = new LocalizedString(Title.DefaultText);
            _delayOffText = new LocalizedString(_delayOffText.DefaultText);
            _delayOnText = new LocalizedString(_delayOnText.DefaultText);
            _delayOffUnits = new LocalizedString(_delayOffUnits.DefaultText);
            _delayOnUnits = new LocalizedString(_delayOnUnits.DefaultText);

            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].ClearLocalizationIndicies();
                _inputEnumerations[1].ClearLocalizationIndicies();
                _inputEnumerations[2].ClearLocalizationIndicies();
            }
        }

        #endregion

        public LocalizedString DelayOffText
        {
            get { return _delayOffText; }
            set
            {
                // The new text must equal the descriptor's DelayOffText. SetParameterDescriptor
                // sets the descriptor before calling this setter, which is why its own assignment
                // always passes the check.
                if (_parameterDescriptor != null && !string.Equals(value.DefaultText, _parameterDescriptor.DelayOffText))
                {
                    throw new ArgumentException("The DelayOffText for this parameter are assigned in the SID and cannot be changed.");
                }
                var op = new EditOperation<LocalizedString>(this, "DelayOffText", _delayOffText, value);
                _delayOffText = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString DelayOnText
        {
            get { return _delayOnText; }
            set
            {
                if (_parameterDescriptor != null && !string.Equals(value.DefaultText, _parameterDescriptor.DelayOnText))
                {
                    throw new ArgumentException("The DelayOnText for this parameter are assigned in the SID and cannot be changed.");
                }
                var op = new EditOperation<LocalizedString>(this, "DelayOnText", _delayOnText, value);
                _delayOnText = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString DelayOnUnits
        {
            get { return _delayOnUnits; }
            set {
                // Both on and off units are checked against the descriptor's single DelayUnits
                // value.
                if (_parameterDescriptor != null && !string.Equals(value.DefaultText, _parameterDescriptor.DelayUnits))
                {
                    throw new ArgumentException("The DelayOnUnits for this parameter are assigned in the SID and cannot be changed.");
                }
                var op = new EditOperation<LocalizedString>(this, "DelayOnUnits", _delayOnUnits, value);
                _delayOnUnits = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString DelayOffUnits
        {
            get { return _delayOffUnits; }
            set {
                // Shares DelayUnits with DelayOnUnits, so both units fields can only hold the same
                // descriptor text while a descriptor is set.
                if (_parameterDescriptor != null && !string.Equals(value.DefaultText, _parameterDescriptor.DelayUnits))
                {
                    throw new ArgumentException("The DelayOffUnits for this parameter are assigned in the SID and cannot be changed.");
                }
                var op = new EditOperation<LocalizedString>(this, "DelayOffUnits", _delayOffUnits, value);
                _delayOffUnits = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedEnumeration[] InputEnumerations
        {
            get { return _inputEnumerations; }
        }

        public LocalizedEnumeration Input1Enumeration
        {
            // Throws if the enumerations were never set, which happens for documents older than
            // version 32 that also had no descriptor.
            get { return _inputEnumerations[0]; }
        }

        public LocalizedEnumeration Input2Enumeration
        {
            get { return _inputEnumerations[1]; }
        }

        public LocalizedEnumeration Input3Enumeration
        {
            get { return _inputEnumerations[2]; }
        }

        public SidHelpInformationDescriptor HelpInformation
        {
            // Returns the first help child, or null when none has been added yet.
            get { return (SidHelpInformationDescriptor)Children.FirstOrDefault(child => child is SidHelpInformationDescriptor); }
        }

        public string ImageResourceKey
        {
            get { return "LogicMgrTreeXAML"; }
        }

        public string DisplayName
        {
            // Combines the title text with the parameter's display name, which GetDisplayName uses
            // for the label.
            get { return GetDisplayName(Title.ToString(), ParameterName.DisplayName); }
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Hands the control's full visual state to the renderer in a single call, including
            // the IsShared flag from the base node.
            formatter.RenderLogicManager(_toolParameterName, Title, DelayOffText, DelayOnText, DelayOffUnits, DelayOnUnits,
                                         ShowRightSeparator, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
        }

        #region private methods

        private void SetParameterDescriptor(LogicManagerDescriptor paramDescriptor)
        {
            // The field must be assigned before the property setters below, because they validate
            // incoming text against this descriptor.
            _parameterDescriptor = paramDescriptor;

            DelayOffText = new LocalizedString(_parameterDescriptor.DelayOffText);
            DelayOnText = new LocalizedString(_parameterDescriptor.DelayOnText);

            // Units are only replaced when the descriptor defines some; otherwise both units
            // fields keep their current values.
            if (!string.IsNullOrEmpty(_parameterDescriptor.DelayUnits))
            {
                DelayOffUnits = new LocalizedString(_parameterDescriptor.DelayUnits);
                DelayOnUnits = new LocalizedString(_parameterDescriptor.DelayUnits);
            }

            // Each call replaces all three enumerations and raises one InputEnumerations
            // notification.
            SetInputEnumerations(_parameterDescriptor.InputEnumerations);

            // A help child is only created when none exists, so repeated descriptor changes do not
            // add duplicates.
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }

        private void SetInputEnumerations(EnumerationDescriptor[] enumerationDescriptors)
        {
            if (_inputEnumerations == null)
            {
                // The array is created lazily with three slots. enumerationDescriptors must have
                // at least three entries, or the loop below indexes past its end.
                _inputEnumerations = new LocalizedEnumeration[3];
            }

            for (var i = 0; i < 3; ++i)
            {
                if (_inputEnumerations[i] != null)
                {
                    // Detaching from the old entry before replacing it stops a discarded
                    // enumeration from still raising InputEnumerations on this node.
                    UnsubscribeEnumerationChanged(_inputEnumerations[i]);
                }
                _inputEnumerations[i] = LocalizedEnumeration.Get(enumerationDescriptors[i]);
                SubscribeEnumerationChanged(_inputEnumerations[i]);
            }
            // Sent once after all three slots are filled, rather than once per slot.
            SignalPropertyChanged("InputEnumerations");
        }

        private void SubscribeEnumerationsChanged()
        {
            if (_inputEnumerations == null)
            {
                return;
            }

            foreach (var enumeration in _inputEnumerations)
            {
                SubscribeEnumerationChanged(enumeration);
            }
        }

        private void UnsubscribeEnumerationsChanged()
        {
            if (_inputEnumerations == null)
            {
                return;
            }

            foreach (var enumeration in _inputEnumerations)
            {
                UnsubscribeEnumerationChanged(enumeration);
            }
        }


        /// <summary>
        /// Relays any change inside one of the three enumerations as a change of the whole
        /// InputEnumerations property.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            SignalPropertyChanged("InputEnumerations");
        }


        private void SubscribeEnumerationChanged(LocalizedEnumeration enumeration)
        {
            // Null entries are skipped, so a partially filled array can be subscribed safely.
            if (enumeration != null)
            {
                enumeration.Changed += EnumerationChanged;
            }
        }

        private void UnsubscribeEnumerationChanged(LocalizedEnumeration enumeration)
        {
            // Null entries are skipped, matching SubscribeEnumerationChanged.
            if (enumeration != null)
            {
                enumeration.Changed -= EnumerationChanged;
            }
        }

        #endregion
    }
}
