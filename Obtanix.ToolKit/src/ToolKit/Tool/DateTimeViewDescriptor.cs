/*
 * Describes a date/time display control on a tool form and keeps its settings: identifier text,
 * bounds, bound parameter, date and time formats, read-only flag, and update behaviour. Settings
 * are persisted twice: JSON uses the attributed fields, while binary serialization uses the
 * constructor and GetObjectData with different key names. Every public setter builds an undo/redo
 * operation from the old value before assigning, then passes it to SignalPropertyChanged. Help
 * text lives in a SidHelpInformationDescriptor child node, which the constructors and
 * SetParameterDescriptor add when it is missing. Specify hands every setting to a graph renderer,
 * and DateTimeViewModel reads the same properties for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class DateTimeViewDescriptor : Node, IControlDescriptor, IDateTimeEditorDescriptor
	{
		[JsonProperty(PropertyName = "Bounds")]
		private SerializableBounds _bounds = new SerializableBounds(0, 0, 0, 0);
		[JsonProperty(PropertyName = "Identifier")]
		private LocalizedString _identifier;
		[JsonProperty(PropertyName = "IsReadOnly")]
		private bool _isReadOnly = true;
		[JsonProperty(PropertyName = "ToolParameterName")]
		private ToolParameterName _toolParameterName;
		[JsonProperty(PropertyName = "UpdateContinuously")]
		private bool _updateContinuously;
		[JsonProperty(PropertyName = "ParameterDescriptor")]
		private ParameterDescriptor _parameterDescriptor;
		[JsonProperty(PropertyName = "TimeFormat")]
		private string _timeFormat = TimeFormatConverter.SupportedTimeFormats[0];
		[JsonProperty(PropertyName = "DateFormat")]
		private string _dateFormat = DateFormatConverter.SupportedDateFormats[0];
		[JsonProperty(PropertyName = "IdentifierPosition")]
		[JsonConverter(typeof(StringEnumConverter))]
		private ToolControlViewModelBase.IdentifierPosition _identifierPosition;
		[JsonProperty(PropertyName = "UpdatePriority")]
		[JsonConverter(typeof(StringEnumConverter))]
		private Priority _updatePriority = Priority.Normal;
		/// <summary>
		/// Not serialized; it only marks which property a search currently highlights.
		/// </summary>
		private SearchableProperty _highlightedProperty;

		/// <summary>
		/// Used for cloning: the identifier and parameter name are rebuilt through their copy
		/// constructors, and the help child is recreated from the source's help data rather than
		/// shared between nodes.
		/// </summary>
		private DateTimeViewDescriptor(DateTimeViewDescriptor other)
		{
			_bounds = other._bounds;
			_identifier = new LocalizedString(other._identifier);
			_isReadOnly = other._isReadOnly;
			_toolParameterName = new ToolParameterName(other._toolParameterName);
			_updateContinuously = other._updateContinuously;
			_updatePriority = other._updatePriority;
			_parameterDescriptor = other._parameterDescriptor;
			_dateFormat = other._dateFormat;
			_timeFormat = other._timeFormat;
			_identifierPosition = other._identifierPosition;
			AddChild(new SidHelpInformationDescriptor(other.HelpInformation, _toolParameterName));
		}

		/// <summary>
		/// SetParameterDescriptor also attaches the help child, so the parameter name must be
		/// assigned first because the help descriptor is built from it.
		/// </summary>
		public DateTimeViewDescriptor(LocalizedString identifier, ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
		{
			_toolParameterName = toolParameterName;
			_identifier = identifier;
			SetParameterDescriptor(parameterDescriptor);
		}

		protected DateTimeViewDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Documents saved before format version 68 stored bounds in a legacy window-bounds
			// layout and need the legacy deserializer to convert them.
			if (context.Context is ToolKitDocumentSerializationContext documentContext && documentContext.Version < 68)
				_bounds = documentContext.LegacyUIDeserializer.DeserializeWindowsBounds(info, "Bounds");
			else
				_bounds = info.Get<SerializableBounds>("Bounds");
			_toolParameterName = info.Get<ToolParameterName>("_paramName");
			_updateContinuously = info.GetBoolean("_updateContinuously");
			_parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
			_identifier = info.Get<LocalizedString>("_identifier");
			_isReadOnly = info.GetBoolean("_isReadOnly");
			_timeFormat = info.GetString("_timeFormat");
			_dateFormat = info.GetString("_dateFormat");
			// Older streams may lack these keys; a missing position falls back to Left, and a
			// missing priority keeps the field initializer's Normal.
			if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
				_identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
			else
				_identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;
			if (info.CanGetValue("_updatePriority", typeof(Priority)))
				_updatePriority = info.Get<Priority>("_updatePriority");
			// The binary path restores the help child here, while JSON restores it in
			// Deserialized.
			AddSidHelpInformationDescriptor(_toolParameterName, false);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_paramName", _toolParameterName);
			info.AddValue("_identifier", _identifier);
			info.AddValue("Bounds", _bounds);
			info.AddValue("_updateContinuously", _updateContinuously);
			info.AddValue("_parameterDescriptor", _parameterDescriptor);
			info.AddValue("_isReadOnly", _isReadOnly);
			info.AddValue("_timeFormat", _timeFormat);
			info.AddValue("_dateFormat", _dateFormat);
			info.AddValue("_identifierPosition", _identifierPosition);
			info.AddValue("_updatePriority", _updatePriority);
		}

		/// <summary>
		/// The check limits this to JSON, because binary deserialization already added the help
		/// child in the serialization constructor.
		/// </summary>
		[OnDeserialized()]
		public void Deserialized(StreamingContext context)
		{
			if (context.UsingJsonSerialization())
				AddSidHelpInformationDescriptor(_toolParameterName, false);
		}

		public string DefaultPropertyName
		{
			get { return "Identifier"; }
		}

		public LocalizedString Identifier
		{
			get { return _identifier; }
			set
			{
				var undoRedoAction = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
				// Null identifiers are rejected because DisplayName, Export and the localization
				// methods dereference Identifier.
				_identifier = value ?? throw new ArgumentNullException();
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public SerializablePoint Location
		{
			get { return _bounds.Location; }
			set
			{
				// The new bounds combine the requested location with the current size, so undo and
				// redo restore the whole rectangle.
				var undoRedoAction = new EditBoundsOperation(this, "Location", _bounds, new SerializableBounds(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public SerializableSize Size
		{
			get { return _bounds.Size; }
			set
			{
				var undoRedoAction = new EditBoundsOperation(this, "Size", _bounds, new SerializableBounds(Location, value));
				_bounds.Size = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public Boolean ReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				var undoRedoAction = new EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
				_isReadOnly = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName;	}
			set
			{
				// Reassigning the same name does nothing, so no undo step is created and no lookup
				// is done.
				if (_toolParameterName.ParameterName.Equals(value))
					return;

				var newParamName = new ToolParameterName(_toolParameterName.DeviceName, value);
				// The descriptor is looked up under the new name before anything changes; if the
				// device has no such parameter, the exception leaves the control untouched.
				var paramDescriptor = ((ToolDeviceToSidSpecificationsMaps)GetService(typeof(ToolDeviceToSidSpecificationsMaps))).ParameterDescriptor(newParamName);
				if (paramDescriptor == null)
					throw new ArgumentException("Invalid ParameterName");
				SetParameterDescriptor(paramDescriptor);
				var undoRedoAction = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
				// Changes the name inside the existing ToolParameterName instead of replacing it,
				// so the help child created from it keeps referring to the same object.
				_toolParameterName.ParameterName = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set
			{
				var undoRedoAction = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
				_toolParameterName.DeviceName = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public string TimeFormat
		{
			get { return _timeFormat; }
			set
			{
				var undoRedoAction = new EditOperation<string>(this, "TimeFormat", _timeFormat, value);
				_timeFormat = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public string DateFormat
		{
			get { return _dateFormat; }
			set
			{
				var undoRedoAction = new EditOperation<string>(this, "DateFormat", _dateFormat, value);
				_dateFormat = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public Boolean UpdateContinuously
		{
			get { return _updateContinuously; }
			set
			{
				var undoRedoAction = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
				_updateContinuously = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		public Priority UpdatePriority
		{
			get { return _updatePriority; }
			set
			{
				var undoRedoAction = new EditOperation<Priority>(this, "UpdatePriority", _updatePriority, value);
				_updatePriority = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		/// <summary>
		/// Returns null until a help child has been added; the help entries in
		/// GetSearchableProperties rely on it being present.
		/// </summary>
		public SidHelpInformationDescriptor HelpInformation => Children.FirstOrDefault(child => child is SidHelpInformationDescriptor) as SidHelpInformationDescriptor;

		public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
		{
			get
			{
				return _identifierPosition;
			}

			set
			{
				var undoRedoAction = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
				_identifierPosition = value;
				SignalPropertyChanged(undoRedoAction);
			}
		}

		/// <summary>
		/// Limits parameter choices to those whose data type descriptor is a WgTimeDescriptor, the
		/// same test DateTimeViewModel.ParameterIsCompatible applies.
		/// </summary>
		public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			get
			{ return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(new[] { typeof(WgTimeDescriptor) }); }
		}

		/// <summary>
		/// Attaching the help child only when absent keeps exactly one help node when the
		/// descriptor is replaced later.
		/// </summary>
		private void SetParameterDescriptor(ParameterDescriptor paramDescr)
		{
			_parameterDescriptor = paramDescr;
			if (HelpInformation == null)
				AddChild(new SidHelpInformationDescriptor(_toolParameterName));
		}

		/// <summary>
		/// Writes nothing if the parameter is missing from the document or read-restricted.
		/// Otherwise the entry is named by appending the identifier, or the parameter's display
		/// name when the identifier is empty, to a clone of the hierarchical name.
		/// </summary>
		public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, Obtanix.DataAccess.Formatters.IExportFormatter formatter, System.Globalization.CultureInfo cultureInfo)
		{
			var param = paramDoc.Parameter(_toolParameterName.ParameterName);
			if (param != null && !param.IsReadRestricted)
			{
				var exportName = hierarchicalName.Clone();
				if (!LocalizedString.IsNullOrEmpty(Identifier))
					exportName.AddSubordinate(Identifier.ToString());
				else
					exportName.AddSubordinate(_toolParameterName.ParameterName.DisplayName);
				formatter.RenderBasicParameter(exportName, param.ValueAsString(null, cultureInfo));
			}
		}

		/// <summary>
		/// Only a non-null descriptor that differs from the current one replaces it, so a device
		/// specification without this parameter keeps the old descriptor.
		/// </summary>
		public void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			var newParameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(_toolParameterName);
			if (newParameterDescriptor != null && !newParameterDescriptor.Equals(_parameterDescriptor))
				SetParameterDescriptor(newParameterDescriptor);
		}

		public string ImageResourceKey => "DateTimeTreeXAML";

		public string DisplayName => GetDisplayName(Identifier.ToString(), ParameterName.DisplayName);

	    /// <summary>
	    /// Exposes four searchable entries, identifier, parameter name, help text and help link,
	    /// each with a getter and setter so search-and-replace goes through the normal undoable
	    /// setters or the help child.
	    /// </summary>
	    public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
	    {
	        return new List<SearchableProperty>
	        {
	            new LocaliazedStringSearchableProperty(
	                this, "Identifier", () => Identifier, value => Identifier = value,
	                ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
	                SearchableProperty.PropertyCategory.Identifier),
	            new ParameterNameSearchableProperty(
	                this, "ParameterName", () => ParameterName, value => ParameterName = value,
	                ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
	                SearchableProperty.PropertyCategory.ParameterName),
	            new LocaliazedStringSearchableProperty(
	                this, "Help Text", () => HelpInformation.Description, value => HelpInformation.Description = value,
	                ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
	                SearchableProperty.PropertyCategory.Help),
	            new StringSearchableProperty(
	                this, "Help Link", () => HelpInformation.HelpLink, value => HelpInformation.HelpLink = value,
	                ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents),
	                SearchableProperty.PropertyCategory.Help),
	        };
	    }

	    public override SearchableProperty HighlightedProperty
	    {
	        get { return _highlightedProperty; }
	        // Raised without an undo operation, so moving the search highlight is not recorded as
	        // an edit.
	        set
	        {
	            _highlightedProperty = value;
	            SignalPropertyChanged("HighlightedProperty");
	        }
	    }

	    public void AddLocalizationIndicesTo(ICollection<string> indices)
	    {
	        indices.Add(Identifier.LocalizationIndex);
	    }

	    public void AssignLocalizationIndices()
	    {
	        // The index is derived from the parameter's name path and the identifier's default
	        // text, and going through the setter makes the change undoable.
	        Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
	    }

	   public void ClearLocalizationIndices()
	   {
           // Rebuilding from the default text alone drops the localization index.
           Identifier = new LocalizedString(Identifier.DefaultText);
	   }

       public override void Specify(IGraphRenderer formatter)
	    {
	        formatter.RenderDateTimeView(_toolParameterName, Identifier, DateFormat, TimeFormat, IdentifierPosition, ReadOnly, UpdateContinuously, UpdatePriority, Location, Size, IsShared);
	    }
	}
}
