using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// How a control shows a number: the kind of format and its digits. ToString gives the .NET
    /// format string ("G", "F2", "E3", ...), which the export and display code pass on.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct NumberFormat : IEquatable<NumberFormat>
    {
        /// <summary>
        /// The first three follow the letters of the old text format ("g", "f", "e"); Auto picks
        /// the shortest form.
        /// </summary>
        public enum NumberFormats
        {
            Standard,
            Fixed,
            Scientific,
            Auto
        }

        public static readonly NumberFormat Auto = new NumberFormat(NumberFormats.Auto, 0);

        [JsonConstructor]
        public NumberFormat(NumberFormats numberFormatType, uint precision)
        {
            NumberFormatType = numberFormatType;
            Precision = precision;
        }

        [JsonProperty("NumberFormatType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public NumberFormats NumberFormatType { get; private set; }

        [JsonProperty("Precision")]
        public uint Precision { get; private set; }

        public bool Equals(NumberFormat other)
        {
            return NumberFormatType == other.NumberFormatType && Precision == other.Precision;
        }

        public override bool Equals(object obj)
        {
            return obj is NumberFormat other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (int)NumberFormatType * 397 ^ (int)Precision;
        }

        public override string ToString()
        {
            switch (NumberFormatType)
            {
                case NumberFormats.Fixed:
                    return "F" + Precision.ToString(CultureInfo.InvariantCulture);
                case NumberFormats.Scientific:
                    return "E" + Precision.ToString(CultureInfo.InvariantCulture);
                case NumberFormats.Standard:
                    return Precision == 0 ? "G" : "G" + Precision.ToString(CultureInfo.InvariantCulture);
                default:
                    return "G";
            }
        }
    }
}
