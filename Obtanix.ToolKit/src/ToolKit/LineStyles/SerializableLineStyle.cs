/*
 * Wraps a LineStyle so that it is saved by name and compared by value: two instances are equal
 * when their styles match.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obtanix.ToolKit.LineStyles
{
    /// <summary>
    /// A line style as saved with a tool.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableLineStyle : IEquatable<SerializableLineStyle>
    {
        /// <summary>
        /// StringEnumConverter writes the style's name, e.g. "DashDot", rather than its number.
        /// </summary>
        [JsonProperty("LineStyle")]
        [JsonConverter(typeof(StringEnumConverter))]
        private LineStyle _lineStyle;

        [JsonConstructor]
        private SerializableLineStyle()
        {
        }

        public SerializableLineStyle(LineStyle lineStyle)
        {
            _lineStyle = lineStyle;
        }

        /// <summary>
        /// A null other throws NullReferenceException.
        /// </summary>
        public SerializableLineStyle(SerializableLineStyle other)
        {
            _lineStyle = other._lineStyle;
        }

        public LineStyle LineStyle => _lineStyle;

        public bool Equals(SerializableLineStyle other)
        {
            // No == operator is defined here, so this null test compares references.
            return other != null && other._lineStyle == _lineStyle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableLineStyle);
        }

        public override int GetHashCode()
        {
            // Hashing by the enum's integer keeps equal styles on equal hashes, e.g. Dash gives 1.
            return (int)_lineStyle;
        }

        public override string ToString()
        {
            return _lineStyle.ToString();
        }
    }
}
