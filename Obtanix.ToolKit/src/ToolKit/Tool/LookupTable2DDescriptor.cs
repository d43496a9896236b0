/*
 * Describes a single-index lookup table control in a tool graph node. It holds the table's labels,
 * units, number formats, update settings, highlight color and bounds, and ties them to a
 * LookupTableDescriptor taken from the tool's SID specification maps. The constructor that takes a
 * descriptor, a parameter name change and a specification change all go through SetDescriptor.
 * SetDescriptor takes the range-indexing mode and any units fixed by the SID, and retargets the
 * two help-information children. Most property setters record an EditOperation with the old and
 * new values before assigning, then signal the change. State is saved both by Json.NET on the
 * attributed fields and by the ISerializable pair GetObjectData and the protected constructor,
 * which also reads several older document versions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Descriptor that contains all information about a 2D lookup table.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class LookupTable2DDescriptor : Node, IControlDescriptor, IExportable, ISpecificationChangeListener, ISearchable, ILocalizable, ICompatibleTypesFilterProvider, ILayoutPropertyProvider, IParameterNameSynchronizer
	{
		/// <summary>
		/// Holds location and size. The Size setter lets only the width change; the height comes
		/// from DefaultLayoutSize at construction or from deserialized data.
		/// </summary>
		[JsonProperty(PropertyName = "Bounds")]
		private SerializableBounds _bounds;

		private const int DefaultColumnWidth = 68;
		/// <summary>
		/// Row height and label height, together with TopMargin, BottomMargin, LabelBottomMargin
		/// and ArrayGridBorderWidth, are summed in DefaultLayoutSize to get the default height.
		/// </summary>
		public const int DefaultRowHeight = 19;
		public const int DefaultLabelHeight = 30;

		public const int TopMargin = 1;
		public const int LeftMargin = 1;
		public const int RightMargin = 2;
		public const int BottomMargin = 2;

		public const int LabelLeftRightMargin = 2;
		public const int LabelTopMargin = 1;
		public const int LabelBottomMargin = 3;

		public const int ArrayGridRightMargin = 2;
		public const int OutputArrayGridLeftMargin = 1;
		public const int ArrayGridBorderWidth = 2;

		/// <summary>
		/// Fixed default width that DefaultLayoutSize gives to new tables; the Size setter can
		/// change the width later.
		/// </summary>
		private const int LayoutWidth = 152;

		/// <summary>
		/// Combines device name and parameter name. It is the key for looking up the
		/// LookupTableDescriptor, and GetObjectData writes it under "_paramName".
		/// </summary>
		[JsonProperty(PropertyName = "ToolParameterName")]
		private ToolParameterName _toolParameterName;
		/// <summary>
		/// Neither serializer saves this field. Only SetDescriptor and the copy constructor assign
		/// it, so after deserialization it stays null until the parameter name is set or a
		/// specification change supplies a descriptor.
		/// </summary>
		private LookupTableDescriptor _parameterDescriptor;
		[JsonProperty(PropertyName = "IndexLabel")]
		private LocalizedString _indexLabel;
		[JsonProperty(PropertyName = "OutputLabel")]
		private LocalizedString _outputLabel;
		/// <summary>
		/// Empty unless SetDescriptor finds units declared in the SID, which then replace it.
		/// </summary>
		[JsonProperty(PropertyName = "IndexUnits")]
		private LocalizedString _indexUnits = new LocalizedString(string.Empty);
		[JsonProperty(PropertyName = "OutputUnits")]
		private LocalizedString _outputUnits = new LocalizedString(string.Empty);
		/// <summary>
		/// Starts as the element count of the first index array; in this class only
		/// DefaultLayoutSize and serialization read it.
		/// </summary>
		[JsonProperty(PropertyName = "Rows")]
		private int _rows;
		[JsonProperty(PropertyName = "UpdateOutputContinuously")]
		private bool _updateOutputContinuously;
		[JsonProperty(PropertyName = "UpdateIndexContinuously")]
		private bool _updateIndexContinuously;
		[JsonProperty(PropertyName = "IndexNumberFormat")]
		private NumberFormat _indexNumberFormat;
		[JsonProperty(PropertyName = "OutputNumberFormat")]
		private NumberFormat _outputNumberFormat;
		/// <summary>
		/// Starts as HighlightDefaultColor; deserialization overwrites it when the stored data
		/// carry a color.
		/// </summary>
		[JsonProperty(PropertyName = "HighlightColor")]
		private SerializableColor _highlightColor = HighlightDefaultColor;
		/// <summary>
		/// StringEnumConverter writes the priorities to JSON as enum names. They start at
		/// Priority.Low, which stays in effect when older binary data have no priority entries.
		/// </summary>
		[JsonProperty(PropertyName = "UpdateInputParameterPriority")]
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		private Priority _updateInputParameterPriority = Priority.Low;
		[JsonProperty(PropertyName = "UpdateOutputPriority")]
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		private Priority _updateOutputPriority = Priority.Low;
		[JsonProperty(PropertyName = "UpdateIndexPriority")]
		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		private Priority _updateIndexPriority = Priority.Low;
		/// <summary>
		/// SetDescriptor overwrites this from the descriptor's IsRangeIndexing each time it runs;
		/// CompatibleDescriptorFilter also reads it.
		/// </summary>
		[JsonProperty(PropertyName = "IsRangeIndexing")]
		private bool _isRangeIndexing;
		public static readonly SerializableColor HighlightDefaultColor = new SerializableColor(SerializableColor.KnownColor.LightSteelBlue);
		/// <summary>
		/// Set through HighlightedProperty for search highlighting; neither serializer stores it.
		/// </summary>
		private SearchableProperty _highlightedProperty;
		/// <summary>
		/// Each deserialization path and SetDescriptor create the help children when they are
		/// missing, so other members dereference them without null checks.
		/// </summary>
		[JsonProperty(PropertyName = "IndexHelpInformation")]
		private SidHelpInformationDescriptor _indexHelpInformation;
		[JsonProperty(PropertyName = "OutputHelpInformation")]
		private SidHelpInformationDescriptor _outputHelpInformation;
		/// <summary>
		/// Kept as an untyped object that is saved and restored as is and exposed through
		/// LayoutProperties; this class never looks inside it.
		/// </summary>
		[JsonProperty(PropertyName = "LayoutProperties")]
		private object _layoutProperties;

		/// <summary>
		/// Copies another descriptor. Labels, units and the tool parameter name are rebuilt through
		/// their own constructors, while bounds, the parameter descriptor, number formats and
		/// layout properties are assigned directly.
		/// </summary>
		private LookupTable2DDescriptor(LookupTable2DDescriptor descriptor)
		{
			_bounds = descriptor._bounds;
			_indexLabel = new LocalizedString(descriptor._indexLabel);
			_outputLabel = new LocalizedString(descriptor._outputLabel);
			_indexUnits = new LocalizedString(descriptor._indexUnits);
			_outputUnits = new LocalizedString(descriptor._outputUnits);
			_rows = descriptor._rows;
			_updateIndexContinuously = descriptor._updateIndexContinuously;
			_updateOutputContinuously = descriptor._updateOutputContinuously;
			_updateIndexPriority = descriptor._updateIndexPriority;
			_updateOutputPriority = descriptor._updateOutputPriority;
			_updateInputParameterPriority = descriptor._updateInputParameterPriority;
			_toolParameterName = new ToolParameterName(descriptor._toolParameterName);
			_parameterDescriptor = descriptor._parameterDescriptor;
			_isRangeIndexing = descriptor._isRangeIndexing;
			_indexNumberFormat = descriptor._indexNumberFormat;
			_outputNumberFormat = descriptor._outputNumberFormat;
			_highlightColor = descriptor._highlightColor;
			_layoutProperties = descriptor._layoutProperties;
			// Each new help child copies the source's help data but is renamed from this copy's
			// device name and the array names. With no parameter descriptor, the null-conditional
			// gives a null array name. Both children are attached with AddChild.
			_indexHelpInformation = new SidHelpInformationDescriptor(descriptor.IndexHelpInformation, new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name));
			AddChild(_indexHelpInformation);
			_outputHelpInformation = new SidHelpInformationDescriptor(descriptor.OutputHelpInformation, new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name));
			AddChild(_outputHelpInformation);
		}

		/// <summary>
		/// _toolParameterName must be set before SetDescriptor, because SetDescriptor reads its
		/// device name to name the help children. parameterDescriptor is dereferenced there, so it
		/// must not be null.
		/// </summary>
		public LookupTable2DDescriptor(LocalizedString indexLabel, LocalizedString outputLabel, ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
		{
			_toolParameterName = toolParameterName;
			SetDescriptor(parameterDescriptor);
			_indexLabel = indexLabel;
			_outputLabel = outputLabel;
			// The row count is the size of the first index array; the cast assumes that array's
			// data type descriptor is an IArrayDescriptor.
			_rows = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
			// Arrays that are read-only in the SID start with continuous UI updates turned on.
			_updateIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[0].IsReadOnly;
			_updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
			// Must come after Rows is set, since the height is derived from it. For example, 10
			// rows give a default size of 152 by 228.
			_bounds.Size = DefaultLayoutSize;
		}

		/// <summary>
		/// Json.NET calls this and then fills the opt-in fields; Deserialized then creates any
		/// missing help children.
		/// </summary>
		[JsonConstructor]
		public LookupTable2DDescriptor()
		{
		}

		protected LookupTable2DDescriptor(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			// With no document context, every version check below passes and only current formats
			// are read. The legacy branches run only when the context is non-null, so
			// LegacyUIDeserializer is dereferenced only then.
			var documentContext = context.Context as ToolKitDocumentSerializationContext;

			// The ParameterName and/or device name were encapsulated within the descriptor in MigrateGraphs(...), so their native deserializers don't reach this code.
			if(info.CanGetValue("_paramName", typeof(ToolParameterName)))
			{
				_toolParameterName = info.Get<ToolParameterName>("_paramName");
			}
			else
			{
				// This code exists to support serialization/deserialization paths that don't migrate the graph, such as unit tests.
				_toolParameterName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_paramName"));
			}

			// Documents at version 21 or lower have no range flag, so the flag stays false.
			if(documentContext == null || documentContext.Version > 21)
			{
				_isRangeIndexing = info.GetBoolean("_isRangeIndexing");
			}

			// Up to version 30, labels and units were stored as plain strings; they are wrapped in
			// LocalizedString without a localization index.
			if(documentContext == null || documentContext.Version > 30)
			{
				_indexLabel = info.Get<LocalizedString>("IndexLabel");
				_outputLabel = info.Get<LocalizedString>("OutputLabel");
				_indexUnits = info.Get<LocalizedString>("IndexUnits");
				_outputUnits = info.Get<LocalizedString>("OutputUnits");
			}
			else
			{
				_indexLabel = new LocalizedString(info.GetString("IndexLabel"));
				_outputLabel = new LocalizedString(info.GetString("OutputLabel"));
				_indexUnits = new LocalizedString(info.GetString("IndexUnits"));
				_outputUnits = new LocalizedString(info.GetString("OutputUnits"));
			}

			// Before version 68, bounds were stored in a legacy windowing format and are converted
			// by the legacy deserializer.
			if(documentContext == null || documentContext.Version >= 68)
			{
				_bounds = info.Get<SerializableBounds>("Bounds");
			}
			else
			{
				_bounds = documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
			}

			_rows = info.GetInt32("Rows");

			_updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
			_updateIndexContinuously = info.GetBoolean("UpdateIndexContinuously");
			// Each priority entry is optional; a missing one keeps the Low default from the field
			// initializers, which also run in this constructor.
			if(info.CanGetValue("_updateOutputPriority", typeof(Priority)))
			{
				_updateOutputPriority = info.Get<Priority>("_updateOutputPriority");
			}
			if(info.CanGetValue("_updateIndexPriority", typeof(Priority)))
			{
				_updateIndexPriority = info.Get<Priority>("_updateIndexPriority");
			}
			if(info.CanGetValue("_updateInputParameterPriority", typeof(Priority)))
			{
				_updateInputParameterPriority = info.Get<Priority>("_updateInputParameterPriority");
			}
			_indexNumberFormat = info.Get<NumberFormat>("IndexNumberFormat");
			_outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");

			if(documentContext == null || documentContext.Version >= 43 /*Changed serialization of colors*/)
			{
				_highlightColor = info.Get<SerializableColor>("HighlightColor");
			}
			else
			{
				_highlightColor = documentContext.LegacyUIDeserializer.DeserializeWindowsColor(info, "HighlightColor");
			}
			// GetObjectData leaves out help data that does not report IncludeInSerialization, so a
			// missing entry is normal. A fresh child is then built with UseSidDescription turned
			// off.
			if(info.Exists("_indexHelpInformation"))
			{
				_indexHelpInformation = info.Get<SidHelpInformationDescriptor>("_indexHelpInformation");
			}
			else
			{
				// _parameterDescriptor is not assigned anywhere in this constructor, so the
				// null-conditional passes a null array name here.
				_indexHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false, };
				AddChild(_indexHelpInformation);
			}
			if(info.Exists("_outputHelpInformation"))
			{
				_outputHelpInformation = info.Get<SidHelpInformationDescriptor>("_outputHelpInformation");
			}
			else
			{
				_outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false, };
				AddChild(_outputHelpInformation);
			}
			// A missing entry leaves the layout properties null.
			if(info.Exists("_layoutProperties"))
			{
				_layoutProperties = info.Get<object>("_layoutProperties");
			}
		}

		/// <summary>
		/// Runs after both deserialization routes but acts only for JSON, where a missing help
		/// entry leaves the field null; the binary constructor has already filled these in itself.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		public void Deserialized(System.Runtime.Serialization.StreamingContext context)
		{
			if(context.UsingJsonSerialization())
			{
				if(_indexHelpInformation == null)
				{
					_indexHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.IndexArrayDescriptors[0].Name)) { UseSidDescription = false, };
					AddChild(_indexHelpInformation);
				}

				if(_outputHelpInformation == null)
				{
					_outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor?.OutputArrayDescriptor.Name)) { UseSidDescription = false, };
					AddChild(_outputHelpInformation);
				}
			}
		}

		/// <summary>
		/// The keys written here must match those the protected constructor reads. Labels go out as
		/// LocalizedString, and bounds and color as serializable types, which are the shapes its
		/// current-format branches expect.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_paramName", _toolParameterName);
			info.AddValue("Bounds", _bounds);
			info.AddValue("IndexLabel", _indexLabel);
			info.AddValue("OutputLabel", _outputLabel);
			info.AddValue("IndexUnits", _indexUnits);
			info.AddValue("OutputUnits", _outputUnits);
			info.AddValue("Rows", _rows);
			info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
			info.AddValue("UpdateIndexContinuously", _updateIndexContinuously);
			info.AddValue("IndexNumberFormat", _indexNumberFormat);
			info.AddValue("OutputNumberFormat", _outputNumberFormat);
			info.AddValue("HighlightColor", _highlightColor);
			info.AddValue("_isRangeIndexing", _isRangeIndexing);
			// Help data is written only when it reports IncludeInSerialization; on reading, a
			// missing entry causes a default child to be created.
			if(_indexHelpInformation.IncludeInSerialization)
			{
				info.AddValue("_indexHelpInformation", _indexHelpInformation);
			}
			if(_outputHelpInformation.IncludeInSerialization)
			{
				info.AddValue("_outputHelpInformation", _outputHelpInformation);
			}
			info.AddValue("_updateOutputPriority", _updateOutputPriority);
			info.AddValue("_updateIndexPriority", _updateIndexPriority);
			info.AddValue("_updateInputParameterPriority", _updateInputParameterPriority);
			info.AddValue("_layoutProperties", _layoutProperties);
		}

		#region properties

		/// <summary>
		/// Gets the name of the default property.
		/// </summary>
		/// <value>The name of the default property.</value>
		public string DefaultPropertyName => "IndexLabel";

		/// <summary>
		/// Gets or sets whether the input is represented as a scalar or a range.
		/// </summary>
		public bool IsRangeIndexing { get { return _isRangeIndexing; } set { _isRangeIndexing = value; SignalPropertyChanged(nameof(IsRangeIndexing)); } }

		/// <summary>
		/// Gets or sets the color that is used to highlight the table.
		/// </summary>
		/// <value>The color that is used to highlight the table.</value>
		public SerializableColor HighlightColor
		{
			get { return _highlightColor; }
			set
			{
				// The operation is built before the field is overwritten so it captures the
				// previous value; SignalPropertyChanged gets the operation rather than just a
				// name. The setters below follow the same order.
				var operation = new EditOperation<SerializableColor>(this, nameof(HighlightColor), _highlightColor, value);
				_highlightColor = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the number format for the output array.
		/// </summary>
		/// <value>The number format for the output array.</value>
		public NumberFormat OutputNumberFormat
		{
			get { return _outputNumberFormat; }
			set
			{
				var operation = new EditOperation<NumberFormat>(this, nameof(OutputNumberFormat), _outputNumberFormat, value);
				_outputNumberFormat = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the number format for the index array.
		/// </summary>
		/// <value>The number format for the index array.</value>
		public NumberFormat IndexNumberFormat
		{
			get { return _indexNumberFormat; }
			set
			{
				var operation = new EditOperation<NumberFormat>(this, nameof(IndexNumberFormat), _indexNumberFormat, value);
				_indexNumberFormat = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value of 
		/// the index array are updated continuously to the UI.
		/// </summary>
		/// <value>True, if the value should be continuously updated; otherwise false.</value>
		public bool UpdateIndexContinuously
		{
			get { return _updateIndexContinuously; }
			set
			{
				var operation = new EditOperation<bool>(this, nameof(UpdateIndexContinuously), _updateIndexContinuously, value);
				_updateIndexContinuously = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the output array is updated continuously to the UI.
		/// </summary>
		/// <value>True, if the output should be continuously updated; otherwise false.</value>
		public bool UpdateOutputContinuously
		{
			get { return _updateOutputContinuously; }
			set
			{
				var operation = new EditOperation<bool>(this, nameof(UpdateOutputContinuously), _updateOutputContinuously, value);
				_updateOutputContinuously = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the priority to use when updating the index array.
		/// </summary>
		/// <value>The priority to use when updating the index array.</value>
		public Priority UpdateIndexPriority
		{
			get { return _updateIndexPriority; }
			set
			{
				var operation = new EditOperation<Priority>(this, nameof(UpdateIndexPriority), _updateIndexPriority, value);
				_updateIndexPriority = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the priority to use when updating the output array.
		/// </summary>
		/// <value>The priority to use when updating the output array.</value>
		public Priority UpdateOutputPriority
		{
			get { return _updateOutputPriority; }
			set
			{
				var operation = new EditOperation<Priority>(this, nameof(UpdateOutputPriority), _updateOutputPriority, value);
				_updateOutputPriority = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the priority to use when updating the input parameter.
		/// </summary>
		/// <value>The priority to use when updating the input parameter.</value>
		public Priority UpdateInputParameterPriority
		{
			get { return _updateInputParameterPriority; }
			set
			{
				var operation = new EditOperation<Priority>(this, nameof(UpdateInputParameterPriority), _updateInputParameterPriority, value);
				_updateInputParameterPriority = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets the help information for the index.
		/// </summary>
		/// <value>The help information for the index</value>
		public SidHelpInformationDescriptor IndexHelpInformation => _indexHelpInformation;

		/// <summary>
		/// Gets the help information for the output.
		/// </summary>
		/// <value>The help information for the output</value>
		public SidHelpInformationDescriptor OutputHelpInformation => _outputHelpInformation;

		/// <summary>
		/// Gets or sets the <see cref="ParameterName"/> of the parameter assigned to this descriptor.
		/// </summary>
		/// <value>The <see cref="ParameterName"/> of the parameter assigned to this descriptor.</value>
		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName; }
			// Treated as a direct edit, so a real change can raise SynchronizationRequsted.
			set { SetParameterName(value, false); }
		}

		/// <summary>
		/// Reloads the descriptor for a new parameter name, records the edit, and notifies peers
		/// unless this call is itself part of a synchronization.
		/// </summary>
		private void SetParameterName(ParameterName newParameterName, bool isSynchronizing)
		{
			// A direct edit to the same name does nothing. During synchronization, the descriptor
			// is reloaded even when the names already match.
			if(_toolParameterName.ParameterName.Equals(newParameterName) && !isSynchronizing)
			{
				return;
			}

			// The lookup keeps the current device name and swaps only the parameter name.
			LookupTableDescriptor descriptor = GetDescriptor(newParameterName);

			if(descriptor == null)
			{
				// Throws before anything is assigned, so an unknown name leaves the descriptor,
				// units and help children unchanged.
				throw new ArgumentException("Invalid ParameterName");
			}

			// Units and help children are updated before the name change is recorded.
			// SetDescriptor reads only the device name, so the old parameter name still being in
			// place does not affect it.
			SetDescriptor(descriptor);

			var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), _toolParameterName.ParameterName, newParameterName);
			_toolParameterName.ParameterName = newParameterName;
			SignalPropertyChanged(operation);

			// Only the node where the edit started raises the event, so peers updated through
			// SynchronizeParameterName do not raise it again and start a loop.
			if(!isSynchronizing)
			{
				SynchronizationRequsted?.Invoke(this);
			}
		}

		public event Action<IParameterNameSynchronizer> SynchronizationRequsted;

		/// <summary>
		/// Passes isSynchronizing as true when the source is another node. When the source is this
		/// node, its name already matches, so SetParameterName returns at its first check.
		/// </summary>
		public void SynchronizeParameterName(IParameterNameSynchronizer parameterNameSynchronizer)
		{
			SetParameterName(parameterNameSynchronizer.ParameterName, !parameterNameSynchronizer.Equals(this));
		}

		/// <summary>
		/// Gets the specification maps from the node's services; SetParameterName treats a null
		/// result as an invalid name.
		/// </summary>
		private LookupTableDescriptor GetDescriptor(ParameterName parameterName)
		{
			var toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, parameterName);
			var toolSidMap = (ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps));

			return toolSidMap.LookupTableDescriptor(toolParameterName);
		}

		/// <summary>
		/// Gets or sets the <see cref="DeviceName"/>.
		/// </summary>
		/// <value>The <see cref="DeviceName"/>.</value>
		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set
			{
				// Changes only the device part of the name. The parameter descriptor and help
				// children keep their current targets until SetDescriptor runs again.
				var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), _toolParameterName.DeviceName, value);
				_toolParameterName.DeviceName = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the parameter label for the index array.
		/// </summary>
		/// <value>The parameter label for the index array.</value>
		public LocalizedString IndexLabel
		{
			get { return _indexLabel; }
			set
			{
				var operation = new EditOperation<LocalizedString>(this, nameof(IndexLabel), _indexLabel, value);
				_indexLabel = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the parameter label for the output array.
		/// </summary>
		/// <value>The parameter label for the output array.</value>
		public LocalizedString OutputLabel
		{
			get { return _outputLabel; }
			set
			{
				var operation = new EditOperation<LocalizedString>(this, nameof(OutputLabel), _outputLabel, value);
				_outputLabel = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the units for the index array.
		/// </summary>
		/// <value>The units for the index array.</value>
		public LocalizedString IndexUnits
		{
			get { return _indexUnits; }
			set
			{
				// When the SID declares units, only a value whose default text equals them is
				// accepted; with no descriptor or no SID units, any value passes. For example,
				// with SID units "mm", setting "cm" throws, while setting "mm" with another
				// localization index is allowed. The same rule applies to OutputUnits below.
				if(_parameterDescriptor != null && !string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units) && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units))
				{
					throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");
				}

				var operation = new EditOperation<LocalizedString>(this, nameof(IndexUnits), _indexUnits, value);
				_indexUnits = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the units for the output array
		/// </summary>
		/// <value>The units for the output array.</value>
		public LocalizedString OutputUnits
		{
			get { return _outputUnits; }
			set
			{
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
		/// Gets or sets to number of output rows.
		/// </summary>
		/// <value>Number of output rows.</value>
		public int Rows
		{
			get { return _rows; }
			set
			{
				// Unlike most setters, this one creates no EditOperation and signals only the
				// name. The bounds are not recomputed from the new row count.
				_rows = value;
				SignalPropertyChanged(nameof(Rows));
			}
		}

		/// <summary>
		/// Gets or sets the position of the descriptor.
		/// </summary>
		/// <value>The position of the descriptor.</value>
		public SerializablePoint Location
		{
			get
			{
				return _bounds.Location;
			}
			set
			{
				// The operation receives the old bounds and new bounds that keep the current size.
				var operation = new EditBoundsOperation(this, nameof(Location), _bounds, new SerializableBounds(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets or sets the size of the descriptor.
		/// </summary>
		/// <value>The size of the descriptor.</value>
		public SerializableSize Size
		{
			get
			{
				return _bounds.Size;
			}
			set
			{
				// Only the width can be edited. For example, at 152 by 228, setting 200 by 400
				// gives 200 by 228, and setting width 152 again returns without signaling.
				if(_bounds.Size.Width == value.Width)
				{
					return;
				}

				var size = new SerializableSize(value.Width, _bounds.Size.Height);
				var operation = new EditBoundsOperation(this, nameof(Size), _bounds, new SerializableBounds(Location, size));
				_bounds.Size = size;
				SignalPropertyChanged(operation);
			}
		}

		// The width and height of the layout.
		private SerializableSize DefaultLayoutSize
		{
			// Height is rows times 19, plus border 2, label 30, label bottom margin 3, top margin
			// 1 and bottom margin 2. So 10 rows give 190 + 38 = 228; the width is always 152.
			get { return new SerializableSize(LayoutWidth, Rows * DefaultRowHeight + ArrayGridBorderWidth + DefaultLabelHeight + LabelBottomMargin + TopMargin + BottomMargin); }
		}

		/// <summary>
		/// Gets or Sets Layout Properties
		/// </summary>
		/// <value>the Layout Properties for this object.</value>
		public object LayoutProperties
		{
			get => _layoutProperties;
			set
			{
				var operation = new EditOperation<object>(this, nameof(LayoutProperties), _layoutProperties, value);
				_layoutProperties = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Gets a function that takes an <see cref="ParameterDescriptor"/>
		/// and returns if the <see cref="ParameterDescriptor"/> is compatible with this descriptor.
		/// </summary>
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
			CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(
				descriptor => ((LookupTableDescriptor)descriptor).IndexCount == 1 && ((LookupTableDescriptor)descriptor).IsRangeIndexing == _isRangeIndexing);

		#endregion

		#region IExportable

		/// <summary>
		/// Writes the current index and output values to the formatter under hierarchical names
		/// built from the labels.
		/// </summary>
		public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
		{
			var table = paramDoc.GetTableParameter(_toolParameterName.ParameterName);

			// Exports nothing when the document has no such table or when either the index or
			// output array is read-restricted.
			if(table != null && !table.IndexArrays[0].IsReadRestricted && !table.OutputArray.IsReadRestricted)
			{
				// Each array name starts from its own clone of the caller's name, so the index and
				// output names each gain exactly one subordinate.
				var indexHierarchicalName = hierarchicalName.Clone();
				// A non-empty label takes precedence over the array's display name.
				if(!IndexLabel.IsNullOrEmpty())
				{
					indexHierarchicalName.AddSubordinate(IndexLabel.ToString());
				}
				else
				{
					indexHierarchicalName.AddSubordinate(table.IndexArrays[0].Name.DisplayName);
				}
				var outputHierarchicalName = hierarchicalName.Clone();
				if(!OutputLabel.IsNullOrEmpty())
				{
					outputHierarchicalName.AddSubordinate(OutputLabel.ToString());
				}
				else
				{
					outputHierarchicalName.AddSubordinate(table.OutputArray.Name.DisplayName);
				}

				// Values are formatted with the number-format strings and the given culture; units
				// are passed as plain text.
				formatter.RenderLookupTable2DParameter(
					indexHierarchicalName, table.IndexArrays[0].FormattedValues(IndexNumberFormat.ToString(), cultureInfo), IndexUnits.ToString(),
					outputHierarchicalName, table.OutputArray.FormattedValues(OutputNumberFormat.ToString(), cultureInfo), OutputUnits.ToString());
			}
		}

		#endregion

		/// <summary>
		/// Makes the given descriptor current and brings the range mode, SID units and help
		/// children in line with it.
		/// </summary>
		private void SetDescriptor(LookupTableDescriptor descriptor)
		{
			_parameterDescriptor = descriptor;
			// The range mode always follows the descriptor, replacing any earlier value.
			_isRangeIndexing = _parameterDescriptor.IsRangeIndexing;

			// Assigning through the property setter produces an edit operation and a change
			// signal. The setter's SID check passes because the text equals the SID units. Units
			// that the SID leaves empty keep their current value.
			if(!string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
			{
				IndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
			}

			if(!string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
			{
				OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
			}

			// Help children are created the first time; later they are only renamed to the new
			// arrays, keeping their other content.
			if(IndexHelpInformation == null)
			{
				_indexHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name));
				AddChild(_indexHelpInformation);
			}
			else
			{
				IndexHelpInformation.ToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.IndexArrayDescriptors[0].Name);
			}

			if(OutputHelpInformation == null)
			{
				_outputHelpInformation = new SidHelpInformationDescriptor(new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name));
				AddChild(_outputHelpInformation);
			}
			else
			{
				OutputHelpInformation.ToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, _parameterDescriptor.OutputArrayDescriptor.Name);
			}
		}

		#region ISpecificationChangeListener implementation

		/// <summary>
		/// Looks the descriptor up again under the current name. A null result keeps the old
		/// descriptor, and an equal one causes no refresh, so an unchanged specification produces
		/// no edit operations.
		/// </summary>
		public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			var updatedDescriptor = toolDeviceToSidSpecificationsMaps.LookupTableDescriptor(_toolParameterName);
			if(updatedDescriptor != null && !updatedDescriptor.Equals(_parameterDescriptor))
			{
				SetDescriptor(updatedDescriptor);
			}
		}

		#endregion

		#region ISearchable Members

		public string ImageResourceKey => "Table2DTreeXAML";

		public string DisplayName
		{
			// Combines the output label and the parameter's display name through the base
			// GetDisplayName.
			get { return GetDisplayName(OutputLabel.ToString(), ParameterName.DisplayName); }
		}

		/// <summary>
		/// The first five entries read and write through this class's properties, so a units
		/// replacement is subject to the SID lock and may throw, and a parameter name replacement
		/// runs the full SetParameterName path. The help entries edit the help children directly.
		/// </summary>
		public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
		{
			return new List<SearchableProperty>
			{
				new LocaliazedStringSearchableProperty(this, nameof(IndexLabel), () => IndexLabel, (value) => IndexLabel = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
				new LocaliazedStringSearchableProperty(this, nameof(OutputLabel), () => OutputLabel, (value) => OutputLabel = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
				new LocaliazedStringSearchableProperty(this, nameof(IndexUnits), () => IndexUnits, (value) => IndexUnits = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
				new LocaliazedStringSearchableProperty(this, nameof(OutputUnits), () => OutputUnits, (value) => OutputUnits = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Units),
				new ParameterNameSearchableProperty(this, nameof(ParameterName), () => ParameterName, (value) => ParameterName = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.ParameterName),

				new LocaliazedStringSearchableProperty (this, "Index Array Help Text", () => IndexHelpInformation.Description, (value) => IndexHelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
				new StringSearchableProperty(this, "Index Array Help Link", () => IndexHelpInformation.HelpLink, (value) => IndexHelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),

				new LocaliazedStringSearchableProperty(this, "Output Array Help Text", () => OutputHelpInformation.Description, (value) => OutputHelpInformation.Description = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
				new StringSearchableProperty(this, "Output Array Help Link", () => OutputHelpInformation.HelpLink, (value) => OutputHelpInformation.HelpLink = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Help),
			};
		}

		public override SearchableProperty HighlightedProperty
		{
			// Like Rows, this setter signals by name without creating an EditOperation.
			get { return _highlightedProperty; }
			set
			{
				_highlightedProperty = value;
				SignalPropertyChanged(nameof(HighlightedProperty));
			}
		}

		#endregion

		#region ILocalizable

		/// <summary>
		/// Adds the localization indices of the two labels and two units; help text is not
		/// included.
		/// </summary>
		public void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			indices.Add(IndexLabel.LocalizationIndex);
			indices.Add(OutputLabel.LocalizationIndex);
			indices.Add(IndexUnits.LocalizationIndex);
			indices.Add(OutputUnits.LocalizationIndex);
		}

		public void AssignLocalizationIndices()
		{
			// Each index is derived from the parameter name path and the string's default text.
			// Assigning through the setters records edit operations, and the unit setters check
			// again against the SID, which passes because the default text is unchanged.
			IndexLabel = new LocalizedString(IndexLabel.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexLabel.DefaultText));
			OutputLabel = new LocalizedString(OutputLabel.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputLabel.DefaultText));
			IndexUnits = new LocalizedString(IndexUnits.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexUnits.DefaultText));
			OutputUnits = new LocalizedString(OutputUnits.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputUnits.DefaultText));
		}

		public void ClearLocalizationIndices()
		{
			// Keeps each default text and drops its localization index.
			IndexLabel = new LocalizedString(IndexLabel.DefaultText);
			OutputLabel = new LocalizedString(OutputLabel.DefaultText);
			IndexUnits = new LocalizedString(IndexUnits.DefaultText);
			OutputUnits = new LocalizedString(OutputUnits.DefaultText);
		}
		#endregion

		/// <summary>
		/// Hands the current settings to the renderer. IsShared comes from the base node, and
		/// neither Rows nor LayoutProperties is passed.
		/// </summary>
		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderLookupTable2D(_toolParameterName, 
											  IndexLabel,
											  IndexNumberFormat, 
											  IndexUnits, 
											  UpdateInputParameterPriority, 
											  UpdateIndexContinuously,
											  UpdateIndexPriority, 
											  OutputLabel, 
											  OutputNumberFormat, 
											  OutputUnits, 
											  UpdateOutputContinuously, 
											  UpdateOutputPriority, 
											  HighlightColor,
											  IsRangeIndexing,
											  Location, 
											  Size, 
											  IsShared);
		} 
	}
}
