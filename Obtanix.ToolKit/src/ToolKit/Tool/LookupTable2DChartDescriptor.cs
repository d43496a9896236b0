/*
 * Holds the settings for a chart that plots a one-index lookup-table parameter: labels, units,
 * number formats, output scale, colours, bounds and update priorities, all tied to a device and
 * parameter name. The matching LookupTableDescriptor is looked up through the
 * ToolDeviceToSidSpecificationsMaps service, and SetDescriptor copies its units into the chart and
 * points two help-information child nodes at its index and output arrays. Most property setters
 * build an edit operation holding the old and new values before writing the field, then pass it to
 * SignalPropertyChanged. The object can be persisted in two ways: opt-in JSON fields fixed up in
 * Deserialized, or GetObjectData paired with the SerializationInfo constructor. A parameter-name
 * change made here is broadcast through SynchronizationRequsted so that other
 * IParameterNameSynchronizer instances can follow it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class LookupTable2DChartDescriptor : Node, IControlDescriptor, ILayoutPropertyProvider, IScalePropertyProvider, IParameterNameSynchronizer
    {
        /// <summary>
        /// Device and parameter pair the chart is bound to; its parameter part is what
        /// ParameterName exposes and what descriptors are resolved from, and its device part names
        /// both help-information children.
        /// </summary>
        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Not serialized by either path, so after loading it stays null until SetDescriptor runs;
        /// several places use ?. on it for that reason.
        /// </summary>
        private LookupTableDescriptor _parameterDescriptor;

        [JsonProperty(PropertyName = "UpdateOutputContinuously")]
        private bool _updateOutputContinuously;

        [JsonProperty(PropertyName = "UpdateIndexContinuously")]
        private bool _updateIndexContinuously;

        [JsonProperty(PropertyName = "IndexLabel")]
        private LocalizedString _indexLabel;

        [JsonProperty(PropertyName = "OutputLabel")]
        private LocalizedString _outputLabel;

        [JsonProperty(PropertyName = "IndexNumberFormat")]
        private NumberFormat _indexNumberFormat;

        [JsonProperty(PropertyName = "OutputNumberFormat")]
        private NumberFormat _outputNumberFormat;

        [JsonProperty(PropertyName = "AutoScale")]
        private bool _autoScale;

        [JsonProperty(PropertyName = "OutputScaleLow")]
        private float _outputScaleLow;

        /// <summary>
        /// Starts at 100 so that the default pair (0, 100) already satisfies the strict low &lt;
        /// high check enforced by the ScaleLow and ScaleHigh setters.
        /// </summary>
        [JsonProperty(PropertyName = "OutputScaleHigh")]
        private float _outputScaleHigh = 100;

        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds;

        /// <summary>
        /// StringEnumConverter writes the priority by enum name rather than by number.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateInputParameterPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateInputParameterPriority = Priority.Idle;

        [JsonProperty(PropertyName = "UpdateOutputPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateOutputPriority = Priority.Idle;

        [JsonProperty(PropertyName = "UpdateIndexPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateIndexPriority = Priority.Idle;

        /// <summary>
        /// Initialized to empty text so the units are never null on instances that never receive
        /// units from a descriptor.
        /// </summary>
        [JsonProperty(PropertyName = "IndexUnits")]
        private LocalizedString _indexUnits = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "OutputUnits")]
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "IndexHelpInformation")]
        private SidHelpInformationDescriptor _indexHelpInformation;

        [JsonProperty(PropertyName = "OutputHelpInformation")]
        private SidHelpInformationDescriptor _outputHelpInformation;

        /// <summary>
        /// Stored as an opaque object; it is copied by reference and passed through both
        /// serializers as is.
        /// </summary>
        [JsonProperty(PropertyName = "LayoutProperties")]
        private object _layoutProperties;

        [JsonProperty(PropertyName = "PenColor")]
        private SerializableColor _penColor = new SerializableColor(0xFF128CFF);

        [JsonProperty(PropertyName = "OperatingPointColor")]
        private SerializableColor _operatingPointColor = new SerializableColor(SerializableColor.KnownColor.Yellow);

        /// <summary>
        /// Private copy constructor. Labels, units and the parameter name get fresh instances,
        /// while the number formats, layout properties, colours and the descriptor are shared with
        /// the source by reference. Bounds are not copied, so the copy starts with default bounds.
        /// </summary>
        private LookupTable2DChartDescriptor(LookupTable2DChartDescriptor descriptor)
        {
            _indexLabel = new LocalizedString(descriptor._indexLabel);
            _outputLabel = new LocalizedString(descriptor._outputLabel);
            _indexUnits = new LocalizedString(descriptor._indexUnits);
            _outputUnits = new LocalizedString(descriptor._outputUnits);
            _updateIndexContinuously = descriptor._updateIndexContinuously;
            _updateOutputContinuously = descriptor._updateOutputContinuously;
            _updateIndexPriority = descriptor._updateIndexPriority;
            _updateOutputPriority = descriptor._updateOutputPriority;
            _updateInputParameterPriority = descriptor._updateInputParameterPriority;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _indexNumberFormat = descriptor._indexNumberFormat;
            _outputNumberFormat = descriptor._outputNumberFormat;
            _autoScale = descriptor._autoScale;
            _outputScaleLow = descriptor._outputScaleLow;
            _outputScaleHigh = descriptor._outputScaleHigh;
            _layoutProperties = descriptor._layoutProperties;
            _penColor = descriptor._penColor;
            _operatingPointColor = descriptor._operatingPointColor;
            // Each help-information child is built from the source's child plus a name pointing at
            // index array 0 or the output array; with no descriptor the ?. leaves the parameter
            // part null.
            _indexHelpInformation = new SidHelpInformationDescriptor(descriptor.IndexHelpInformation,
                new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name));
            AddChild(_indexHelpInformation);
            _outputHelpInformation = new SidHelpInformationDescriptor(descriptor.OutputHelpInformation,
                new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name));
            AddChild(_outputHelpInformation);
            // A new PlotScale is created for the copy rather than sharing the source's.
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTable2DChartDescriptor"/> class.
        /// </summary>
        /// <param name="indexLabel">the label for the index axis</param>
        public LookupTable2DChartDescriptor(LocalizedString indexLabel, LocalizedString outputLabel, ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // Must be assigned before SetDescriptor, which reads DeviceName from it to name the
            // help-information children.
            _toolParameterName = toolParameterName;
            // SetDescriptor goes through the IndexUnits and OutputUnits setters, so units from the
            // descriptor are recorded as edit operations during construction.
            SetDescriptor(parameterDescriptor);

            _indexLabel = indexLabel;
            _outputLabel = outputLabel;

            // The scale is seeded only when the output array declares both a minimum and a
            // maximum.
            if (_parameterDescriptor != null && _parameterDescriptor.OutputArrayDescriptor.Minimum != null && _parameterDescriptor.OutputArrayDescriptor.Maximum != null)
            {
                // Any exception while reading or converting the limits is swallowed, leaving
                // whichever scale values were already applied.
                try
                {
                    // Low is set before high because each setter silently ignores out-of-order
                    // values. With the defaults (0, 100) and limits 10 and 50, both apply. With
                    // limits 200 and 300, ScaleLow=200 is ignored because 200 >= 100, then
                    // ScaleHigh=300 applies, which leaves (0, 300).
                    ScaleLow = _parameterDescriptor.OutputArrayDescriptor.Minimum.ConstantValue.AsFloat();
                    ScaleHigh = _parameterDescriptor.OutputArrayDescriptor.Maximum.ConstantValue.AsFloat();
                    // Auto-scale is turned on only when the seeded range equals the data type's
                    // full default range.
                    AutoScale = IsOutputScaleAtMaximumRange;
                }
                catch
                {
                    // ignored
                }
            }
            // The scale object is created only after the scale fields have been seeded.
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// Used by Json.NET, which fills the opt-in fields directly; the help-information children
        /// and OutputScale are then restored in Deserialized.
        /// </summary>
        [JsonConstructor]
        public LookupTable2DChartDescriptor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTable2DChartDescriptor"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        protected LookupTable2DChartDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Keys must match those written by GetObjectData. The input-parameter priority, the
            // bounds and both help-information entries are optional, so streams without them still
            // load.
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _indexLabel = info.Get<LocalizedString>("IndexLabel");
            _outputLabel = info.Get<LocalizedString>("OutputLabel");
            _indexUnits = info.Get<LocalizedString>("IndexUnits");
            _outputUnits = info.Get<LocalizedString>("OutputUnits");
            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateIndexContinuously = info.GetBoolean("UpdateIndexContinuously");
            _updateOutputPriority = info.Get<Priority>("_updateOutputPriority");
            _updateIndexPriority = info.Get<Priority>("_updateIndexPriority");
            // When the key is absent the field keeps its initializer value, Priority.Idle.
            if(info.Exists("_updateInputParameterPriority"))
            {
                _updateInputParameterPriority = info.Get<Priority>("_updateInputParameterPriority");
            }
            // When the key is absent the bounds keep their default value.
            if(info.Exists("Bounds"))
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            _indexNumberFormat = info.Get<NumberFormat>("IndexNumberFormat");
            _outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");
            _layoutProperties = info.Get<object>("_layoutProperties");
            _penColor = info.Get<SerializableColor>("_penColor");
            _operatingPointColor = info.Get<SerializableColor>("_operatingPointColor");
            _autoScale = info.GetBoolean("_autoScale");
            _outputScaleLow = info.GetSingle("_outputScaleLow");
            _outputScaleHigh = info.GetSingle("_outputScaleHigh");

            // GetObjectData writes a help-information entry only when its IncludeInSerialization
            // is true, so a missing entry is rebuilt here.
            if(info.Exists("_indexHelpInformation"))
            {
                _indexHelpInformation = info.Get<SidHelpInformationDescriptor>("_indexHelpInformation");
            }
            else
            {
                // _parameterDescriptor has not been assigned in this constructor, so the rebuilt
                // name carries only the device. UseSidDescription is switched off for these
                // rebuilt entries, unlike the ones SetDescriptor creates.
                _indexHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false };
                AddChild(_indexHelpInformation);
            }

            if(info.Exists("_outputHelpInformation"))
            {
                _outputHelpInformation = info.Get<SidHelpInformationDescriptor>("_outputHelpInformation");
            }
            else
            {
                _outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false };
                AddChild(_outputHelpInformation);
            }
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// Runs after any deserialization, but acts only for JSON contexts; the binary path does
        /// the same repair in the SerializationInfo constructor.
        /// </summary>
        [OnDeserialized]
        // ReSharper disable once UnusedMember.Global
        public void Deserialized(StreamingContext context)
        {
            if(context.UsingJsonSerialization())
            {
                // A help-information field missing from the JSON input is recreated the same way
                // as in the binary path: no SID description, and the parameter part taken from the
                // descriptor when one is present.
                if(_indexHelpInformation == null)
                {
                    _indexHelpInformation = new SidHelpInformationDescriptor(
                        new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false };
                    AddChild(_indexHelpInformation);
                }

                if(_outputHelpInformation == null)
                {
                    _outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false };
                    AddChild(_outputHelpInformation);
                }
                // OutputScale is not a JSON property, so it has to be recreated after every JSON
                // load.
                OutputScale = new PlotScale(this);
            }
        }

        /// <summary>
        /// Writes the binary form. The key names are shared with the SerializationInfo constructor,
        /// so renaming a key here requires the same change there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("IndexLabel", _indexLabel);
            info.AddValue("OutputLabel", _outputLabel);
            info.AddValue("IndexUnits", _indexUnits);
            info.AddValue("OutputUnits", _outputUnits);
            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("UpdateIndexContinuously", _updateIndexContinuously);
            info.AddValue("IndexNumberFormat", _indexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);
            info.AddValue("_updateOutputPriority", _updateOutputPriority);
            info.AddValue("_updateIndexPriority", _updateIndexPriority);
            info.AddValue("_updateInputParameterPriority", _updateInputParameterPriority);
            info.AddValue("_layoutProperties", _layoutProperties);
            info.AddValue("_penColor", _penColor);
            info.AddValue("_operatingPointColor", _operatingPointColor);
            info.AddValue("_autoScale", _autoScale);
            info.AddValue("_outputScaleLow", _outputScaleLow);
            info.AddValue("_outputScaleHigh", _outputScaleHigh);
            // The help-information fields are dereferenced here, so both must be set before
            // serializing. Each entry is written only when it opts in, which is why the reader
            // checks Exists.
            if(_indexHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_indexHelpInformation", _indexHelpInformation);
            }
            if(_outputHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_outputHelpInformation", _outputHelpInformation);
            }
        }

        /// <summary>
        /// default property name to show
        /// </summary>
        public string DefaultPropertyName => string.Empty;

        /// <summary>
        /// Chart position within its bounds. The setter records an edit operation that holds the
        /// prior bounds and a new bounds made of the value and the current Size.
        /// </summary>
        public SerializablePoint Location
        {
            get => _bounds.Location;
            set
            {
                // The operation is built before the field changes so that it captures the bounds
                // as they were.
                var operation = new EditBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableSize Size
        {
            get => _bounds.Size;
            set
            {
                // Mirrors Location: the new bounds combine the current Location with the new size.
                var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // A direct set is not a synchronization, so it is skipped when the name is unchanged
            // and raises SynchronizationRequsted when it does change.
            set { SetParameterName(value, false); }
        }

        /// <summary>
        /// The descriptor is resolved first, so an unknown name throws ArgumentException before any
        /// state changes. The equality shortcut applies only outside synchronization, which lets a
        /// synchronizing call re-apply the descriptor even when the name already matches. The event
        /// is raised only for changes that did not come from synchronizing, which keeps propagation
        /// from echoing back and forth.
        /// </summary>
        private void SetParameterName(ParameterName newParameterName, bool isSynchronizing)
        {
            if (_toolParameterName.ParameterName.Equals(newParameterName) && !isSynchronizing)
            {
                return;
            }

            LookupTableDescriptor descriptor = GetDescriptor(newParameterName);
            if (descriptor == null)
            {
                throw new ArgumentException("Invalid ParameterName");
            }

            SetDescriptor(descriptor);

            // The edit operation captures the old name before the field is overwritten.
            var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, newParameterName);
            _toolParameterName.ParameterName = newParameterName;
            SignalPropertyChanged(operation);
            if (!isSynchronizing)
            {
                SynchronizationRequsted?.Invoke(this);
            }
        }

        public event Action<IParameterNameSynchronizer> SynchronizationRequsted;

        /// <summary>
        /// The second argument is true only when the source is another synchronizer. Passing this
        /// object itself behaves like a normal ParameterName set: it returns early if the name is
        /// unchanged and raises the event if it changes.
        /// </summary>
        public void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer)
        {
            SetParameterName(parameterNameSynchronizer.ParameterName, !parameterNameSynchronizer.Equals(this));
        }

        /// <summary>
        /// Builds the name from the current device and the candidate parameter, then asks the
        /// specification map, obtained as a service, for its lookup table; a null result is
        /// rejected by SetParameterName.
        /// </summary>
        private LookupTableDescriptor GetDescriptor(ParameterName parameterName)
        {
            var toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, parameterName);
            return ((ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps))).LookupTableDescriptor(toolParameterName);
        }

        /// <summary>
        /// Changing the device rewrites only the name; the descriptor and the help-information
        /// names keep their values until SetDescriptor runs again.
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Like most setters below, this does not skip unchanged values, so assigning the same
        /// value still records an edit operation.
        /// </summary>
        public NumberFormat OutputNumberFormat
        {
            get => _outputNumberFormat;
            set
            {
                var operation = new EditOperation<NumberFormat>(this, nameof(OutputNumberFormat), _outputNumberFormat, value);
                _outputNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat IndexNumberFormat
        {
            get => _indexNumberFormat;
            set
            {
                var operation = new EditOperation<NumberFormat>(this, nameof(IndexNumberFormat), _indexNumberFormat, value);
                _indexNumberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateIndexContinuously
        {
            get => _updateIndexContinuously;
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateIndexContinuously), _updateIndexContinuously, value);
                _updateIndexContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateOutputContinuously
        {
            get => _updateOutputContinuously;
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateOutputContinuously), _updateOutputContinuously, value);
                _updateOutputContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateIndexPriority
        {
            get => _updateIndexPriority;
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateIndexPriority), _updateIndexPriority, value);
                _updateIndexPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateOutputPriority
        {
            get => _updateOutputPriority;
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateOutputPriority), _updateOutputPriority, value);
                _updateOutputPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdateInputParameterPriority
        {
            get => _updateInputParameterPriority;
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdateInputParameterPriority), _updateInputParameterPriority, value);
                _updateInputParameterPriority = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString IndexLabel
        {
            get => _indexLabel;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(IndexLabel), _indexLabel, value);
                _indexLabel = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputLabel
        {
            get => _outputLabel;
            set
            {
                var operation = new EditOperation<LocalizedString>(this, nameof(OutputLabel), _outputLabel, value);
                _outputLabel = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// When the descriptor defines index units, only a value whose DefaultText equals them is
        /// accepted, and anything else throws. SetDescriptor assigns exactly those units, so its
        /// own call passes. Empty SID units allow any value.
        /// </summary>
        public LocalizedString IndexUnits
        {
            get => _indexUnits;
            set
            {
                // Only index array 0 is consulted, which matches the single-index filter in
                // CompatibleDescriptorFilter.
                if(_parameterDescriptor != null && !string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units) && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units))
                {
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");
                }
                var operation = new EditOperation<LocalizedString>(this, nameof(IndexUnits), _indexUnits, value);
                _indexUnits = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputUnits
        {
            get => _outputUnits;
            set
            {
                // Same rule as IndexUnits, applied to the output array's units.
                if(_parameterDescriptor != null && !string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units) && !value.DefaultText.Equals(_parameterDescriptor.OutputArrayDescriptor.Units))
                {
                    throw new ArgumentException("The units for the output are assigned in the SID and cannot be changed.");
                }
                var operation = new EditOperation<LocalizedString>(this, nameof(OutputUnits), _outputUnits, value);
                _outputUnits = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// An unchanged value returns before an operation is created. A change also signals
        /// OutputScale so that scale consumers refresh.
        /// </summary>
        public bool AutoScale
        {
            get { return _autoScale; }
            set
            {
                if (_autoScale == value)
                {
                    return;
                }
                var operation = new EditOperation<bool>(this, nameof(AutoScale), _autoScale, value);
                _autoScale = value;
                SignalPropertyChanged(operation);
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// The high end must stay strictly above the low end. With low 0 and high 100, assigning 0
        /// or 100 is ignored and 150 is applied. Rejected values are dropped without an exception.
        /// </summary>
        public float ScaleHigh
        {
            get { return _outputScaleHigh; }
            set
            {
                if (value <= _outputScaleLow || value == _outputScaleHigh)
                {
                    return;
                }
                var operation = new EditOperation<float>(this, nameof(ScaleHigh), _outputScaleHigh, value);
                _outputScaleHigh = value;
                SignalPropertyChanged(operation);
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// The low end must stay strictly below the high end. With (0, 100), assigning 100 or 0 is
        /// ignored and 20 is applied. A change also signals OutputScale.
        /// </summary>
        public float ScaleLow
        {
            get { return _outputScaleLow; }
            set
            {
                if (value >= _outputScaleHigh || value == _outputScaleLow)
                {
                    return;
                }
                var operation = new EditOperation<float>(this, nameof(ScaleLow), _outputScaleLow, value);
                _outputScaleLow = value;
                SignalPropertyChanged(operation);
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// Created by each non-JSON constructor and re-created after JSON loads, always bound to
        /// this instance.
        /// </summary>
        public PlotScale OutputScale { get; private set; }

        public object LayoutProperties
        {
            get { return _layoutProperties; }
            set
            {
                // The layout object is stored by reference, so the operation holds the previous
                // and new references, not copies.
                EditOperation<object> operation = new EditOperation<object>(this, nameof(LayoutProperties), _layoutProperties, value);
                _layoutProperties = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Line color on plot.
        /// </summary>
        public SerializableColor PenColor
        {
            get { return _penColor; }
            set
            {
                // Equal colours return early, so no edit operation is recorded for a no-op
                // assignment.
                if (_penColor == value) { return; }

                var operation =
                    new EditOperation<SerializableColor>
                        (this, nameof(PenColor), _penColor, value);

                _penColor = value;
                SignalPropertyChanged(operation);
            }
        }

        public SerializableColor OperatingPointColor
        {
            get { return _operatingPointColor; }
            set
            {
                if (_operatingPointColor == value) { return; }

                var operation = new EditOperation<SerializableColor>(this, nameof(OperatingPointColor), _operatingPointColor, value);

                _operatingPointColor = value;
                SignalPropertyChanged(operation);
            }
        }

        private SearchableProperty _highlightedProperty;
        /// <summary>
        /// Only a change notification is raised; no edit operation is recorded for the highlight.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get => _highlightedProperty;
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        /// <summary>
        /// True only when the data type supplies both default range limits and ScaleLow and
        /// ScaleHigh exactly equal their float values; either limit being null gives false. This
        /// reads _parameterDescriptor without a null check, so a descriptor must be set.
        /// </summary>
        private bool IsOutputScaleAtMaximumRange
        {
            get
            {
                RangeLimitDescriptor minimumLimitDescriptor = _parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit();
                RangeLimitDescriptor maximumLimitDescriptor = _parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit();

                if (minimumLimitDescriptor == null || maximumLimitDescriptor == null) { return false; }

                if (ScaleLow.Equals(_parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsFloat()))
                {
                    return ScaleHigh.Equals(_parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsFloat());
                }
                return false;
            }
        }

        public SidHelpInformationDescriptor IndexHelpInformation
        {
            get { return _indexHelpInformation; }
        }

        public SidHelpInformationDescriptor OutputHelpInformation
        {
            get { return _outputHelpInformation; }
        }

        /// <summary>
        /// Requires a non-null descriptor, since its arrays are read directly. Units are applied
        /// only when the SID supplies them, and through the public setters, so they become undoable
        /// edits. Help-information children are created on the first call and only renamed on later
        /// calls, so the same child objects persist.
        /// </summary>
        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            _parameterDescriptor = descriptor;

            if(!string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
            {
                IndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            }

            if(!string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }

            if (IndexHelpInformation == null)
            {
                _indexHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name));
                AddChild(_indexHelpInformation);
            }
            else
            {
                IndexHelpInformation.ToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name);
            }

            if (OutputHelpInformation == null)
            {
                _outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name));
                AddChild(_outputHelpInformation);
            }
            else
            {
                OutputHelpInformation.ToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name);
            }
        }

        /// <summary>
        /// Re-reads the table for the current name after the specifications change. A null result
        /// or an equal descriptor leaves everything untouched, and a different one is applied
        /// through SetDescriptor.
        /// </summary>
        public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
        {
            LookupTableDescriptor newDescriptor = toolDeviceToSidSpecificationsMaps.LookupTableDescriptor(_toolParameterName);

            if (newDescriptor != null && !newDescriptor.Equals(_parameterDescriptor))
            {
                SetDescriptor(newDescriptor);
            }
        }

        /// <summary>
        /// Offers only lookup tables with exactly one index and no range indexing, which is the
        /// shape SetDescriptor and the units setters assume when they read index array 0.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter => CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(
                        descriptor => ((LookupTableDescriptor)descriptor).IndexCount == 1 && !((LookupTableDescriptor)descriptor).IsRangeIndexing);

        /// <summary>
        /// Exposes the same object as OutputScale under the name used by the scale-provider
        /// contract.
        /// </summary>
        public PlotScale PlotScale => OutputScale;

        /// <summary>
        /// Returns five searchable entries: two labels, two units and the parameter name. Each
        /// setter lambda goes through the public property, so edits made from search are recorded
        /// as operations, and unit edits and parameter-name edits can throw as described on those
        /// properties.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(IndexLabel), () => IndexLabel, (value) => IndexLabel = value, "Chart2DTreeXAML",
                                                       new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(OutputLabel), () => OutputLabel, (value) => OutputLabel = value, "Chart2DTreeXAML",
                                                       new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(IndexUnits), () => IndexUnits, (value) => IndexUnits = value, "Chart2DTreeXAML",
                                                       new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(OutputUnits), () => OutputUnits, (value) => OutputUnits = value, "Chart2DTreeXAML",
                                                       new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, (value) => ParameterName = value, "Chart2DTreeXAML",
                                                       new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName)
            };
        }
    }
}
