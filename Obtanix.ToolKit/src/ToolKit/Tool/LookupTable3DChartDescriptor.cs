/*
 * Holds the saved settings of a three-dimensional lookup-table chart: its bound device parameter,
 * the axis labels, units and number formats, the camera angles, the drawing modes, the output
 * scale and the update options. It implements several property-provider interfaces, and most
 * setters record an EditOperation before assigning and then pass it to SignalPropertyChanged.
 * SetDescriptor is the centre of the class. It loads a LookupTableDescriptor, takes the grid size
 * and any fixed units from it, and points the three help-information children at the index and
 * output arrays. Instances are restored either by Newtonsoft JSON through the parameterless
 * constructor and the Deserialized hook, or by ISerializable through the SerializationInfo
 * constructor that mirrors GetObjectData. Changing the parameter name can start a
 * SynchronizationRequsted round that reaches other synchronizers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

using ToolParameterName = Obtanix.DataAccess.ToolParameterName;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Only fields marked with JsonProperty are written by Newtonsoft, because OptIn member
    /// serialization is used. The Serializable attribute together with GetObjectData supports the
    /// separate SerializationInfo path.
    /// </summary>
    [Serializable]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class LookupTable3DChartDescriptor : Node, IControlDescriptor, ILayoutPropertyProvider, IScalePropertyProvider, ISearchable, ICompatibleTypesFilterProvider, IDeviceAssociate, IParameterNameSynchronizer
    {
        /// <summary>
        /// Copy constructor used to build a duplicate. The localized strings and the tool parameter
        /// name are rebuilt through their own constructors so that later edits to the copy do not
        /// reach the source. The help-information children are re-created, bound to the copy's
        /// names and attached to the copy.
        /// </summary>
        private LookupTable3DChartDescriptor(LookupTable3DChartDescriptor descriptor)
        {
            // Labels and units go through the LocalizedString copy constructor rather than plain
            // assignment.
            _horizontalIndexLabel = new LocalizedString(descriptor._horizontalIndexLabel);
            _verticalIndexLabel = new LocalizedString(descriptor._verticalIndexLabel);
            _outputLabel = new LocalizedString(descriptor._outputLabel);

            _horizontalIndexUnits = new LocalizedString(descriptor._horizontalIndexUnits);
            _verticalIndexUnits = new LocalizedString(descriptor._verticalIndexUnits);
            _outputUnits = new LocalizedString(descriptor._outputUnits);

            // The grid size and view settings are value fields and are taken over as they are.
            _rows = descriptor._rows;
            _columns = descriptor._columns;

            _pitch = descriptor._pitch;
            _yaw = descriptor._yaw;
            _zoomLevel = descriptor._zoomLevel;

            _showSkirt = descriptor._showSkirt;
            _showSolidMesh = descriptor._showSolidMesh;
            _showWireframe = descriptor._showWireframe;
            _showContours = descriptor._showContours;

            _updateOutputContinuously = descriptor._updateOutputContinuously;
            _updateHorizontalIndexContinuously = descriptor._updateHorizontalIndexContinuously;
            _updateVerticalIndexContinuously = descriptor._updateVerticalIndexContinuously;

            _updateOutputPriority = descriptor._updateOutputPriority;
            _updateHorizontalIndexPriority = descriptor._updateHorizontalIndexPriority;
            _updateVerticalIndexPriority = descriptor._updateVerticalIndexPriority;
            _updateVerticalInputParameterPriority = descriptor._updateVerticalInputParameterPriority;
            _updateHorizontalInputParameterPriority = descriptor._updateHorizontalInputParameterPriority;

            _horizontalIndexNumberFormat = descriptor._horizontalIndexNumberFormat;
            _verticalIndexNumberFormat = descriptor._verticalIndexNumberFormat;
            _outputNumberFormat = descriptor._outputNumberFormat;

            _autoScale = descriptor._autoScale;
            _outputScaleLow = descriptor._outputScaleLow;
            _outputScaleHigh = descriptor._outputScaleHigh;

            _bounds = descriptor._bounds;
            _layoutProperties = descriptor._layoutProperties;
            // A new ToolParameterName is built here, so a later change to DeviceName or
            // ParameterName on the copy changes only the copy's name object.
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);

            // The copy shares the source's lookup-table descriptor and does not call
            // SetDescriptor. Rows, Columns and units therefore keep the source's values and are
            // not re-derived.
            _parameterDescriptor = descriptor._parameterDescriptor;

            _operatingPointColor = descriptor._operatingPointColor;

            // Index array 1 is the horizontal axis throughout the class. If no descriptor is
            // loaded, the null-conditional makes the name part null.
            _horizontalIndexHelpInformation = new SidHelpInformationDescriptor(descriptor.HorizontalIndexHelpInformation, new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[1].Name));
            AddChild(_horizontalIndexHelpInformation);

            // Index array 0 is the vertical axis, which matches the way SetDescriptor maps index 0
            // to Rows and VerticalIndexUnits.
            _verticalIndexHelpInformation = new SidHelpInformationDescriptor(descriptor.VerticalIndexHelpInformation, new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name));
            AddChild(_verticalIndexHelpInformation);

            _outputHelpInformation = new SidHelpInformationDescriptor(descriptor.OutputHelpInformation, new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name));
            AddChild(_outputHelpInformation);

            // OutputScale must be rebuilt for every instance because PlotScale is handed the
            // owning descriptor, and the source's scale points at the source.
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// Public constructor for a chart bound to a lookup-table parameter. The order of steps
        /// matters. The name is stored first because SetDescriptor builds the help-information
        /// names from its device part. The descriptor is loaded next, then the labels are set, then
        /// the scale range is seeded from the output limits.
        /// </summary>
        public LookupTable3DChartDescriptor(LocalizedString verticalIndexLabel, LocalizedString horizontalIndexLabel, LocalizedString outputLabel, ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // Must come before SetDescriptor, which reads _toolParameterName.DeviceName to create
            // the help-information children.
            _toolParameterName = toolParameterName;

            // This sets Rows, Columns, any fixed units and the three help children. Because the
            // help fields are still null here, all three are created and added as children.
            SetDescriptor(parameterDescriptor);

            // Labels are assigned straight to the fields, so building the object records no edit
            // operations for them.
            _verticalIndexLabel = verticalIndexLabel;
            _horizontalIndexLabel = horizontalIndexLabel;
            _outputLabel = outputLabel;

            // Set the scale to the min/max of the output parameter is available
            if (_parameterDescriptor != null && _parameterDescriptor.OutputArrayDescriptor.Minimum != null && _parameterDescriptor.OutputArrayDescriptor.Maximum != null)
            {
                try
                {
                    // ScaleLow is set before ScaleHigh, and each setter compares against the other
                    // bound's current value. For example, with the defaults 0 and 100 and output
                    // limits 10 and 50, the low bound becomes 10 (10 < 100) and then the high
                    // bound becomes 50 (50 > 10).
                    ScaleLow = _parameterDescriptor.OutputArrayDescriptor.Minimum.ConstantValue.AsFloat();
                    ScaleHigh = _parameterDescriptor.OutputArrayDescriptor.Maximum.ConstantValue.AsFloat();
                    // IsOutputScaleAtMaximumRange compares the scale just set with the data type's
                    // default range limits, not with the parameter's own minimum and maximum.
                    AutoScale = IsOutputScaleAtMaximumRange; // Auto scale is used if scale range is at min/max range      
                }
                catch
                {
                    // ignored.
                }
            }

            // This is created last, so property-change signals raised by the scale setters above
            // run while OutputScale is still null.
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// The loaded lookup-table description. It carries no JsonProperty and is not written in
        /// GetObjectData, so it is set only through SetDescriptor or the copy constructor. Until
        /// then the units setters skip their checks and the help-name expressions produce null
        /// names.
        /// </summary>
        private LookupTableDescriptor _parameterDescriptor;

        /// <summary>
        /// Device and parameter name of the bound table. DeviceName, ParameterName and the
        /// help-information names all read from or write into this object.
        /// </summary>
        [JsonProperty(PropertyName = "ToolParameterName")]
        private ToolParameterName _toolParameterName;

        /// <summary>
        /// The layout properties for this control descriptor
        /// <remarks>Note without this the layout properties for the LookupTable component are not serialized</remarks>
        /// </summary>
        [JsonProperty(PropertyName = "LayoutProperties")]
        private object _layoutProperties;

        /// <summary>
        /// Location and size of the control, exposed through the Location and Size properties.
        /// </summary>
        [JsonProperty(PropertyName = "Bounds")]
        private SerializableBounds _bounds;

        /// <summary>
        /// Flags for continuous updates of the output and of the two indices. They are plain
        /// booleans, each set through its own property with an edit operation.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateOutputContinuously")]
        private bool _updateOutputContinuously;

        [JsonProperty(PropertyName = "UpdateHorizontalIndexContinuously")]
        private bool _updateHorizontalIndexContinuously;

        [JsonProperty(PropertyName = "UpdateVerticalIndexContinuously")]
        private bool _updateVerticalIndexContinuously;

        /// <summary>
        /// Priorities default to Normal. The StringEnumConverter writes them as enum names in JSON
        /// instead of numbers.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateOutputPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateOutputPriority = Priority.Normal;

        [JsonProperty(PropertyName = "UpdateHorizontalIndexPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateHorizontalIndexPriority = Priority.Normal;

        [JsonProperty(PropertyName = "UpdateVerticalIndexPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateVerticalIndexPriority = Priority.Normal;

        [JsonProperty(PropertyName = "UpdateVerticalInputParameterPriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updateVerticalInputParameterPriority = Priority.Normal;

        /// <summary>
        /// Priority of updates to the horizontal input parameter. It has no converter attribute, so
        /// Newtonsoft writes it with its default enum handling.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateHorizontalInputParameterPriority")]
        private Priority _updateHorizontalInputParameterPriority = Priority.Normal;

        /// <summary>
        /// Each of the three number formats starts as Fixed with one decimal place. This default
        /// stays whenever a JSON document lacks the property.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexNumberFormat")]
        private NumberFormat _horizontalIndexNumberFormat = new NumberFormat(NumberFormat.NumberFormats.Fixed, 1);

        [JsonProperty(PropertyName = "VerticalIndexNumberFormat")]
        private NumberFormat _verticalIndexNumberFormat = new NumberFormat(NumberFormat.NumberFormats.Fixed, 1);

        [JsonProperty(PropertyName = "OutputNumberFormat")]
        private NumberFormat _outputNumberFormat = new NumberFormat(NumberFormat.NumberFormats.Fixed, 1);

        /// <summary>
        /// When true, the chart scales automatically instead of using OutputScaleLow and
        /// OutputScaleHigh. Its value can be seeded by the public constructor through
        /// IsOutputScaleAtMaximumRange.
        /// </summary>
        [JsonProperty(PropertyName = "AutoScale")]
        private bool _autoScale;

        /// <summary>
        /// Output scale bounds, 0 to 100 by default. The ScaleLow and ScaleHigh setters keep low
        /// strictly below high.
        /// </summary>
        [JsonProperty(PropertyName = "OutputScaleLow")]
        private float _outputScaleLow;

        [JsonProperty(PropertyName = "OutputScaleHigh")]
        private float _outputScaleHigh = 100;

        /// <summary>
        /// Axis and surface captions. They are set through the constructor or the label properties
        /// and are searchable as identifiers.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexLabel")]
        private LocalizedString _horizontalIndexLabel;

        [JsonProperty(PropertyName = "VerticalIndexLabel")]
        private LocalizedString _verticalIndexLabel;

        [JsonProperty(PropertyName = "OutputLabel")]
        private LocalizedString _outputLabel;

        /// <summary>
        /// Units start as empty localized strings. SetDescriptor overwrites them whenever the table
        /// description supplies units.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexUnits")]
        private LocalizedString _horizontalIndexUnits = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "VerticalIndexUnits")]
        private LocalizedString _verticalIndexUnits = new LocalizedString(string.Empty);

        [JsonProperty(PropertyName = "OutputUnits")]
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);

        /// <summary>
        /// Help-information children for each axis and for the surface. When missing after
        /// deserialization, they are re-created with UseSidDescription set to false.
        /// </summary>
        [JsonProperty(PropertyName = "HorizontalIndexHelpInformation")]
        private SidHelpInformationDescriptor _horizontalIndexHelpInformation;

        [JsonProperty(PropertyName = "VerticalIndexHelpInformation")]
        private SidHelpInformationDescriptor _verticalIndexHelpInformation;

        [JsonProperty(PropertyName = "OutputHelpInformation")]
        private SidHelpInformationDescriptor _outputHelpInformation;

        /// <summary>
        /// Initial camera pitch, yaw and zoom. These defaults stay in place when a JSON document
        /// omits the properties, because the JSON constructor runs the field initializers.
        /// </summary>
        [JsonProperty(PropertyName = "Pitch")]
        private double _pitch = 27;

        [JsonProperty(PropertyName = "Yaw")]
        private double _yaw = 137;

        [JsonProperty(PropertyName = "ZoomLevel")]
        private double _zoomLevel = 600;

        /// <summary>
        /// Grid dimensions. SetDescriptor fills them from the array sizes of index 0 (rows) and
        /// index 1 (columns).
        /// </summary>
        [JsonProperty(PropertyName = "Rows")]
        private int _rows;

        [JsonProperty(PropertyName = "Columns")]
        private int _columns;

        /// <summary>
        /// Drawing modes, with skirt, solid mesh and wireframe on by default. Changes to the mesh,
        /// wireframe and contour flags are checked by ValidateDrawingOptions.
        /// </summary>
        [JsonProperty(PropertyName = "ShowSkirt")]
        private bool _showSkirt = true;

        [JsonProperty(PropertyName = "ShowSolidMesh")]
        private bool _showSolidMesh = true;

        [JsonProperty(PropertyName = "ShowWireframe")]
        private bool _showWireframe = true;

        [JsonProperty(PropertyName = "ShowContours")]
        private bool _showContours;

        /// <summary>
        /// Default colour of the operating point, parsed from a hexadecimal string into an unsigned
        /// integer.
        /// </summary>
        [JsonProperty(PropertyName = "OperatingPointColor")]
        private SerializableColor _operatingPointColor = new SerializableColor(uint.Parse("FFA9A9A9", System.Globalization.NumberStyles.HexNumber));

        /// <summary>
        /// Handles Deserialization
        /// </summary>
        [JsonConstructor]
        public LookupTable3DChartDescriptor() : base()
        {
            // Used for Serialization/Deserialization
        }

        /// <summary>
        /// Restores an instance from SerializationInfo. Every key read here must match a key
        /// written by GetObjectData. A key that is read without an Exists check must always be
        /// present, because SerializationInfo throws when a key is missing.
        /// </summary>
        protected LookupTable3DChartDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The name is stored under the key "_paramName", not the JSON property name, so
            // renaming either key breaks round trips only for that serializer.
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _bounds = info.Get<SerializableBounds>("Bounds");

            _horizontalIndexLabel = info.Get<LocalizedString>("HorizontalIndexLabel");
            _verticalIndexLabel = info.Get<LocalizedString>("VerticalIndexLabel");
            _outputLabel = info.Get<LocalizedString>("OutputLabel");

            _horizontalIndexUnits = info.Get<LocalizedString>("HorizontalIndexUnits");
            _verticalIndexUnits = info.Get<LocalizedString>("VerticalIndexUnits");
            _outputUnits = info.Get<LocalizedString>("OutputUnits");

            _operatingPointColor = info.Get<SerializableColor>("_operatingPointColor");

            _rows = info.GetInt32("Rows");
            _columns = info.GetInt32("Columns");

            _pitch = info.GetDouble("Pitch");
            _yaw = info.GetDouble("Yaw");
            _zoomLevel = info.GetDouble("ZoomLevel");

            _showSkirt = info.GetBoolean("ShowSkirt");
            _showSolidMesh = info.GetBoolean("ShowSolidMesh");
            _showWireframe = info.GetBoolean("ShowWireframe");
            _showContours = info.GetBoolean("ShowContours");

            _layoutProperties = info.Get<object>("_layoutProperties");
            _horizontalIndexNumberFormat = info.Get<NumberFormat>("HorizontalIndexNumberFormat");
            _verticalIndexNumberFormat = info.Get<NumberFormat>("VerticalIndexNumberFormat");
            _outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");

            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateHorizontalIndexContinuously = info.GetBoolean("UpdateHorizontalIndexContinuously");
            _updateVerticalIndexContinuously = info.GetBoolean("UpdateVerticalIndexContinuously");

            _updateOutputPriority = info.Get<Priority>("_updateOutputPriority");
            _updateHorizontalIndexPriority = info.Get<Priority>("_updateHorizontalIndexPriority");
            _updateVerticalIndexPriority = info.Get<Priority>("_updateVerticalIndexPriority");
            _updateVerticalInputParameterPriority = info.Get<Priority>("_updateVerticalInputParameterPriority");
            _updateHorizontalInputParameterPriority = info.Get<Priority>("_updateHorizontalInputParameterPriority");

            _autoScale = info.GetBoolean("_autoScale");
            _outputScaleLow = info.GetSingle("_outputScaleLow");
            _outputScaleHigh = info.GetSingle("_outputScaleHigh");

            // The help-information entries are written only when IncludeInSerialization is true,
            // so each one is checked with Exists. If it is absent, a fresh descriptor is built
            // instead.
            if (info.Exists("_horizontalIndexHelpInformation"))
            {
                _horizontalIndexHelpInformation = info.Get<SidHelpInformationDescriptor>("_horizontalIndexHelpInformation");
            }
            else
            {
                // _parameterDescriptor is not restored in this constructor, so the
                // null-conditional chain gives a null parameter part for the name. The fallback
                // also turns off UseSidDescription and attaches itself as a child.
                _horizontalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[1].Name)) { UseSidDescription = false };
                AddChild(_horizontalIndexHelpInformation);
            }

            if (info.Exists("_verticalIndexHelpInformation"))
            {
                _verticalIndexHelpInformation = info.Get<SidHelpInformationDescriptor>("_verticalIndexHelpInformation");
            }
            else
            {
                _verticalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false };
                AddChild(_verticalIndexHelpInformation);
            }

            if (info.Exists("_outputHelpInformation"))
            {
                _outputHelpInformation = info.Get<SidHelpInformationDescriptor>("_outputHelpInformation");
            }
            else
            {
                _outputHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false };
                AddChild(_outputHelpInformation);
            }
            
            // The scale wrapper is rebuilt after all fields are read so that it is bound to this
            // instance.
            OutputScale = new PlotScale(this);
        }

        /// <summary>
        /// Runs after Newtonsoft or another serializer has filled the fields. It does work only for
        /// JSON, because the SerializationInfo constructor already sets up the help children and
        /// OutputScale.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // UsingJsonSerialization is an extension on StreamingContext that separates JSON
            // restores from the ISerializable path handled by the constructor.
            if (context.UsingJsonSerialization())
            {
                // A JSON document may omit a help-information object. Each missing one is replaced
                // with a default that has UseSidDescription set to false and is added as a child,
                // in the same way as the SerializationInfo constructor.
                if (_horizontalIndexHelpInformation == null)
                {
                    _horizontalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[1].Name)) { UseSidDescription = false };
                    AddChild(_horizontalIndexHelpInformation);
                }

                if (_verticalIndexHelpInformation == null)
                {
                    _verticalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false };
                    AddChild(_verticalIndexHelpInformation);
                }

                if (_outputHelpInformation == null)
                {
                    _outputHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false };
                    AddChild(_outputHelpInformation);
                }

                // The parameterless JSON constructor does not create OutputScale, so this is where
                // JSON-restored instances get it.
                OutputScale = new PlotScale(this);
            }
        }

        /// <summary>
        /// Writes the state read back by the protected constructor. The key names must stay in step
        /// with that constructor, and the base data is written first so that Node can store its own
        /// state.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base must add its own entries, because the restoring constructor calls the
            // matching base constructor.
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);

            info.AddValue("HorizontalIndexLabel", _horizontalIndexLabel);
            info.AddValue("VerticalIndexLabel", _verticalIndexLabel);
            info.AddValue("OutputLabel", _outputLabel);

            info.AddValue("HorizontalIndexUnits", _horizontalIndexUnits);
            info.AddValue("VerticalIndexUnits", _verticalIndexUnits);
            info.AddValue("OutputUnits", _outputUnits);

            info.AddValue("_operatingPointColor", _operatingPointColor);

            info.AddValue("Rows", _rows);
            info.AddValue("Columns", _columns);

            info.AddValue("Pitch", _pitch);
            info.AddValue("Yaw", _yaw);
            info.AddValue("ZoomLevel", _zoomLevel);

            info.AddValue("ShowSkirt", _showSkirt);
            info.AddValue("ShowSolidMesh", _showSolidMesh);
            info.AddValue("ShowWireframe", _showWireframe);
            info.AddValue("ShowContours", _showContours);

            info.AddValue("_layoutProperties", _layoutProperties);
            info.AddValue("HorizontalIndexNumberFormat", _horizontalIndexNumberFormat);
            info.AddValue("VerticalIndexNumberFormat", _verticalIndexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);

            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("UpdateVerticalIndexContinuously", _updateVerticalIndexContinuously);
            info.AddValue("UpdateHorizontalIndexContinuously", _updateHorizontalIndexContinuously);

            info.AddValue("_updateOutputPriority", _updateOutputPriority);
            info.AddValue("_updateHorizontalIndexPriority", _updateHorizontalIndexPriority);
            info.AddValue("_updateVerticalIndexPriority", _updateVerticalIndexPriority);
            info.AddValue("_updateVerticalInputParameterPriority", _updateVerticalInputParameterPriority);
            info.AddValue("_updateHorizontalInputParameterPriority", _updateHorizontalInputParameterPriority);

            info.AddValue("_autoScale", _autoScale);
            info.AddValue("_outputScaleLow", _outputScaleLow);
            info.AddValue("_outputScaleHigh", _outputScaleHigh);

            // Each help-information object is written only when it reports IncludeInSerialization.
            // On load, a missing key leads to a new default descriptor instead of an error.
            if (_horizontalIndexHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_horizontalIndexHelpInformation", _horizontalIndexHelpInformation);
            }
            if (_verticalIndexHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_verticalIndexHelpInformation", _verticalIndexHelpInformation);
            }
            if (_outputHelpInformation.IncludeInSerialization)
            {
                info.AddValue("_outputHelpInformation", _outputHelpInformation);
            }
        }

        #region IControlDescriptor

        /// <summary>
        /// The chart has no single index property, so an empty name is returned.
        /// </summary>
        public string DefaultPropertyName => string.Empty; // no index property

        #endregion IControlDescriptor

        #region IParameterProvider

        /// <summary>
        /// Raised after a parameter name change made by a user (not one made while synchronizing)
        /// so that other IParameterNameSynchronizer objects can follow. SynchronizeParameterName is
        /// the receiving side.
        /// </summary>
        public event Action<IParameterNameSynchronizer> SynchronizationRequsted;

        /// <summary>
        /// Reads the parameter part of the tool name. Setting it goes through SetParameterName with
        /// isSynchronizing false, which can raise SynchronizationRequsted.
        /// </summary>
        public ParameterName ParameterName
        {
            get => _toolParameterName.ParameterName;
            set => SetParameterName(value, false);
        }

        /// <summary>
        /// Sets the ParameterName and notifies synchronizer.
        /// </summary>
        private void SetParameterName(ParameterName newParameterName, bool isSynchronizing)
        {
            // A user edit to the same name does nothing. During synchronization the steps still
            // run, so the descriptor is reloaded even when the name has not changed.
            if (_toolParameterName.ParameterName.Equals(newParameterName) && !isSynchronizing)
                return;

            // The new name must resolve to a lookup table on the current device. Otherwise the
            // ArgumentException below is thrown before any state changes.
            LookupTableDescriptor descriptor = GetDescriptor(newParameterName);

            if (descriptor == null)
                throw new ArgumentException("Invalid ParameterName");

            // The descriptor is loaded before the name is assigned. Rows, Columns, units and help
            // names are updated from the new table, but the help names are still built from the
            // device part only, which does not change here.
            SetDescriptor(descriptor);

            // The edit operation captures the old name, so it must be built before
            // _toolParameterName.ParameterName is overwritten.
            var editOperation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, newParameterName);

            _toolParameterName.ParameterName = newParameterName;

            SignalPropertyChanged(editOperation);

            // Only a change that did not come from synchronization asks others to synchronize.
            // This stops the chain of SynchronizationRequsted events from running again once it
            // reaches the other objects.
            if (!isSynchronizing)
            {
                SynchronizationRequsted?.Invoke(this);
            }
        }

        /// <summary>
        /// Follows a name change made by another synchronizer. Take an object A that raised the
        /// request and a chart B. When A is passed to itself, isSynchronizing is false and the
        /// equal name makes SetParameterName return at once. For B, isSynchronizing is true, so B
        /// reloads and does not raise the event again.
        /// </summary>
        public void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer)
        {
            SetParameterName(parameterNameSynchronizer.ParameterName, !parameterNameSynchronizer.Equals(this));
        }

        /// <summary>
        /// Resolves a parameter name on this chart's device to its lookup-table description through
        /// the ToolDeviceToSidSpecificationsMaps service found through GetService. The result may
        /// be null when no such table exists.
        /// </summary>
        private LookupTableDescriptor GetDescriptor(ParameterName parameterName)
        {
            var toolParameterName = new DataAccess.ToolParameterName(_toolParameterName.DeviceName, parameterName);
            // The service is obtained from the node hierarchy through GetService, so this works
            // only when the node can reach a provider of that service.
            var deviceToSidSpecificationMaps = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));
            return deviceToSidSpecificationMaps.LookupTableDescriptor(toolParameterName);
        }

        #endregion IParameterProvider

        #region IDeviceProvider

        /// <summary>
        /// Changing the device records an edit and updates only the name object. The descriptor,
        /// Rows, Columns, units and help-information names are not reloaded here.
        /// </summary>
        public DeviceName DeviceName
        {
            get => _toolParameterName.DeviceName;
            set
            {
                var editOperation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion IDeviceProvider

        #region IChart3DPropertyProvider

        /// <summary>
        /// Rows and Columns raise a change notification by name without an EditOperation, unlike
        /// most setters in this class, so no edit operation is recorded for them. SetDescriptor
        /// uses them to apply the table's grid size.
        /// </summary>
        public int Rows
        {
            get { return _rows; }
            set
            {
                _rows = value; 
                SignalPropertyChanged(nameof(Rows));
            }
        }

        public int Columns
        {
            get { return _columns; }
            set 
            { 
                _columns = value; 
                SignalPropertyChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// Camera angles and zoom take any double without range checks. Each change is recorded as
        /// an edit operation.
        /// </summary>
        public double Pitch
        {
            get { return _pitch; }
            set
            {
                var editOperation = new EditOperation<double>(this, nameof(Pitch), _pitch, value);
                _pitch = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public double Yaw
        {
            get { return _yaw; }
            set
            {
                var editOperation = new EditOperation<double>(this, nameof(Yaw), _yaw, value);
                _yaw = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                var editOperation = new EditOperation<double>(this, nameof(ZoomLevel), _zoomLevel, value);
                _zoomLevel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The skirt is independent of the other drawing modes and is not checked by
        /// ValidateDrawingOptions.
        /// </summary>
        public bool ShowSkirt
        {
            get { return _showSkirt; }
            set
            {
                var editOperation = new EditOperation<bool>(this, nameof(ShowSkirt), _showSkirt, value);
                _showSkirt = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Each of the three drawing-mode setters checks the proposed combination before building
        /// the edit operation. An invalid combination throws and leaves the field as it was.
        /// </summary>
        public bool ShowSolidMesh
        {
            get { return _showSolidMesh; }
            set
            {
                // The new value for this flag is checked with the current values of the other two,
                // read through their properties.
                ValidateDrawingOptions(value, ShowWireframe, ShowContours);

                var editOperation = new EditOperation<bool>(this, nameof(ShowSolidMesh), _showSolidMesh, value);
                _showSolidMesh = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool ShowWireframe
        {
            get { return _showWireframe; }
            set
            {
                ValidateDrawingOptions(ShowSolidMesh, value, ShowContours);

                var editOperation = new EditOperation<bool>(this, nameof(ShowWireframe), _showWireframe, value);
                _showWireframe = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool ShowContours
        {
            get { return _showContours; }
            set
            {
                ValidateDrawingOptions(ShowSolidMesh, ShowWireframe, value);

                var editOperation = new EditOperation<bool>(this, nameof(ShowContours), _showContours, value);
                _showContours = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Rejects two combinations: nothing selected, and wireframe with contours but no solid
        /// mesh. For example, mesh off, wireframe on and contours off is allowed, but turning
        /// contours on in that state throws.
        /// </summary>
        private void ValidateDrawingOptions(bool showSolidMesh, bool showWireframe, bool showContours)
        {
            // Every combination with the solid mesh on passes. Without it, exactly one of
            // wireframe or contours must be on.
            if ((!showSolidMesh && showWireframe && showContours) 
                || (!showSolidMesh && !showWireframe && !showContours))
            {
                throw new ArgumentException("Invalid drawing options. Solid Mesh must be selected.");
            }
        }

        #endregion IChart3DPropertyProvider

        #region IDimensionsPropertyProvider

        /// <summary>
        /// Location and Size each build the full new bounds from the changed part and the other
        /// property's current value before changing _bounds, so the edit operation holds both the
        /// previous and the new bounds.
        /// </summary>
        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            set
            {
                // Size is read before the assignment, so the new bounds combine the new location
                // with the current size.
                var editOperation = new EditBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public SerializableSize Size
        {
            get { return _bounds.Size; }
            set
            {
                var editOperation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion IDimensionsPropertyProvider

        #region IScalePropertyProvider

        /// <summary>
        /// Setting the same value does nothing, so no edit is recorded. A real change also signals
        /// OutputScale so that anything bound to the scale refreshes.
        /// </summary>
        public bool AutoScale
        {
            get { return _autoScale; }
            set
            {
                if (_autoScale == value)
                    return;

                var editOperation = new EditOperation<bool>(this, nameof(AutoScale), _autoScale, value);
                _autoScale = value;
                SignalPropertyChanged(editOperation);
                // A second notification by name, sent after the edit signal, because the computed
                // PlotScale depends on this setting.
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// Values that are not above the current low bound, or that equal the current high bound,
        /// are ignored without an error. For example, with low 0 and high 100, setting 0 or 100
        /// does nothing and setting 150 records an edit.
        /// </summary>
        public float ScaleHigh
        {
            get { return _outputScaleHigh; }
            set
            {
                // Because of this guard the range always stays non-empty. Widening it in both
                // directions must raise the high bound first when the new low bound would be at or
                // above the old high bound.
                if (value <= _outputScaleLow || value == _outputScaleHigh)
                    return;

                var editOperation = new EditOperation<float>(this, nameof(ScaleHigh), _outputScaleHigh, value);
                _outputScaleHigh = value;
                SignalPropertyChanged(editOperation);
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// The mirror of ScaleHigh: a value not below the current high bound, or equal to the
        /// current low bound, is ignored. The range therefore always satisfies low &lt; high.
        /// </summary>
        public float ScaleLow
        {
            get { return _outputScaleLow; }
            set
            {
                if (value >= _outputScaleHigh || value == _outputScaleLow)
                    return;

                var editOperation = new EditOperation<float>(this, nameof(ScaleLow), _outputScaleLow, value);
                _outputScaleLow = value;
                SignalPropertyChanged(editOperation);
                SignalPropertyChanged(nameof(OutputScale));
            }
        }

        /// <summary>
        /// The scale object that wraps this descriptor. It is created in every constructor except
        /// the JSON one, where the Deserialized hook creates it.
        /// </summary>
        public PlotScale OutputScale { get; private set; }

        #endregion IScalePropertyProvider

        #region IOperatingPointColorPropertyProvider

        /// <summary>
        /// Assigning an equal colour does nothing. Otherwise the previous colour is recorded in an
        /// edit operation.
        /// </summary>
        public SerializableColor OperatingPointColor
        {
            get { return _operatingPointColor; }
            set
            {
                if (_operatingPointColor == value)
                    return;

                var editOperation = new EditOperation<SerializableColor>(this, nameof(OperatingPointColor), _operatingPointColor, value);
                _operatingPointColor = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region ISearchableProperty

        /// <summary>
        /// Holds the property currently highlighted by search. It is set without an edit operation,
        /// so it only sends a change notification.
        /// </summary>
        private SearchableProperty _highlightedProperty;

        /// <summary>
        /// Raises a by-name change so the view can highlight the property that matched a search.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        #endregion ISearchableProperty

        #region ILayoutPropertyProvider

        /// <summary>
        /// The implementation of this interface provides the layout for the tool
        /// </summary>
        public object LayoutProperties
        {
            get { return _layoutProperties; }
            set
            {
                var editOperation = new EditOperation<object>(this, nameof(LayoutProperties), _layoutProperties, value);
                _layoutProperties = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region INumberFormatProvider

        /// <summary>
        /// The three number-format setters record an edit for every assignment, including one that
        /// sets the same value again.
        /// </summary>
        public NumberFormat OutputNumberFormat
        {
            get { return _outputNumberFormat; }
            set
            {
                var editOperation = new EditOperation<NumberFormat>(this, nameof(OutputNumberFormat), _outputNumberFormat, value);
                _outputNumberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public NumberFormat HorizontalIndexNumberFormat
        {
            get { return _horizontalIndexNumberFormat; }
            set
            {
                var editOperation = new EditOperation<NumberFormat>(this, nameof(HorizontalIndexNumberFormat), _horizontalIndexNumberFormat, value);
                _horizontalIndexNumberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public NumberFormat VerticalIndexNumberFormat
        {
            get { return _verticalIndexNumberFormat; }
            set
            {
                var editOperation = new EditOperation<NumberFormat>(this, nameof(VerticalIndexNumberFormat), _verticalIndexNumberFormat, value);
                _verticalIndexNumberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region IParameterUpdateProperties

        /// <summary>
        /// Continuous-update flags for the two indices and the output. Each assignment is recorded
        /// as an edit with no equality check.
        /// </summary>
        public bool UpdateHorizontalIndexContinuously
        {
            get { return _updateHorizontalIndexContinuously; }
            set
            {
                var editOperation = new EditOperation<bool>(this, nameof(UpdateHorizontalIndexContinuously), _updateHorizontalIndexContinuously, value);
                _updateHorizontalIndexContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateVerticalIndexContinuously
        {
            get { return _updateVerticalIndexContinuously; }
            set
            {
                var editOperation = new EditOperation<bool>(this, nameof(UpdateVerticalIndexContinuously), _updateVerticalIndexContinuously, value);
                _updateVerticalIndexContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateOutputContinuously
        {
            get { return _updateOutputContinuously; }
            set
            {
                var editOperation = new EditOperation<bool>(this, nameof(UpdateOutputContinuously), _updateOutputContinuously, value);
                _updateOutputContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Update priorities for the indices, the output and the two input parameters. Each setter
        /// records the previous enum value in an edit operation.
        /// </summary>
        public Priority UpdateVerticalIndexPriority
        {
            get { return _updateVerticalIndexPriority; }
            set
            {
                var editOperation = new EditOperation<Priority>(this, nameof(UpdateVerticalIndexPriority), _updateVerticalIndexPriority, value);
                _updateVerticalIndexPriority = value; 
                SignalPropertyChanged(editOperation);
            }
        }

        public Priority UpdateHorizontalIndexPriority
        {
            get { return _updateHorizontalIndexPriority; }
            set
            {
                var editOperation = new EditOperation<Priority>(this, nameof(UpdateHorizontalIndexPriority), _updateHorizontalIndexPriority, value);
                _updateHorizontalIndexPriority = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Priority UpdateOutputPriority
        {
            get { return _updateOutputPriority; }
            set
            {
                var editOperation = new EditOperation<Priority>(this, nameof(UpdateOutputPriority), _updateOutputPriority, value);
                _updateOutputPriority = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Priority UpdateVerticalInputParameterPriority
        {
            get { return _updateVerticalInputParameterPriority; }
            set
            {
                var editOperation = new EditOperation<Priority>(this, nameof(UpdateVerticalInputParameterPriority), _updateVerticalInputParameterPriority, value);
                _updateVerticalInputParameterPriority = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Priority UpdateHorizontalInputParameterPriority
        {
            get { return _updateHorizontalInputParameterPriority; }
            set
            {
                var editOperation = new EditOperation<Priority>(this, nameof(UpdateHorizontalInputParameterPriority), _updateHorizontalInputParameterPriority, value);
                _updateHorizontalInputParameterPriority = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region IAxisLabelPropertyProvider

        /// <summary>
        /// The label of the horizontal axis
        /// </summary>
        public LocalizedString HorizontalIndexLabel
        {
            get { return _horizontalIndexLabel; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, nameof(HorizontalIndexLabel), _horizontalIndexLabel, value);
                _horizontalIndexLabel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The label of the vertical axis
        /// </summary>
        public LocalizedString VerticalIndexLabel
        {
            get { return _verticalIndexLabel; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, nameof(VerticalIndexLabel), _verticalIndexLabel, value);
                _verticalIndexLabel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The label of the surface of the chart
        /// </summary>
        public LocalizedString OutputLabel
        {
            get { return _outputLabel; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, nameof(OutputLabel), _outputLabel, value);
                _outputLabel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region IUnitsPropertyProvider

        /// <summary>
        /// The units for the horizontal axis
        /// </summary>
        public LocalizedString HorizontalIndexUnits
        {
            get { return _horizontalIndexUnits; }
            set
            {
                // When the loaded table defines units for index 1, only a value whose DefaultText
                // equals them exactly is accepted, and that comparison is case-sensitive. For
                // example, with table units "rpm", setting "RPM" throws. SetDescriptor passes this
                // check because it assigns the table's own string.
                if (_parameterDescriptor != null 
                    && !string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[1].Units) 
                    && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[1].Units))
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");

                var editOperation = new EditOperation<LocalizedString>(this, nameof(HorizontalIndexUnits), _horizontalIndexUnits, value);
                _horizontalIndexUnits = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The units for the vertical axis
        /// </summary>
        public LocalizedString VerticalIndexUnits
        {
            get { return _verticalIndexUnits; }
            set
            {
                // The same lock applies to the vertical axis, using index array 0. With no
                // descriptor loaded, or with empty table units, any value is accepted.
                if (_parameterDescriptor != null 
                    && !string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units) 
                    && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units))
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");

                var editOperation = new EditOperation<LocalizedString>(this, nameof(VerticalIndexUnits), _verticalIndexUnits, value);
                _verticalIndexUnits = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The units of the surface of the chart
        /// </summary>
        public LocalizedString OutputUnits
        {
            get { return _outputUnits; }
            set
            {
                // Output units are locked to the output array's units in the same way. Search
                // replacements go through this setter, so they hit the same check.
                if (_parameterDescriptor != null 
                    && !string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units) 
                    && !value.DefaultText.Equals(_parameterDescriptor.OutputArrayDescriptor.Units))
                    throw new ArgumentException("The units for the output are assigned in the SID and cannot be changed.");

                var editOperation = new EditOperation<LocalizedString>(this, nameof(OutputUnits), _outputUnits, value);
                _outputUnits = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion IUnitsPropertyProvider

        #region IHelpInformationProvider

        /// <summary>
        /// The help-information objects are read-only from outside. SetDescriptor and the
        /// deserialization paths create or re-target them.
        /// </summary>
        public SidHelpInformationDescriptor HorizontalIndexHelpInformation
        {
            get { return _horizontalIndexHelpInformation; }
        }

        public SidHelpInformationDescriptor VerticalIndexHelpInformation
        {
            get { return _verticalIndexHelpInformation; }
        }

        public SidHelpInformationDescriptor OutputHelpInformation
        {
            get { return _outputHelpInformation; }
        }

        #endregion IHelpInformationProvider
        
        #region IToolCompatibleTypesProvider implementation

        /// <summary>
        /// Only lookup tables with more than one index and without range indexing can be bound. A
        /// single-index table, for example, is filtered out. The cast assumes that
        /// FilterOnLookupTableType only passes LookupTableDescriptor instances to the lambda.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(
                (descriptor) => ((LookupTableDescriptor)descriptor).IndexCount > 1 && ((LookupTableDescriptor)descriptor).IsRangeIndexing == false);

        #endregion

        #region IChartVerticalAxisProvider implementation

        /// <summary>
        /// Alias of OutputScale for the vertical-axis interface.
        /// </summary>
        public PlotScale PlotScale
        {
            get => this.OutputScale;
        }
        #endregion

        #region ISearchable

        /// <summary>
        /// Returns the seven searchable entries: three labels as identifiers, three units in the
        /// units category and the parameter name. Each is read and written through its public
        /// property, so a search replacement follows the same checks as a direct edit.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The parents stack is wrapped in a ToolGraphNodeSearchInfo for each entry so that a
            // match can be traced back to this node's position in the tool graph.
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(HorizontalIndexLabel),() => HorizontalIndexLabel, value => HorizontalIndexLabel = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(VerticalIndexLabel),() => VerticalIndexLabel, value => VerticalIndexLabel = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(OutputLabel),() => OutputLabel, value => OutputLabel = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
                new LocaliazedStringSearchableProperty(this, nameof(VerticalIndexUnits),() => VerticalIndexUnits, value => VerticalIndexUnits = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(HorizontalIndexUnits),() => HorizontalIndexUnits, value => HorizontalIndexUnits = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new LocaliazedStringSearchableProperty(this, nameof(OutputUnits),() => OutputUnits, value => OutputUnits = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
                new ParameterNameSearchableProperty(this, nameof(ParameterName),() => ParameterName, value => ParameterName = value, "Chart3DTreeXAML", new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),
            };
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Returns <see langword="true"/> if the scale of the output parameter is at its minimum and maximum range.
        /// </summary>
        private bool IsOutputScaleAtMaximumRange
        {
            // Returns false when either default range limit of the output data type is null.
            // Otherwise it is true only when both scale bounds equal the float values of those
            // limits exactly.
            get
            {
                var minimumRangeLimit = _parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit();
                var maximumRangeLimit = _parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit();

                // A data type without defined default limits can never count as being at full
                // range, so AutoScale stays off in the constructor.
                if (minimumRangeLimit == null || maximumRangeLimit == null)
                {
                    return false;
                }

                // The limits are fetched again and converted with AsFloat, then compared with
                // float Equals, so values must match bit for bit. A low bound of 0 against a limit
                // of 0 passes, and the result then depends only on the high-bound check.
                if (ScaleLow.Equals(_parameterDescriptor.OutputArrayDescriptor
                                        .DataTypeDescriptor
                                        .DefaultMinimumRangeLimit()
                                        .ConstantValue
                                        .AsFloat()))
                    return ScaleHigh.Equals(_parameterDescriptor.OutputArrayDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsFloat());
                else
                    return false;
            }
        }

        /// <summary>
        /// Loads a new lookup-table description and brings the dependent state in line with it:
        /// grid size, fixed units and help-information names. A null descriptor is not handled, so
        /// callers must pass a resolved one.
        /// </summary>
        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            // This is assigned first so that the units setters below check against the new table
            // and not the previous one, since the check compares the value with the loaded
            // descriptor's units.
            _parameterDescriptor = descriptor;
            // Index array 0 gives the row count and index array 1 the column count. Each index's
            // data type is cast to IArrayDescriptor to read its size. For example, index arrays of
            // sizes 8 and 16 give 8 rows and 16 columns.
            Rows = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            Columns = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor).Size;

            // Units are copied only when the table defines them. Empty table units leave the
            // current units in place and leave the setters unlocked.
            if (!string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
            {
                VerticalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            }

            if (!string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[1].Units))
            {
                HorizontalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[1].Units);
            }

            if (!string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }

            // On the first load the help children do not exist yet, so they are created and
            // attached. On later loads the existing objects keep their content, and only their
            // ToolParameterName is pointed at the new array names.
            if (this.VerticalIndexHelpInformation == null)
            {
                _verticalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name));
                AddChild(_verticalIndexHelpInformation);
            }
            else
            {
                // Re-targeting keeps the same child object, so any help text entered on it is kept
                // across a parameter change.
                this.VerticalIndexHelpInformation.ToolParameterName = new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name);
            }

            if (this.HorizontalIndexHelpInformation == null)
            {
                _horizontalIndexHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[1].Name));
                AddChild(_horizontalIndexHelpInformation);
            }
            else
            {
                this.HorizontalIndexHelpInformation.ToolParameterName = new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[1].Name);
            }

            if (this.OutputHelpInformation == null)
            {
                _outputHelpInformation = new SidHelpInformationDescriptor(new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name));
                AddChild(_outputHelpInformation);
            }
            else
            {
                this.OutputHelpInformation.ToolParameterName = new DataAccess.ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name);
            }
        }

        #endregion Helper Functions
    }
}
