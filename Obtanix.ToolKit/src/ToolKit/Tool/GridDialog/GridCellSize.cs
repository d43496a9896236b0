/*
 * Pairs a numeric length with a unit saying how a grid length is read, serialized in JSON with the
 * unit written as its enum name and in binary form under the _value and _unit keys.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obtanix.DataSerialization;

namespace Obtanix.ToolKit.Tool
{
    using Obtanix.Utility;

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridCellSize : ISerializable
    {
        [JsonProperty(PropertyName = "Value")]
        private double _value;

        [JsonProperty(PropertyName = "Unit")]
        [JsonConverter(typeof(StringEnumConverter))]
        private GridCellSize.GridLengthUnit _unit;

        public GridCellSize()
        {
            // The default pairs zero with Auto; this type applies no range or per-unit check to
            // Value.
            _value = 0.0;
            _unit = GridCellSize.GridLengthUnit.Auto;
        }

        public GridCellSize(double value, GridCellSize.GridLengthUnit unit)
        {
            _value = value;
            _unit = unit;
        }

        public GridCellSize(SerializationInfo info, StreamingContext context)
        {
            _value = info.Get<double>("_value");
            _unit = info.Get<GridCellSize.GridLengthUnit>("_unit");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
            info.AddValue("_unit", _unit);
        }

        public double Value
        {
            get { return _value; }

            set { _value = value; }
        }

        public GridCellSize.GridLengthUnit Unit
        {
            get { return _unit; }

            set { _unit = value; }
        }

        /// <summary>
        /// Binary serialization stores these values as their underlying numbers while JSON stores
        /// the names, so reordering the members changes how binary data is read.
        /// </summary>
        public enum GridLengthUnit
        {
            Auto,
            Absolute,
            Proportional
        }
    }
}
