using System;
using Newtonsoft.Json;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The name of a device as a tool knows it (a tool may address several devices). Equal when
    /// the names are equal.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public partial class DeviceName : IEquatable<DeviceName>
    {
        [JsonProperty(PropertyName = "DefaultName")]
        private string _defaultName;

        private string _localizedName;

        [JsonConstructor]
        protected DeviceName()
        {
            _defaultName = string.Empty;
        }

        public DeviceName(string defaultName)
        {
            _defaultName = defaultName ?? string.Empty;
        }

        public DeviceName(DeviceName other)
            : this(other?.DefaultName)
        {
        }

        public string DefaultName
        {
            get { return _defaultName; }
            set { _defaultName = value ?? string.Empty; }
        }

        /// <summary>The name shown to the user; the default name until one is set.</summary>
        [JsonProperty(PropertyName = "LocalizedName")]
        public string LocalizedName
        {
            get { return _localizedName ?? _defaultName; }
            set { _localizedName = value; OnRenamed(); }
        }

        public bool Equals(DeviceName other)
        {
            return !ReferenceEquals(other, null) && string.Equals(_defaultName, other._defaultName, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceName);
        }

        public override int GetHashCode()
        {
            return _defaultName.GetHashCode();
        }

        public override string ToString()
        {
            return LocalizedName;
        }
    }
}
