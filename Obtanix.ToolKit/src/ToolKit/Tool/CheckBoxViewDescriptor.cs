/*
 * Describes a check-box control bound to one tool parameter: its bounds, identifier text and label
 * position, the parameter it edits, its update mode and priority, and whether its checked state is
 * inverted. It can be restored from JSON, using opt-in fields, or from the older SerializationInfo
 * format, whose constructor picks which keys to read from the document version. Both restore paths
 * then call AddSidHelpInformationDescriptor for the parameter name. Each property setter builds an
 * EditOperation holding the old and new value before changing the field, then passes it to
 * SignalPropertyChanged. The node also exports its parameter value, reacts to specification
 * changes, exposes searchable and localizable text, and renders itself through Specify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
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
    /// With opt-in member serialization, only fields marked JsonProperty go to JSON, so
    /// _highlightedProperty is never persisted there.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class CheckBoxViewDescriptor : Node
                                        , IControlDescriptor
                                        , IExportable
                                        , ISpecificationChangeListener
                                        , ISearchable
                                        , ILocalizable
                                        , ICompatibleTypesFilterProvider
                                        , IVisualAttributesProvider
                                        , IImageResourceKeyProvider
                                        , IComponentIdentifierProvider
                                        , IUpdateOptionsProvider
    {
        /// <summary>
        /// Starts as a zero origin and zero size until it is restored or set; Location and Size
        /// each change one part of it in place.
        /// </summary>
        [JsonProperty("Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 0, 0);
        [JsonProperty("Identifier")]
        private LocalizedString _identifier;
        /// <summary>
        /// Written to JSON as the enum member's name rather than its number; defaults to Right,
        /// which also stays in effect for binary documents too old to hold the key.
        /// </summary>
        [JsonProperty("IdentifierPosition")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Right;
        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;
        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously;
        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;
        [JsonProperty("ReverseLogic")]
        private bool _reverseLogic;
        /// <summary>
        /// Transient search state: it has no JsonProperty and GetObjectData does not write it.
        /// </summary>
        private Search.SearchableProperty _highlightedProperty;

        /// <summary>
        /// Copies the plain values and builds new LocalizedString and ToolParameterName objects
        /// from the source's. It then adds a fresh help child built from the source's help
        /// information and the copy's own parameter name.
        /// </summary>
        private CheckBoxViewDescriptor(CheckBoxViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _identifier = new LocalizedString(descriptor._identifier);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _updatePriority = descriptor._updatePriority;
            _reverseLogic = descriptor._reverseLogic;
            _identifierPosition = descriptor._identifierPosition;
            AddChild(new SidHelpInformationDescriptor(descriptor.HelpInformation, _toolParameterName));
        }

        /// <summary>
        /// SetParameterDescriptor here only adds a SidHelpInformationDescriptor child when none
        /// exists yet.
        /// </summary>
        public CheckBoxViewDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr)
        {
            _toolParameterName = toolParameterName;
            _identifier = identifier;
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
        }

        protected CheckBoxViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var documentContext = context.Context as ToolKitDocumentSerializationContext;
            // Older streams stored "_paramName" as a bare ParameterName; that case is wrapped in a
            // ToolParameterName with a null device name.
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }

            _updateContinuously = info.GetBoolean("_updateContinuously");

            // A missing document context means no version is known, so every check below takes the
            // current-format branch. Example: a version 40 document reads its bounds through the
            // legacy deserializer, reads "_reverseLogic" (40 >= 23) and "_identifier" (40 > 30),
            // and skips "_identifierPosition" (40 < 59), which keeps the Right default.
            if (documentContext == null || documentContext.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }

            // Documents before version 23 have no such key, so _reverseLogic stays false.
            if (documentContext == null || documentContext.Version >= 23)
            {
                _reverseLogic = info.GetBoolean("_reverseLogic");
            }
            
            // The test is strictly greater than 30, so a version 30 document still takes its text
            // from "_checkBox.Text".
            if (documentContext == null || documentContext.Version > 30)
            {
                _identifier = info.Get<LocalizedString>("_identifier");
            }
            else
            {
                _identifier = new LocalizedString(info.GetString("_checkBox.Text"));
            }

            // Probed rather than versioned; when the key is absent the field keeps its Normal
            // default.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                _updatePriority = info.Get<Priority>("_updatePriority");
            }
            if (documentContext == null || documentContext.Version >= 59)
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }

            // The JSON path makes the same call in Deserialized, so both formats end with help
            // information set up for _toolParameterName.
            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }

        /// <summary>
        /// Always writes the current layout: "_paramName" as a ToolParameterName and "Bounds" as
        /// SerializableBounds, matching the reader's branches for new versions or a null context.
        /// "_checkBox.Text" is never written.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_identifierPosition", _identifierPosition);
            info.AddValue("_updatePriority", _updatePriority);
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The binary path already makes this call in its constructor, so it runs here only for
            // JSON.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }
        }

        #region IControlDescriptor implementation
        public string DefaultPropertyName
        {
            get { return "Identifier"; }
        }

        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                // The operation is built before the assignment so that it captures the previous
                // identifier.
                var operation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public SerializablePoint Location
        {
            get => _bounds.Location;
            set
            {
                // The new bounds combine the new location with the current Size, and only the
                // Location part of _bounds is then overwritten.
                var operation = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                this.SignalPropertyChanged(operation);
            }
        }
        public SerializableSize Size
        {
            get => _bounds.Size;
            set
            {
                var operation = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                this.SignalPropertyChanged(operation);
            }
        }
        
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // Assigning the current name is a no-op, so no edit operation is recorded.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                // The new name keeps the current device. It must resolve in the specification
                // maps, or an ArgumentException is thrown before any field changes.
                var newParamName = new ToolParameterName(_toolParameterName.DeviceName, value);
                var newMap = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                ParameterDescriptor paramDescriptor = newMap.ParameterDescriptor(newParamName);
                if (paramDescriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }
                SetParameterDescriptor(paramDescriptor, newMap);
                
                // Created after SetParameterDescriptor but before the field update, so the old
                // value is still the previous name. The existing ToolParameterName is changed in
                // place rather than replaced.
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                // Unlike ParameterName, this setter does no equality check or lookup in the
                // specification maps.
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public bool ReverseLogic
        {
            get
            {
                return _reverseLogic;
            }
            set
            {
                var operation = new EditOperation<bool>(this, "ReverseLogic", _reverseLogic, value);
                _reverseLogic = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public Priority UpdatePriority
        {
            get
            {
                return _updatePriority;
            }
            set
            {
                var operation = new EditOperation<Priority>(this, "UpdatePriority", _updatePriority, value);
                _updatePriority = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public SidHelpInformationDescriptor HelpInformation 
        {
            // Returns the first help child, or null when none exists; SetParameterDescriptor
            // relies on that null to add one.
            get { return (SidHelpInformationDescriptor)Children.FirstOrDefault(child => child is SidHelpInformationDescriptor); }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition 
        {
            get
            {
                return _identifierPosition;
            }
            set
            {
                var operation = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, nameof(IdentifierPosition), _identifierPosition, value);
                _identifierPosition = value;
                this.SignalPropertyChanged(operation);
            }
        }
        #endregion

        #region ICompatibleTypesFilterProvider implementation
        [System.ComponentModel.Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Only parameters whose data type descriptor is a BooleanDescriptor pass the
                // filter.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    new[]
                    {
                        typeof (BooleanDescriptor)
                    });
            }
        }
        #endregion

        #region IExportable implementation
        public void Export(IParameterDocument paramDoc,
                           ParameterName hierarchicalName,
                           IExportFormatter formatter,
                           CultureInfo cultureInfo)
        {
            // Parameters that are missing or read-restricted are skipped without output.
            var param = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (param != null && !param.IsReadRestricted)
            {
                // The subordinate is added to a clone, leaving the caller's hierarchical name as
                // it was. Example: base "Tool" with identifier "Enable" renders as "Tool" plus
                // "Enable". With an empty identifier, the parameter's display name is used
                // instead.
                ParameterName paramName = hierarchicalName.Clone();
                if (!LocalizedString.IsNullOrEmpty(Identifier))
                {
                    paramName.AddSubordinate(Identifier.ToString());
                }
                else
                {
                    paramName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);
                }
                formatter.RenderBasicParameter(paramName, param.ValueAsString(null, cultureInfo));
            }
        }
        #endregion

        #region ISpecificationChangeListener implementation
        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
                                         IUserMessages specificationChangedReport)
        {
            // If the new specification no longer knows this parameter, the descriptor is left as
            // it is.
            ParameterDescriptor paramDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);
            if (paramDescriptor != null)
            {
                SetParameterDescriptor(paramDescriptor, toolDeviceToSidSpecificationsMaps);
            }
        }
        #endregion

        #region Util
        /// <summary>
        /// Only ensures that a help child exists, so repeated calls add at most one.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName));
            }
        }
        #endregion

        /// <summary>
        /// Shared by every searchable property returned below.
        /// </summary>
        public string ImageResourceKey => "CheckBoxTreeXAML";

        public string DisplayName
        {
            get
            {
                return GetDisplayName(Identifier.ToString(), ParameterName.DisplayName);
            }
        }

        #region ISearchable implementation
        /// <summary>
        /// Lists four properties: identifier, parameter name, help text and help link. Their
        /// setters go through the public properties, so a search replace on Identifier or
        /// ParameterName records an edit operation and runs ParameterName's validation. The help
        /// lambdas read HelpInformation each time they run.
        /// </summary>
        public override IEnumerable<Search.SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<Search.SearchableProperty>
                   {
                       new Search.LocaliazedStringSearchableProperty(
                           this,
                           nameof(Identifier),
                           () => Identifier,
                           value => Identifier = value,
                           ImageResourceKey,
                           new ToolGraphNodeSearchInfo(this, parents),
                           Search.SearchableProperty.PropertyCategory.Identifier),
                       new Search.ParameterNameSearchableProperty(this,
                           nameof(ParameterName),
                           () => ParameterName,
                           value => ParameterName = value,
                           ImageResourceKey,
                           new ToolGraphNodeSearchInfo(this, parents),
                           Search.SearchableProperty.PropertyCategory.ParameterName),
                       new Search.LocaliazedStringSearchableProperty(
                           this,
                           "Help Text",
                           () => HelpInformation.Description,
                           value => HelpInformation.Description = value,
                           ImageResourceKey,
                           new ToolGraphNodeSearchInfo(this, parents),
                           Search.SearchableProperty.PropertyCategory.Help),
                       new StringSearchableProperty(
                           this,
                           "Help Link",
                           () => HelpInformation.HelpLink,
                           value => HelpInformation.HelpLink = value,
                           ImageResourceKey,
                           new ToolGraphNodeSearchInfo(this, parents), Search.SearchableProperty.PropertyCategory.Help) 
                       { }
                   };
        }

        public override Search.SearchableProperty HighlightedProperty
        {
            get
            {
                return _highlightedProperty;
            }
            set
            {
                // Raises a plain property-changed notification without building an EditOperation.
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }
        #endregion

        #region ILocalizable
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Identifier.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // The new index comes from the parameter name's path and the default text. Assigning
            // through Identifier records an edit operation.
            this.Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider
                    .GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the localization index.
            this.Identifier = new LocalizedString(Identifier.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the current state, including IsShared from the base node, to the renderer.
            formatter.RenderCheckBox(_toolParameterName, Identifier, ReverseLogic, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
        }
    }
}
