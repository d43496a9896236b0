using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ValueMapping<TKey, TValue>
        : INotifyPropertyChanged
    {
        [JsonProperty("Key")]
        private TKey _key;
        [JsonProperty("Value")]
        private TValue _value;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonConstructor]
        public ValueMapping() { }
        public ValueMapping(TKey key, TValue value)
        {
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

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ElseValueMapping : EnumValueMapping
    {
        /// <summary>
        /// The fixed key of the fallback entry. It cannot be edited or deleted, since it comes from
        /// EnumValueMapping.
        /// </summary>
        public const String ElseString = "Else";

        [JsonConstructor]
        public ElseValueMapping()
            : base(ElseString) { }
        /// <summary>
        /// Copies the fallback with a new descriptor built from the source's descriptor, so the
        /// copy does not share it.
        /// </summary>
        public ElseValueMapping(ElseValueMapping mapping)
            : base(ElseString, new DoubleValueSourceDescriptor(mapping.Value)) { }
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]

    public class EnumValueMapping
        : ValueMapping<String, DoubleValueSourceDescriptor>
    {
        /// <summary>
        /// Serialized apart from the base "Key" so the pinned key survives a JSON round trip. The
        /// base setter never writes it.
        /// </summary>
        [JsonProperty("EnumValue")]
        private String _enumValue;

        [JsonConstructor]
        public EnumValueMapping() { }
        public EnumValueMapping(String key)
            : base(key, new DoubleValueSourceDescriptor()) { _enumValue = key; }
        public EnumValueMapping(String key, DoubleValueSourceDescriptor descriptor)
            : base(key, descriptor) { _enumValue = key; }
        /// <summary>
        /// The copy gets its own descriptor built from the original's, not a shared reference.
        /// </summary>
        public EnumValueMapping(EnumValueMapping mapping)
            : base(mapping.Key, new DoubleValueSourceDescriptor(mapping.Value)) { _enumValue = mapping.Key; }

        /// <summary>
        /// The key is pinned to the enum value given at construction. Setting it is ignored, so the
        /// base constructor's write and later edits have no effect.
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
    /// Marked as a JSON array, so it serializes as a plain list of mappings.
    /// </summary>
    [Serializable]
    [JsonArray]
    public class ValueMappingCollection<TKey, TValue> : ObservableCollection<ValueMapping<TKey, TValue>>
    {
        [JsonConstructor]
        public ValueMappingCollection() { }
        public ValueMappingCollection(System.Collections.Generic.IEnumerable<ValueMapping<TKey, TValue>> enumerable) : base(enumerable) {; }
        public ValueMappingCollection(System.Collections.Generic.List<ValueMapping<TKey, TValue>> list) : base(list) {; }
        public void Add(TKey key, TValue value)
        {
            this.Add(new ValueMapping<TKey, TValue>(key, value));
        }
        /// <summary>
        /// The fallback is known only by its runtime type, not by its key text.
        /// </summary>
        public Boolean IsElseValueMapping(ValueMapping<TKey, TValue> mapping)
        {
            return mapping is ElseValueMapping;
        }
    }
}
