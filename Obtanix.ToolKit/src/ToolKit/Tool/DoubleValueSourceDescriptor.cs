/*
 * Describes where a chart or gauge number comes from, and how parameter values that are not
 * numbers become numbers. A DoubleValueSourceDescriptor holds a source kind, a constant, a device
 * parameter name and a list of key-to-descriptor mappings. Because each mapped value is itself a
 * descriptor, mappings can nest. Each simple property setter captures the old and new value in an
 * edit operation before assigning, then signals the change with it; the mapping toggle groups its
 * adds and removes into one aggregated change. The bound parameter's data type, looked up through
 * a service, decides which fixed mappings are created, and these always end with an Else mapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A key paired with a value that raises PropertyChanged on every set of either, even when the
    /// value is unchanged. Only the private fields go to JSON (opt-in), so JSON loading writes the
    /// fields directly and raises no events.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ValueMapping<TKey, TValue>
        : INotifyPropertyChanged
    {
        [JsonProperty("Key")]
        private TKey _key;
        [JsonProperty("Value")]
        private TValue _value;

        /// <summary>
        /// NonSerialized keeps binary serialization from trying to write the event's subscribers
        /// along with the mapping.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonConstructor]
        public ValueMapping() { }
        public ValueMapping(TKey key, TValue value)
        {
            // Key is virtual: in an EnumValueMapping this assignment reaches the override that
            // ignores it, so that subclass keeps its key in its own field, set after this
            // constructor returns.
            Key = key;
            Value = value;
        }

        public virtual TKey Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Key)));
            }
        }
        public TValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
        public virtual Boolean CanEditKey
        {
            get { return true; }
        }
        public virtual Boolean CanDelete
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The catch-all mapping for parameter values that no other mapping lists; lookups find it by
    /// its type rather than by its key.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ElseValueMapping : EnumValueMapping
    {
        public const String ElseString = "Else";

        [JsonConstructor]
        public ElseValueMapping()
            : base(ElseString) { }
        /// <summary>
        /// Copies the mapped descriptor deeply; the key is set to ElseString again rather than read
        /// from the source mapping.
        /// </summary>
        public ElseValueMapping(ElseValueMapping mapping)
            : base(ElseString, new DoubleValueSourceDescriptor(mapping.Value)) { }
    }

    /// <summary>
    /// A mapping whose key is fixed at construction and cannot be edited or deleted
    /// (CreateFixedMappings uses enumeration element names and the boolean texts). The key lives in
    /// _enumValue, stored in JSON as EnumValue, while the base _key field stays at its default.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]

    public class EnumValueMapping
        : ValueMapping<String, DoubleValueSourceDescriptor>
    {
        [JsonProperty("EnumValue")]
        private String _enumValue;

        [JsonConstructor]
        public EnumValueMapping() { }
        public EnumValueMapping(String key)
            : base(key, new DoubleValueSourceDescriptor()) { _enumValue = key; }
        public EnumValueMapping(String key, DoubleValueSourceDescriptor descriptor)
            : base(key, descriptor) { _enumValue = key; }
        public EnumValueMapping(EnumValueMapping mapping)
            : base(mapping.Key, new DoubleValueSourceDescriptor(mapping.Value)) { _enumValue = mapping.Key; }

        /// <summary>
        /// The setter ignores every value, so the key stays as the constructor gave it; any write
        /// to Key has no effect and raises no PropertyChanged.
        /// </summary>
        public override String Key
        {
            get
            {
                return _enumValue;
            }
            set
            {
                ; //do nothing
            }
        }
        public override Boolean CanEditKey
        {
            get { return false; }
        }
        public override Boolean CanDelete
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Observable list of mappings, written to JSON as a plain array; the descriptor uses it with
    /// string keys, the view model with descriptor keys and child view-model values.
    /// </summary>
    [Serializable]
    [JsonArray]
    public class ValueMappingCollection<TKey, TValue> : ObservableCollection<ValueMapping<TKey, TValue>>
    {
        [JsonConstructor]
        public ValueMappingCollection() { }
        public ValueMappingCollection(System.Collections.Generic.IEnumerable<ValueMapping<TKey, TValue>> enumerable) : base(enumerable) {; }
        public ValueMappingCollection(System.Collections.Generic.List<ValueMapping<TKey, TValue>> list) : base(list) {; }
        /// <summary>
        /// Always wraps the pair in a plain ValueMapping, never an EnumValueMapping or
        /// ElseValueMapping.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this.Add(new ValueMapping<TKey, TValue>(key, value));
        }
        /// <summary>
        /// Only a ValueMapping&lt;string, DoubleValueSourceDescriptor&gt; can be an
        /// ElseValueMapping, so with other type arguments this returns false.
        /// </summary>
        public Boolean IsElseValueMapping(ValueMapping<TKey, TValue> mapping)
        {
            return mapping is ElseValueMapping;
        }
    }

    /// <summary>
    /// A number a chart or gauge reads: a constant, or the value of a device parameter. A
    /// parameter whose values are not numbers (an enumeration, a boolean, a text) is turned into a
    /// number through value mappings: each parameter value maps to its own value source, and the
    /// "Else" mapping covers the values not listed.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class DoubleValueSourceDescriptor : Node, ICompatibleTypesFilterProvider, IParameterAssociate, IDeviceAssociate, IUpdateOptionsProvider
    {
        /// <summary>
        /// Written to JSON as the enum member name rather than its number.
        /// </summary>
        [JsonProperty("Source")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ValueSource _source;

        [JsonProperty("ConstantValue")]
        private double _constantValue;

        [JsonProperty("ToolParameterName")]
        private ToolParameterName _toolParameterName;

        [JsonProperty("UpdateContinuously")]
        private bool _updateContinuously;

        /// <summary>
        /// Starts at Normal for new descriptors; also written to JSON by name.
        /// </summary>
        [JsonProperty("UpdatePriority")]
        [JsonConverter(typeof(StringEnumConverter))]
        private Priority _updatePriority = Priority.Normal;

        /// <summary>
        /// Initialized here so every constructor starts with an empty, non-null list; a JSON null
        /// can still replace it, which the OnDeserialized handler repairs.
        /// </summary>
        [JsonProperty("ValueMappings")]
        private ValueMappingCollection<string, DoubleValueSourceDescriptor> _valueMappings = new ValueMappingCollection<string, DoubleValueSourceDescriptor>();

        /// <summary>
        /// Cached result of UpdateDataType; CreateFixedMappings and AddingMappingsAllowed read it
        /// to tell enumerations and booleans from other types.
        /// </summary>
        [JsonProperty("DataType")]
        private IDataTypeDescriptor _dataType;

        [JsonConstructor]
        public DoubleValueSourceDescriptor()
        {
            _source = ValueSource.None;
        }

        public DoubleValueSourceDescriptor(double constantValue)
        {
            _source = ValueSource.Constant;
            _constantValue = constantValue;
        }

        public DoubleValueSourceDescriptor(ToolParameterName toolParameterName)
        {
            _source = ValueSource.Parameter;
            _toolParameterName = toolParameterName;
        }

        public DoubleValueSourceDescriptor(DeviceName deviceName, ParameterName parameterName)
            : this(new ToolParameterName(deviceName, parameterName))
        {
        }

        /// <summary>
        /// A copy with copies of the parameter name and of every mapping, so nothing is shared
        /// with the original.
        /// </summary>
        public DoubleValueSourceDescriptor(DoubleValueSourceDescriptor other)
        {
            _source = other._source;
            _constantValue = other._constantValue;
            // The parameter name is copied rather than shared, because the ParameterName and
            // DeviceName setters change that object in place and would otherwise rename the
            // original too.
            _toolParameterName = other._toolParameterName == null ? null : new ToolParameterName(other._toolParameterName);
            _updateContinuously = other._updateContinuously;
            _updatePriority = other._updatePriority;
            // The data type descriptor is assigned by reference.
            _dataType = other._dataType;
            // CopyMapping keeps each mapping's subtype and copies its descriptor, so a copied Else
            // mapping is still found as the fallback.
            foreach (var mapping in other._valueMappings)
            {
                _valueMappings.Add(CopyMapping(mapping));
            }
        }

        /// <summary>
        /// Reads the values GetObjectData writes, under the same keys; data written without
        /// _valueMappings or _dataType loads with an empty mapping list and a null data type.
        /// </summary>
        protected DoubleValueSourceDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _source = info.Get<ValueSource>("_source");
            _constantValue = info.GetDouble("_constantValue");
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _updatePriority = info.Get<Priority>("_updatePriority");
            _valueMappings = info.CanGetValue("_valueMappings")
                ? info.Get<ValueMappingCollection<string, DoubleValueSourceDescriptor>>("_valueMappings")
                : new ValueMappingCollection<string, DoubleValueSourceDescriptor>();
            _dataType = info.CanGetValue("_dataType") ? info.Get<IDataTypeDescriptor>("_dataType") : null;
        }

        /// <summary>
        /// These key strings must match the ones read in the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_source", _source);
            info.AddValue("_constantValue", _constantValue);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_updatePriority", _updatePriority);
            info.AddValue("_valueMappings", _valueMappings);
            info.AddValue("_dataType", _dataType);
        }

        [OnDeserialized]
        private void DoubleValueSourceDeserialized(StreamingContext context)
        {
            // A JSON null for ValueMappings would otherwise leave the field null, and UsesMappings
            // reads its Count.
            if (_valueMappings == null)
            {
                _valueMappings = new ValueMappingCollection<string, DoubleValueSourceDescriptor>();
            }
        }

        public ValueSource Source
        {
            get { return _source; }
            set
            {
                // Setting the current source returns before an edit operation is created, so
                // nothing is recorded or signaled.
                if (_source == value)
                {
                    return;
                }
                // Built before the assignment so the operation captures the previous source.
                var operation = new EditOperation<ValueSource>(this, nameof(Source), _source, value);
                _source = value;
                // Switching to Parameter gives the descriptor an empty parameter name if it had
                // none; switching away keeps the name, the constant and the mappings.
                if (_source == ValueSource.Parameter && _toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName();
                }
                SignalPropertyChanged(operation);
            }
        }

        public double ConstantValue
        {
            get { return _constantValue; }
            set
            {
                // No equality check here: assigning the current value still records an operation
                // and signals a change, as in DeviceName, UpdateContinuously and UpdatePriority.
                var operation = new EditOperation<double>(this, nameof(ConstantValue), _constantValue, value);
                _constantValue = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolParameterName ToolParameterName => _toolParameterName;

        public ParameterName ParameterName
        {
            get { return _toolParameterName?.ParameterName; }
            set
            {
                // Creates an empty parameter name on first use, so a parameter can be set before
                // the device, or while the source is not Parameter.
                var toolParameterName = _toolParameterName ?? (_toolParameterName = new ToolParameterName());
                // Setting the current name returns before any operation is recorded.
                if (Equals(toolParameterName.ParameterName, value))
                {
                    return;
                }
                var operation = new EditOperation<ParameterName>(this, nameof(ParameterName), toolParameterName.ParameterName, value);
                toolParameterName.ParameterName = value;
                // Looked up after the name changes, so the data type follows the new parameter,
                // and before the signal, so handlers already see the updated DataType.
                UpdateDataType();
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName?.DeviceName; }
            set
            {
                var toolParameterName = _toolParameterName ?? (_toolParameterName = new ToolParameterName());
                var operation = new EditOperation<DeviceName>(this, nameof(DeviceName), toolParameterName.DeviceName, value);
                toolParameterName.DeviceName = value;
                // UpdateDataType does nothing while ParameterName is null, so setting the device
                // first leaves DataType unchanged until a parameter is named.
                UpdateDataType();
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, nameof(UpdateContinuously), _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public Priority UpdatePriority
        {
            get { return _updatePriority; }
            set
            {
                var operation = new EditOperation<Priority>(this, nameof(UpdatePriority), _updatePriority, value);
                _updatePriority = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// The data type of the bound parameter, as last looked up in the tool's specifications.
        /// </summary>
        public IDataTypeDescriptor DataType => _dataType;

        /// <summary>
        /// Edits made straight on this collection record no change operations; AddValueMapping and
        /// the UsesMappings setter are the paths that record them.
        /// </summary>
        public ValueMappingCollection<string, DoubleValueSourceDescriptor> ValueMappings => _valueMappings;

        /// <summary>
        /// True while a parameter source maps its values to numbers through ValueMappings.
        /// Switching it on for an enumeration (or boolean) parameter lists one mapping per value
        /// plus "Else"; switching it off drops the mappings.
        /// </summary>
        public bool UsesMappings
        {
            // Because the getter also checks Source, mappings left in place after Source moves
            // away from Parameter make this read false.
            get { return _source == ValueSource.Parameter && _valueMappings.Count > 0; }
            set
            {
                if (value == UsesMappings)
                {
                    return;
                }
                // Begin and End group every add or remove below into one change named
                // UsesMappings; the finally closes the group even if a step throws.
                BeginAggregatingChangeOperations(nameof(UsesMappings));
                try
                {
                    if (value)
                    {
                        // For a boolean parameter this adds True, False and Else, in that order;
                        // for a numeric or text parameter it adds only Else.
                        foreach (var mapping in CreateFixedMappings())
                        {
                            AddValueMapping(mapping);
                        }
                    }
                    else
                    {
                        // Iterates a snapshot because each pass removes from the live list; the
                        // index is taken before removal, and for [A, B, C] the recorded indexes
                        // are 0, 0, 0, since each pass removes the current first item.
                        foreach (var mapping in _valueMappings.ToArray())
                        {
                            AddChangeOperation(new RemoveValueMappingOperation<string, DoubleValueSourceDescriptor>(() => _valueMappings, mapping, _valueMappings.IndexOf(mapping)));
                            _valueMappings.Remove(mapping);
                        }
                    }
                }
                finally
                {
                    EndAggregatingChangeOperations();
                }
                // ValueMappings is signaled as well, so listeners that rebuild on mapping changes,
                // such as the view model, react to the toggle.
                SignalPropertyChanged(nameof(UsesMappings));
                SignalPropertyChanged(nameof(ValueMappings));
            }
        }

        /// <summary>
        /// Mappings of any key may be added when the values are not a fixed list (an enumeration or
        /// a boolean), so the keys are typed in by the designer.
        /// </summary>
        public bool AddingMappingsAllowed =>
            UsesMappings && !(_dataType is EnumeratedIntegerDescriptor) && !(_dataType is BooleanDescriptor);

        /// <summary>
        /// Hidden from property browsing; built from the numeric, boolean and string descriptor
        /// types, and FilterOnDataTypeDescriptor runs on every read.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(NumericDescriptorBase), typeof(BooleanDescriptor), typeof(StringDescriptor));

        /// <summary>
        /// The value source that a parameter value (as text) maps to: the mapping with that key,
        /// else the "Else" mapping, else none.
        /// </summary>
        public DoubleValueSourceDescriptor GetValueMappingValue(string value, IParameterDescriptor parameterDescriptor)
        {
            // Keys are compared with string ==, which is ordinal and case-sensitive: with keys
            // True and False, the text "True" matches its mapping while "true" falls to Else. Else
            // is left out of the first search and found by type in the second; the result is null
            // when neither finds anything, as with no mappings.
            var mapping = _valueMappings.FirstOrDefault(valueMapping => !(valueMapping is ElseValueMapping) && valueMapping.Key == value)
                          ?? _valueMappings.FirstOrDefault(valueMapping => valueMapping is ElseValueMapping);
            return mapping?.Value;
        }

        public DoubleValueSourceDescriptor DeepCopy()
        {
            return DeepCopy<DoubleValueSourceDescriptor>();
        }

        /// <summary>
        /// Takes the data type of the bound parameter from the specifications of the tool.
        /// </summary>
        protected void UpdateDataType()
        {
            // The specification maps come from the node's service lookup; without them, or without
            // a parameter name, DataType keeps its previous value.
            var maps = GetService(typeof(ToolDeviceToSidSpecificationsMaps)) as ToolDeviceToSidSpecificationsMaps;
            if (maps != null && _toolParameterName?.ParameterName != null)
            {
                // A parameter missing from the specifications, or one without a data type
                // descriptor, also leaves the previous data type in place rather than clearing it.
                _dataType = maps.ParameterDescriptor(_toolParameterName)?.DataTypeDescriptor ?? _dataType;
            }
        }

        internal void AddValueMapping(ValueMapping<string, DoubleValueSourceDescriptor> mapping)
        {
            // The index is Count before the add, which is the place the mapping takes at the end
            // of the list; the operation gets a getter for the field, so it reads whatever
            // collection the field holds when it runs.
            AddChangeOperation(new AddValueMappingOperation<string, DoubleValueSourceDescriptor>(() => _valueMappings, mapping, _valueMappings.Count));
            _valueMappings.Add(mapping);
        }

        private IEnumerable<ValueMapping<string, DoubleValueSourceDescriptor>> CreateFixedMappings()
        {
            // Refreshes the data type first, so the choice follows the parameter bound now; each
            // created mapping gets a new descriptor whose Source is None.
            UpdateDataType();
            var mappings = new List<ValueMapping<string, DoubleValueSourceDescriptor>>();
            if (_dataType is EnumeratedIntegerDescriptor enumerated)
            {
                // One mapping per enumeration element, in element order, keyed by the element
                // name.
                mappings.AddRange(enumerated.Enumeration.Elements.Select(element => new EnumValueMapping(element.Name)));
            }
            else if (_dataType is BooleanDescriptor)
            {
                mappings.Add(new EnumValueMapping(bool.TrueString));
                mappings.Add(new EnumValueMapping(bool.FalseString));
            }
            // Else is added last for every data type, including a null one.
            mappings.Add(new ElseValueMapping());
            return mappings;
        }

        private static ValueMapping<string, DoubleValueSourceDescriptor> CopyMapping(ValueMapping<string, DoubleValueSourceDescriptor> mapping)
        {
            // Else is tested first because it derives from EnumValueMapping; in the other order an
            // Else mapping would be copied as an EnumValueMapping keyed Else and no longer be
            // found as the fallback.
            if (mapping is ElseValueMapping elseMapping)
            {
                return new ElseValueMapping(elseMapping);
            }
            if (mapping is EnumValueMapping enumMapping)
            {
                return new EnumValueMapping(enumMapping);
            }
            return new ValueMapping<string, DoubleValueSourceDescriptor>(mapping.Key, new DoubleValueSourceDescriptor(mapping.Value));
        }

        public override string ToString()
        {
            // Constants use the current culture, so 1.5 shows as 1,5 where the comma is the
            // decimal separator; a parameter source without a name gives null, and a None source
            // an empty string.
            return _source == ValueSource.Constant
                ? _constantValue.ToString(System.Globalization.CultureInfo.CurrentCulture)
                : _source == ValueSource.Parameter ? _toolParameterName?.ToString() : string.Empty;
        }
    }
}
