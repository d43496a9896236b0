/*
 * Reads a number format string such as "f3" during deserialization and exposes it as a
 * NumberFormat, while GetObjectData adds no values.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    [Serializable]
    internal class Version13FormatClassConverter : ISerializable
    {
        private string _numberFormat = "g";

        public Version13FormatClassConverter()
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        // The special constructor is used to deserialize values.
        protected Version13FormatClassConverter(SerializationInfo info, StreamingContext context)
        {
            _numberFormat = info.GetString("_numberFormat");
        }

        public NumberFormat NumberFormat
        {
            get { return new NumberFormat(GetNumberFormatType(_numberFormat), GetNumberDecimalPlaces(_numberFormat)); }
        }

        /// <summary>
        /// The position in this array is cast to NumberFormats, so "g", "f" and "e" give values 0,
        /// 1 and 2; for "F3" the lowered "f" gives 1.
        /// </summary>
        private static string[] _numberFormatTypeMap = new string[] { "g", "f", "e" };
        private NumberFormat.NumberFormats GetNumberFormatType(string numberFormat)
        {
            // An empty format string makes Substring throw here.
            string numberFormatString = numberFormat.Substring(0, 1).ToLower();
            for (int i = 0; i < _numberFormatTypeMap.Length; ++i)
            {
                if (numberFormatString.Equals(_numberFormatTypeMap[i]))
                    return (NumberFormat.NumberFormats)i;
            }
            return NumberFormat.NumberFormats.Auto;
        }

        private uint GetNumberDecimalPlaces(string numberFormat)
        {
            // Everything after the first character is the decimal count: "f3" gives 3, "g" gives
            // 0, and a non-numeric suffix makes uint.Parse throw.
            string precision = numberFormat.Substring(1);
            if (precision.Length <= 0) return 0;
            return uint.Parse(precision);
        }
    }
}
