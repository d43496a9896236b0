using System;
using Newtonsoft.Json;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A parameter as a tool addresses it: the device (null for the tool's only or default
    /// device) and the parameter name there. Equal when both parts are equal.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public partial class ToolParameterName : IEquatable<ToolParameterName>
    {
        [JsonConstructor]
        public ToolParameterName()
        {
        }

        public ToolParameterName(DeviceName deviceName, ParameterName parameterName)
        {
            DeviceName = deviceName;
            ParameterName = parameterName;
        }

        public ToolParameterName(ToolParameterName other)
            : this(other?.DeviceName, other?.ParameterName)
        {
        }

        /// <summary>
        /// A name of no device, such as a calculated plot's.
        /// </summary>
        public ToolParameterName(string parameterName)
            : this(new DeviceName(string.Empty), new ParameterName(new[] { parameterName }))
        {
        }

        [JsonProperty(PropertyName = "DeviceName")]
        public DeviceName DeviceName { get; set; }

        [JsonProperty(PropertyName = "ParameterName")]
        public ParameterName ParameterName { get; set; }

        public bool Equals(ToolParameterName other)
        {
            return !ReferenceEquals(other, null)
                && Equals(DeviceName, other.DeviceName)
                && Equals(ParameterName, other.ParameterName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ToolParameterName);
        }

        public override int GetHashCode()
        {
            return (DeviceName == null ? 0 : DeviceName.GetHashCode() * 397) ^ (ParameterName == null ? 0 : ParameterName.GetHashCode());
        }

        public override string ToString()
        {
            string parameter = ParameterName == null ? string.Empty : ParameterName.ToString();
            return DeviceName == null || DeviceName.DefaultName.Length == 0 ? parameter : DeviceName + ":" + parameter;
        }
    }
}
