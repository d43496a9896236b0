/*
 * Describes one round gauge in a tool graph that is bound to a single device parameter, and passes
 * its settings to a graph renderer in Specify. A gauge is built in one of four ways: from a
 * parameter descriptor, which supplies units, enumeration, limits and a help child; by copying
 * another gauge; from JSON through opt-in fields; or from binary SerializationInfo, which branches
 * on document version. Binary loading waits for the DeserializationFinished event before attaching
 * reference lines, legacy limits and help information, while JSON loading does its help step in an
 * OnDeserialized callback. Reference lines are kept both in Children and in a lazily built
 * collection that the AddChild and RemoveChild overrides keep in step.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Round Gauge Tree Node
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class RoundGaugePanelDescriptor : ToolGraph.Node, IControlDescriptor, ISpecificationChangeListener,
    ISearchable, ILocalizable, ICompatibleTypesFilterProvider, IVisualAttributesProvider, IImageResourceKeyProvider,
    IComponentIdentifierProvider, IUnitsProvider, Obtanix.DataAccess.IParameterAssociate, Obtanix.DataAccess.IDeviceAssociate
    {
        /// <summary>
        /// Filled only by the binary constructor for documents below version 29, then attached as
        /// children in BinaryDeserializationFinished.
        /// </summary>
        private List<ReferenceLine.ReferenceLine> _deserializedReferenceLines;
        /// <summary>
        /// These limits are used when the parameter descriptor defines no Minimum or Maximum.
        /// </summary>
        private const float DefaultMinValue = 0;
        private const float DefaultMaxValue = 100;

        #region RoundGaugePanelDescriptor JSON Deserialization serialized members

        /// <summary>
        /// With MemberSerialization.OptIn, Json.NET reads and writes only the [JsonProperty]
        /// fields. A key missing from a document leaves the field initializer's value in place,
        /// because the parameterless constructor runs first.
        /// </summary>
        [JsonProperty(PropertyName = "Identifier")]
        private LocalizedString _identifier;

        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds = new SerializableBounds(0, 0, 160, 180);

        [JsonProperty(PropertyName = "NumberFormat")]
        private NumberFormat _numberFormat;

        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// Passed unchanged to the renderer in Specify. The binary constructor reads it for every
        /// version, so that key must always be present.
        /// </summary>
        [JsonProperty(PropertyName = "Multiplier")]
        private float _multiplier = 1;

        [JsonProperty(PropertyName = "Units")]
        private LocalizedString _units = new LocalizedString(String.Empty);

        /// <summary>
        /// Starts as the shared null enumeration rather than null. SetEnumeration replaces it by
        /// passing the current value to LocalizedEnumeration.Get.
        /// </summary>
        [JsonProperty(PropertyName = "Enumeration")]
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        [JsonProperty(PropertyName = "SweepColor")]
        private SerializableColor _sweepColor = SweepDefaultColor;

        [JsonProperty(PropertyName = "NeedleColor")]
        private SerializableColor _needleColor = NeedleDefaultColor;

        [JsonProperty(PropertyName = "ForegroundColor")]
        private SerializableColor _foregroundColor = ForegroundDefaultColor;

        [JsonProperty(PropertyName = "FaceFill")]
        private SerializableGradient _faceFill = GaugeFaceDefaultFill;

        [JsonProperty(PropertyName = "ShowBorder")]
        private bool _showBorder = true;

        /// <summary>
        /// The minimum and maximum value sources are also added as tree children, so they take part
        /// in the node graph as well as being fields.
        /// </summary>
        [JsonProperty(PropertyName = "MinimumValue")]
        private DoubleValueSourceDescriptor _minimumValue;

        [JsonProperty(PropertyName = "MaximumValue")]
        private DoubleValueSourceDescriptor _maximumValue;

        /// <summary>
        /// StringEnumConverter writes the priority as its enum name instead of a number.
        /// </summary>
        [JsonProperty(PropertyName = "UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Default;

        #endregion

        /// <summary>
        /// Not serialized. It is set by SetParameterDescriptor, which is called from the descriptor
        /// constructor, the ParameterName setter and SpecificationChanged, and the copy constructor
        /// shares it. After deserialization it stays null until one of those paths assigns it, and
        /// the Units setter checks for that.
        /// </summary>
        private ParameterDescriptor _parameterDescriptor;

        /// <summary>
        /// Static readonly fields initialize in textual order, so this color must stay declared
        /// above GaugeFaceDefaultFill. Otherwise the default gradient would be built from null
        /// colors.
        /// </summary>
        private static readonly SerializableColor GaugeFaceDefaultColor = new SerializableColor(
            SerializableColor.KnownColor.White);
        public static readonly SerializableColor NeedleDefaultColor = new SerializableColor(
            SerializableColor.KnownColor.Red);
        public static readonly SerializableColor ForegroundDefaultColor = new SerializableColor(
            SerializableColor.KnownColor.Black);
        /// <summary>
        /// Both stops use the same white, so the default face looks like a uniform fill whatever
        /// the gradient direction.
        /// </summary>
        public static readonly SerializableGradient GaugeFaceDefaultFill = new SerializableLinearGradient(
            new SerializablePoint(1, 1), new SerializablePoint(2, 2), GaugeFaceDefaultColor,
            GaugeFaceDefaultColor);
        public static readonly SerializableColor SweepDefaultColor = new SerializableColor(
            SerializableColor.KnownColor.SteelBlue);

        /// <summary>
        /// The identifier, units and tool parameter name are rebuilt as new instances, and the
        /// value sources and reference lines come from DeepCopy. That lets the copy be edited or
        /// renamed without touching the source gauge. The other fields are assigned directly.
        /// </summary>
        private RoundGaugePanelDescriptor(RoundGaugePanelDescriptor other)
        {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _numberFormat = other._numberFormat;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _multiplier = other._multiplier;
            _units = new LocalizedString(other._units);
            _sweepColor = other._sweepColor;
            _needleColor = other._needleColor;
            _foregroundColor = other._foregroundColor;
            _faceFill = other._faceFill;
            _showBorder = other._showBorder;
            _parameterDescriptor = other._parameterDescriptor;
            _enumeration = other._enumeration;
            _minimumValue = other._minimumValue.DeepCopy();
            _maximumValue = other._maximumValue.DeepCopy();
            _updatePriority = other._updatePriority;

            // The limits are attached first, then each reference line, then a help child. The
            // AddChild override also inserts each copied line into ReferenceLines.
            AddChild(_minimumValue);
            AddChild(_maximumValue);

            foreach (ReferenceLine.ReferenceLine line in other.ReferenceLines)
            {
                AddChild(line.DeepCopy());
            }

            // The copied help information is paired with this gauge's own new ToolParameterName.
            AddChild(new SidHelpInformationDescriptor(other.HelpInformation, _toolParameterName));
        }

        /// <summary>
        /// Order matters here: _toolParameterName must be set before SetParameterDescriptor,
        /// because the enumeration lookup and the help child use it. The descriptor must be set
        /// before the limits are derived, because they read _parameterDescriptor.
        /// </summary>
        public RoundGaugePanelDescriptor(LocalizedString identifier, ToolParameterName toolParameterName,
            ParameterDescriptor parameterDescriptor,
            DataAccess.IDescriptorProvider descrPrvdr)
        {
            _toolParameterName = toolParameterName;
            _identifier = identifier;
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
            // If the descriptor has no Maximum, the result is a constant 100. A constant Maximum
            // of 250 gives a constant source of 250. Otherwise the source reads the named limit
            // parameter on this gauge's device. The minimum below follows the same rules with a
            // default of 0.
            _maximumValue = _parameterDescriptor.Maximum == null
                ? new DoubleValueSourceDescriptor(DefaultMaxValue)
                : (_parameterDescriptor.Maximum.IsConstant
                    ? new DoubleValueSourceDescriptor(_parameterDescriptor.Maximum.ConstantValue.AsDouble())
                    : new DoubleValueSourceDescriptor(_toolParameterName.DeviceName,
                        _parameterDescriptor.Maximum.ParameterName));
            _minimumValue = _parameterDescriptor.Minimum == null
                ? new DoubleValueSourceDescriptor(DefaultMinValue)
                : (_parameterDescriptor.Minimum.IsConstant
                    ? new DoubleValueSourceDescriptor(_parameterDescriptor.Minimum.ConstantValue.AsDouble())
                    : new DoubleValueSourceDescriptor(_toolParameterName.DeviceName,
                        _parameterDescriptor.Minimum.ParameterName));

            AddChild(_maximumValue);
            AddChild(_minimumValue);
        }

        #region Construction/Deconstruction/Disposal
        /// <summary>
        /// Used by Json.NET. Field initializers supply the defaults, the [JsonProperty] fields are
        /// then populated, and Deserialized adds the help information.
        /// </summary>
        [JsonConstructor]
        public RoundGaugePanelDescriptor()
        {}

        /// <summary>
        /// Object constructor used for deserializing.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected RoundGaugePanelDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // When the streaming context carries a ToolKitDocumentSerializationContext, its
            // Version selects between current and legacy layouts. When there is no context, the
            // current layout is assumed.
            var dsCtx = context.Context as ToolKitDocumentSerializationContext;

            // Documents after version 13 store a NumberFormat directly. Older ones store a
            // converter under "_format", and its NumberFormat is applied through the property
            // setter only once the whole document has finished loading.
            if (context.Context == null || dsCtx.Version > 13)
            {
                NumberFormat = info.Get<NumberFormat>("_numberFormat");
            }
            else
            {
                Version13FormatClassConverter formatClassConverter = info.Get<Version13FormatClassConverter>("_format");
                dsCtx.DeserializationFinished += ctx => NumberFormat = formatClassConverter.NumberFormat;
            }

            // Version 68 and later store SerializableBounds. Earlier bounds are converted from the
            // legacy Windows representation.
            if (dsCtx == null || dsCtx.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                _bounds = dsCtx.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
            }

            // This was changed in 29 to become the localized group and identifier, which is instead serialized as part
            // of the ToolGraph.Node base class.
            if (dsCtx == null || dsCtx.Version > 30)
            {
                // For example, a version 31 document takes this branch. A version 30 document
                // reads plain strings and wraps them without a localization index.
                _identifier = info.Get<LocalizedString>("_identifier");
                _units = info.Get<LocalizedString>("_units");
            }
            else
            {
                _identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
                _units = new LocalizedString(info.GetString("_roundGauge.Units"));
            }

            // This type used to be ParameterName, but it was changed to ToolParameterName in 30.
            if (info.CanGetValue("_roundGauge.ParameterName", typeof(ToolParameterName)))
            {
                _toolParameterName = (ToolParameterName) info.GetValue("_roundGauge.ParameterName",
                    typeof(ToolParameterName));
            }
                // In case we are serializing ParameterName, construct a tool parameter name with null device name instead.
            else
            {
                _toolParameterName = new ToolParameterName(null,
                    (ParameterName) info.GetValue("_roundGauge.ParameterName", typeof(ParameterName)));
            }

            // _updatePriority sometimes was not saved, so apply default.
            if (info.CanGetValue("_updatePriority", typeof(Priority)))
            {
                // If the key is absent, the Priority.Default initializer stays in effect.
                _updatePriority = info.Get<Priority>("_updatePriority");
            }

            // Categorical type pulled out as own class in Version 63.
            if (dsCtx != null && dsCtx.Version < 63)
            {
                // Before version 63, the limits were stored as plain floats and become constant
                // sources here. They are attached as children later, in
                // BinaryDeserializationFinished.
                _maximumValue = new DoubleValueSourceDescriptor(info.GetSingle("_roundGauge.MaximumValue"));
                _minimumValue = new DoubleValueSourceDescriptor(info.GetSingle("_roundGauge.MinimumValue"));
            }
            else
            {
                _maximumValue = info.Get<DoubleValueSourceDescriptor>("_maximumValue");
                _minimumValue = info.Get<DoubleValueSourceDescriptor>("_minimumValue");
            }

            _multiplier = info.GetSingle("_roundGauge.Multiplier");

            // Before version 29, reference lines were stored as flat indexed keys such as
            // "ReferenceLines[0].Value". They are rebuilt into a list here and attached to the
            // tree after loading finishes. A missing count means no lines.
            if (dsCtx != null && dsCtx.Version < 29)
            {
                _deserializedReferenceLines = new List<ReferenceLine.ReferenceLine>();
                int count = 0;

                if (info.Exists("ReferenceLines.Count"))
                {
                    count = info.GetInt32("ReferenceLines.Count");
                }

                ReferenceLine.ReferenceLine line = new ReferenceLine.ReferenceLine();
                for (int i = 0; i < count; i++)
                {
                    // The stored ValueSource type decides whether a line holds a constant value or
                    // follows a parameter.
                    if (info.GetValue("ReferenceLines[" + i + "].Type", typeof(ValueSource)).Equals(ValueSource.Constant))
                    {
                        line = new ReferenceLine.ReferenceLine(info.GetSingle("ReferenceLines[" + i + "].Value"));
                    }
                    else
                    {
                        // Changed in 29 to Tool Parameter Name; would always contain tool instance
                        if (dsCtx != null && dsCtx.Version < 28)
                        {
                            // Only the Name of the stored ParameterDescriptor is kept, paired with
                            // a null device name.
                            ParameterDescriptor pd =
                                (ParameterDescriptor) info.GetValue("ReferenceLines[" + i + "].ParameterDescriptor",
                                    typeof(ParameterDescriptor));
                            line = new ReferenceLine.ReferenceLine(new ToolParameterName(null, pd.Name));
                        }
                        else
                        {
                            ToolParameterName tpm = null;
                            // This uses the same ToolParameterName-or-ParameterName fallback as
                            // the gauge's own parameter name.
                            if (info.CanGetValue("ReferenceLines[" + i + "].ParameterName", typeof(ToolParameterName)))
                            {
                                tpm = (ToolParameterName) info.GetValue("ReferenceLines[" + i + "].ParameterName",
                                    typeof(ToolParameterName));
                            }
                            else
                            {
                                tpm = new ToolParameterName(null,
                                    (ParameterName) info.GetValue("ReferenceLines[" + i + "].ParameterName",
                                        typeof(ParameterName)));
                            }

                            if (tpm != null)
                            {
                                line = new ReferenceLine.ReferenceLine(tpm);
                            }
                        }

                        // Only parameter-linked lines read UpdateContinuously, so constant lines
                        // keep the ReferenceLine default.
                        line.UpdateContinuously = info.GetBoolean("ReferenceLines[" + i + "].UpdateContinuously");
                    }

                    // Every line's color is converted from the legacy Windows color stored under
                    // its ThresholdColor key. dsCtx is known to be non-null here because of the
                    // enclosing version check.
                    line.ReferenceLineColor = dsCtx.LegacyUIDeserializer.DeserializeWindowsColor(info,
                        "ReferenceLines[" + i + "].ThresholdColor");

                    _deserializedReferenceLines.Add(line);
                }
            }

            // Version 36 added the enumeration, so older documents fall back to the null
            // enumeration.
            if (context.Context == null || dsCtx.Version >= 36)
            {
                _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            }
            else
            {
                _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            }

            if (context.Context == null || dsCtx.Version >= 43)
            {
                // The "_roundGauge.*" keys must match those written by GetObjectData exactly,
                // because stored documents are read by those names. Documents before version 43
                // have only needle and sweep colors, which are converted from legacy colors. Face
                // fill, foreground color and border then keep their initializer defaults.
                _faceFill = (SerializableGradient) info.GetValue("_roundGauge.FaceFill", typeof(SerializableGradient));
                _needleColor =
                    (SerializableColor) info.GetValue("_roundGauge.NeedleColor", typeof(SerializableColor));
                _sweepColor = (SerializableColor) info.GetValue("_roundGauge.SweepColor", typeof(SerializableColor));
                _foregroundColor =
                    (SerializableColor) info.GetValue("_roundGauge.ForegrondColor", typeof(SerializableColor));
                _showBorder = info.GetBoolean("_showBorder");
            }
            else
            {
                _needleColor = dsCtx.LegacyUIDeserializer.DeserializeWindowsColor(info, "_roundGauge.NeedleColor");
                _sweepColor = dsCtx.LegacyUIDeserializer.DeserializeWindowsColor(info, "_roundGauge.SweepColor");
            }

            if (dsCtx != null)
            {
                // Attaching children is deferred to the event that fires once the whole document
                // has been read.
                dsCtx.DeserializationFinished += BinaryDeserializationFinished;
            }
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            // Runs only for JSON loading. The binary path performs the same help-information step
            // in BinaryDeserializationFinished.
            if (context.UsingJsonSerialization())
            {
                AddSidHelpInformationDescriptor(_toolParameterName, false);
            }
        }

        /// <summary>
        /// Attaches in order: the deferred reference lines, then the limits for documents below
        /// version 63, then the help information.
        /// </summary>
        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            if (_deserializedReferenceLines != null)
            {
                foreach (ReferenceLine.ReferenceLine line in _deserializedReferenceLines)
                {
                    AddChild(line);
                }
            }

            if (context.Version < 63)
            {
                // Need to do this to make sure the value sources become added to RoundGaugePanelDescriptor.
                AddChild(_maximumValue);
                AddChild(_minimumValue);
            }

            AddSidHelpInformationDescriptor(_toolParameterName, false);
        }


        /// <summary>
        /// Writes the current layout under the keys that the newest branches of the deserialization
        /// constructor read.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_identifier", _identifier);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_roundGauge.ParameterName", _toolParameterName);
            info.AddValue("_maximumValue", _maximumValue);
            info.AddValue("_minimumValue", _minimumValue);
            info.AddValue("_roundGauge.Multiplier", _multiplier);
            info.AddValue("_units", _units);
            info.AddValue("_roundGauge.SweepColor", _sweepColor);
            info.AddValue("_roundGauge.NeedleColor", _needleColor);
            info.AddValue("_roundGauge.ForegrondColor", _foregroundColor);
            info.AddValue("_roundGauge.FaceFill", _faceFill);
            info.AddValue("_showBorder", _showBorder);
            info.AddValue("_enumeration", _enumeration);
            info.AddValue("_updatePriority", _updatePriority);
        }

        public override void Dispose()
        {
            // Detaches from the enumeration's Changed event so the enumeration no longer calls
            // back into a disposed node.
            UnsubscribeEnumerationChanged();

            base.Dispose();
        }
        #endregion
        #region Properties

        public string DefaultPropertyName
        {
            get { return "Identifier"; }
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // Each setter builds its edit operation from the old value before overwriting the
                // field. Reversing these steps would record the new value as both old and new.
                var op = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(op);
            }
        }
        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation receives the current bounds and a new bounds made from the new
                // location and the unchanged Size. Size does the mirror image.
                var op = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                var op = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(op);
            }
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                var op = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
                _numberFormat = value;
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

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name returns early, so no edit operation or change signal is
                // produced.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                ToolParameterName tpm = new ToolParameterName(_toolParameterName.DeviceName, value);
                ToolDeviceToSidSpecificationsMaps descrPrvdr =
                    (ToolDeviceToSidSpecificationsMaps) GetService(typeof(ToolDeviceToSidSpecificationsMaps));
                // The new name is resolved on the current device through the
                // ToolDeviceToSidSpecificationsMaps service. An unknown name throws before any
                // field changes, leaving the gauge as it was.
                ParameterDescriptor descriptor = descrPrvdr.ParameterDescriptor(tpm);
                if (descriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // Update parameter descriptor, enumeration, and MinimumValue/MaximumValue.
                SetParameterDescriptor(descriptor, descrPrvdr);
                // SetParameterDescriptor has already run and may have set Units through its own
                // setter, so one rename can signal more than one change.
                EditOperation<ParameterName> op = new EditOperation<ParameterName>(this, "ParameterName",
                    _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(op);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, this setter does no equality check and does not re-resolve
                // the parameter descriptor.
                EditOperation<DeviceName> op = new EditOperation<DeviceName>(this, "DeviceName",
                    _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// The limits are read-only references to child nodes, so they are edited in place rather
        /// than replaced.
        /// </summary>
        public DoubleValueSourceDescriptor MinimumValue
        {
            get { return _minimumValue; }
        }

        public DoubleValueSourceDescriptor MaximumValue
        {
            get { return _maximumValue; }
        }

        public float Multiplier
        {
            get { return _multiplier; }
            set
            {
                var op = new EditOperation<float>(this, "Multiplier", _multiplier, value);
                _multiplier = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString Units
        {
            get { return _units; }
            set
            {
                // We cannot change the units as they are assigned by a string in the SID.
                // This was put into place because a user was creating a schema to overwrite the SID with incorrect units, wich we cannot support.
                if (_parameterDescriptor != null && !string.IsNullOrEmpty(_parameterDescriptor.Units) &&
                    !value.DefaultText.Equals(_parameterDescriptor.Units))
                {
                    throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", _parameterDescriptor.Name.DisplayName));
                }

                var op = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableColor SweepColor
        {
            get { return _sweepColor; }
            set
            {
                var op = new EditOperation<SerializableColor>(this, "SweepColor", _sweepColor, value);
                _sweepColor = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableColor NeedleColor
        {
            get { return _needleColor; }
            set
            {
                var op = new EditOperation<SerializableColor>(this, "NeedleColor", _needleColor, value);
                _needleColor = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableColor ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                var op = new EditOperation<SerializableColor>(this, "ForegroundColor", _foregroundColor, value);
                _foregroundColor = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableGradient FaceFill
        {
            get { return _faceFill; }
            set
            {
                var op = new EditGradientOperation(this, "FaceFill", _faceFill, value);
                _faceFill = value;
                SignalPropertyChanged(op);
            }
        }

        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                var op = new EditOperation<bool>(this, "ShowBorder", _showBorder, value);
                _showBorder = value;
                SignalPropertyChanged(op);
            }
        }

        public ObservableCollection<ReferenceLine.ReferenceLine> ReferenceLines
        {
            get
            {
                if (_referenceLines == null)
                {
                    // Built once, on first access, from the ReferenceLine children. After that the
                    // AddChild and RemoveChild overrides keep it in step rather than rebuilding
                    // it.
                    _referenceLines = new ObservableCollection<ReferenceLine.ReferenceLine>(Children
                        .Where(node => node is ReferenceLine.ReferenceLine)
                        .Cast<ReferenceLine.ReferenceLine>());
                }

                return _referenceLines;
            }
        }

        ObservableCollection<ReferenceLine.ReferenceLine> _referenceLines;

        public SidHelpInformationDescriptor HelpInformation
        {
            // Returns the first help child, or null if there is none.
            get { return (SidHelpInformationDescriptor) Children.FirstOrDefault(child => child is SidHelpInformationDescriptor); }
        }

        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
        }

        public System.Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Only float, integer and fixed-real parameters can drive a round gauge.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(FloatDescriptor), typeof(IntegerDescriptor), typeof(FixedRealDescriptor));
            }
        }

        /// <summary>
        /// The handler is detached from the old enumeration before SetEnumeration replaces it, then
        /// attached to the new one. Otherwise it would stay on the old enumeration or miss the new
        /// one. Units go through the setter after _parameterDescriptor is assigned, so its SID
        /// check compares equal text and passes. A help child is added only if none exists yet.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor descriptor, DataAccess.IDescriptorProvider descrPrvdr)
        {
            _parameterDescriptor = descriptor;

            UnsubscribeEnumerationChanged();

            SetEnumeration(descrPrvdr);

            SubscribeEnumerationChanged();

            if (!String.IsNullOrEmpty(_parameterDescriptor.Units))
            {
                Units = new LocalizedString(_parameterDescriptor.Units);
            }

            if (HelpInformation == null)
            {
                AddChild(new SidHelpInformationDescriptor(_toolParameterName)); // Help parameter is always from the instance ID.
            }
        }

        private void SetEnumeration(DataAccess.IDescriptorProvider descrPrvdr)
        {
            ParameterDescriptor descriptorForEnum = _parameterDescriptor;

            // May be linked to another parameter; if so, need to lookup source's enumeration.
            ExpressionDescriptor expressionDescr = _parameterDescriptor.ExpressionDescriptor;

            // If this parameter is an expression linked to another parameter on the same device,
            // that source parameter's enumeration is used. If the source cannot be found, the
            // gauge's own descriptor is used.
            if (expressionDescr != null)
            {
                ToolParameterName tpm = new ToolParameterName(_toolParameterName.DeviceName,
                    expressionDescr.ParameterName);
                ParameterDescriptor descriptor = descrPrvdr.ParameterDescriptor(tpm);
                if (descriptor != null)
                {
                    descriptorForEnum = descriptor;
                }
            }

            _enumeration = LocalizedEnumeration.Get(_enumeration, descriptorForEnum);
        }

        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
            IUserMessages specificationChangedReport)
        {
            // A null or unchanged descriptor leaves the gauge alone. This path does not recompute
            // the minimum and maximum.
            ParameterDescriptor descriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);

            if (descriptor != null && !descriptor.Equals(_parameterDescriptor))
            {
                SetParameterDescriptor(descriptor, toolDeviceToSidSpecificationsMaps);
            }
        }

        public string ContainerName
        {
            get { return Identifier.ToString(); }
        }

        public string ImageResourceKey
        {
            get { return "GaugeTreeXAML"; }
        }

        public string DisplayName
        {
            // GetDisplayName combines the identifier text with the parameter's display name.
            get { return GetDisplayName(Identifier.ToString(), ParameterName.DisplayName); }
        }

        #endregion

        #region Searching
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            List<SearchableProperty> properties = new List<SearchableProperty>();
            // Each getter and setter lambda goes through the public property, so replacements made
            // by search record edit operations and pass the same checks. For example, a Units
            // replacement can throw for SID-assigned units.
            properties.Add(new LocaliazedStringSearchableProperty(this, "Identifier", () => Identifier, value => Identifier = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier));
            properties.Add(new LocaliazedStringSearchableProperty(this, "Units", () => Units, value => Units = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units));
            properties.Add(new ParameterNameSearchableProperty(this, "ParameterName", () => ParameterName, value => ParameterName = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName));
            // The help entries read HelpInformation each time they are invoked rather than
            // capturing it once.
            properties.Add(new LocaliazedStringSearchableProperty(this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));
            properties.Add(new StringSearchableProperty(this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help));

            return properties;
        }

        private SearchableProperty _highlightedProperty;

        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            // Uses the name-only change signal, so no edit operation is created for highlighting.
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged("HighlightedProperty");
            }
        }
        #endregion

        #region Localizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Collects the indices of the identifier, the units and every enumeration entry.
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        public void AssignLocalizationIndices()
        {
            // Indices are keyed by the parameter name's array form together with the default text.
            // Both strings are assigned through setters, so each produces an edit operation and
            // Units still passes the SID check.
            Identifier = new LocalizedString(Identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds each string from its default text alone, without an index.
            Identifier = new LocalizedString(_identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }
        #endregion

        #region Tree Methods
        public override void AddChild(IToolGraphNode child)
        {
            // The line is inserted at its position among the ReferenceLine children. For example,
            // with children [max, min, lineA, help], appending lineB gives [lineA, lineB], so
            // lineB is inserted at index 1. If the cache had not been built yet,
            // ContainsReferenceLine builds it from Children already holding the line, which skips
            // the insert and avoids a duplicate.
            base.AddChild(child);

            ReferenceLine.ReferenceLine line = child as ReferenceLine.ReferenceLine;
            if (line != null && !ContainsReferenceLine(line))
            {
                ReferenceLines.Insert(Children.Where(node => node is ReferenceLine.ReferenceLine).ToList().IndexOf(child), line);
            }
        }

        public override void RemoveChild(IToolGraphNode child)
        {
            // Mirrors AddChild: after base removal, the line is dropped from the cached collection
            // if it is there.
            base.RemoveChild(child);

            ReferenceLine.ReferenceLine line = child as ReferenceLine.ReferenceLine;
            if (line != null && ContainsReferenceLine(line))
            {
                ReferenceLines.Remove(line);
            }
        }

        public override bool CanMoveChildDown(IToolGraphNode child)
        {
            // Children of a gauge cannot be reordered, in either direction.
            return false;
        }

        public override bool CanMoveChildUp(IToolGraphNode child)
        {
            return false;
        }
        #endregion

        #region Delegates
        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            // Forwards any change inside the enumeration as a change to this gauge's Enumeration
            // property.
            SignalPropertyChanged("Enumeration");
        }

        private void SubscribeEnumerationChanged()
        {
            if (_enumeration != null)
            {
                _enumeration.Changed += EnumerationChanged;
            }
        }

        private void UnsubscribeEnumerationChanged()
        {
            if (_enumeration != null)
            {
                _enumeration.Changed -= EnumerationChanged;
            }
        }
        #endregion

        #region IToolGraphNode Implementation

        /// <summary>
        /// IsShared comes from the base node. The identifier, limits, formatting, colors and
        /// placement are passed as they currently stand.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            // Note: Name is now the Localized Identifer as of Version 29.
            formatter.RenderRoundGauge(_toolParameterName, Identifier, MinimumValue, MaximumValue, Multiplier, NumberFormat,
                Units, NeedleColor, SweepColor, Location, Size, IsShared, UpdatePriority);
        }
        #endregion
        private bool ContainsReferenceLine(ReferenceLine.ReferenceLine referenceLine)
        {
            // Compares with == against the cached collection. Calling this forces the lazy build
            // of ReferenceLines.
            return ReferenceLines.FirstOrDefault(refLine => refLine == referenceLine) != null;
        }
    }
}
