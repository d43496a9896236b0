/*
 * A page position stored as JSON X and Y. Equality, hashing and the == and != operators all go
 * through Equals, which compares each coordinate with double.Equals. ToString writes both
 * coordinates in the current culture unless a format provider is given.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A control's location on its page in device-independent units; NaN leaves the control to be
    /// placed by its page.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct SerializablePoint : IEquatable<SerializablePoint>
    {
        [JsonConstructor]
        public SerializablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        [JsonProperty("X")]
        public double X { get; set; }

        [JsonProperty("Y")]
        public double Y { get; set; }

        public bool Equals(SerializablePoint other)
        {
            // double.Equals counts NaN as equal to NaN, unlike the double == operator. So two
            // points left for their page to place, both (NaN, NaN), compare equal.
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is SerializablePoint other && Equals(other);
        }

        /// <summary>
        /// Because this goes through Equals, (NaN, NaN) == (NaN, NaN) is true here, though NaN ==
        /// NaN is false for plain doubles.
        /// </summary>
        public static bool operator ==(SerializablePoint left, SerializablePoint right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SerializablePoint left, SerializablePoint right)
        {
            return !left.Equals(right);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 397 ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            // Under a culture with a comma as decimal separator, (1.5, 2) shows as "1,5, 2", so
            // this text is for display, not for parsing.
            return ToString(null, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null format gives each coordinate the general numeric form.
            return X.ToString(format, formatProvider) + ", " + Y.ToString(format, formatProvider);
        }
    }
}
