/*
 * A control's size stored as JSON Width and Height, where NaN lets the control size itself.
 * Equality compares each dimension with double.Equals, so NaN equals NaN. The hash mixes both
 * dimensions, and ToString shows them in the current culture.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control's size in device-independent units; NaN lets the control size itself.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct SerializableSize : IEquatable<SerializableSize>
    {
        [JsonConstructor]
        public SerializableSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        [JsonProperty("Width")]
        public double Width { get; set; }

        [JsonProperty("Height")]
        public double Height { get; set; }

        public bool Equals(SerializableSize other)
        {
            // double.Equals counts NaN as equal to NaN, so two sizes both left to the control,
            // (NaN, NaN), are equal.
            return Width.Equals(other.Width) && Height.Equals(other.Height);
        }

        public override bool Equals(object obj)
        {
            return obj is SerializableSize other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The product binds before XOR, so this is (Width hash × 397) ^ Height hash.
            return Width.GetHashCode() * 397 ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // In the invariant culture, width 100 with height NaN gives "100, NaN".
            return Width.ToString(format, formatProvider) + ", " + Height.ToString(format, formatProvider);
        }
    }
}
