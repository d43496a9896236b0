using System;
using Newtonsoft.Json;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.Calculations
{
    /// <summary>
    /// One named input of a calculated trend: the device parameter it reads, the parameter bound to
    /// it while the device is available, and the last value it received.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ParameterVariable
    {
        [NonSerialized]
        private IBasicParameter _parameter;

        /// <summary>
        /// NaN until the first value arrives, so an expression over an unread input gives a gap.
        /// </summary>
        [NonSerialized]
        private object _value = double.NaN;

        [JsonConstructor]
        public ParameterVariable()
        {
        }

        public ParameterVariable(string name, ToolParameterName parameterName)
        {
            Name = name;
            ParameterName = parameterName;
        }

        /// <summary>
        /// The name the expression uses for this input.
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "ParameterName")]
        public ToolParameterName ParameterName { get; set; }

        public IBasicParameter Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        public object Value
        {
            get { return _value ?? double.NaN; }
            set { _value = value; }
        }
    }
}
