/*
 * Holds a content alignment as two enum values, horizontal and vertical, which are the only
 * members written to JSON. Equality, the hash and the text form each combine the two values, so
 * two alignments match exactly when both parts match.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obtanix.ToolKit.Alignment
{
    /// <summary>
    /// Where content sits within its control, horizontally and vertically; the default is top
    /// left.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct SerializableContentAlignment : IEquatable<SerializableContentAlignment>
    {
        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right
        }

        public enum VerticalAlignment
        {
            Top,
            Middle,
            Bottom
        }

        /// <summary>
        /// Opt-in serialization writes just these two fields, and StringEnumConverter writes them
        /// as member names such as "Center" rather than numbers.
        /// </summary>
        [JsonProperty("Horizontal")]
        [JsonConverter(typeof(StringEnumConverter))]
        private HorizontalAlignment _horizontal;

        [JsonProperty("Vertical")]
        [JsonConverter(typeof(StringEnumConverter))]
        private VerticalAlignment _vertical;

        public SerializableContentAlignment(HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            _horizontal = horizontal;
            _vertical = vertical;
        }

        public HorizontalAlignment Horizontal => _horizontal;

        public VerticalAlignment Vertical => _vertical;

        public bool Equals(SerializableContentAlignment other)
        {
            return _horizontal == other._horizontal && _vertical == other._vertical;
        }

        public override bool Equals(object obj)
        {
            return obj is SerializableContentAlignment other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Vertical times three plus horizontal gives a distinct hash from 0 to 8 for each of
            // the nine combinations, e.g. Bottom (2) and Right (2) give 2*3+2 = 8.
            return ((int)_vertical * 3) + (int)_horizontal;
        }

        public override string ToString()
        {
            // Vertical comes first, so Middle and Center give "MiddleCenter".
            return _vertical.ToString() + _horizontal;
        }
    }
}
