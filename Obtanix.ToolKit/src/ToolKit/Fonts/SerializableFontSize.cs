using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Fonts
{
    /// <summary>
    /// A font size kept in the unit it was given in, so a size typed in points stays in points
    /// when saved; AsPixels and AsPoints convert at 96 device-independent pixels per inch.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableFontSize : IEquatable<SerializableFontSize>
    {
        private const double PixelsPerPoint = 96.0 / 72.0;

        /// <summary>
        /// GdiFontSize is the em size of a WinForms font, which is given in points.
        /// </summary>
        public enum Units
        {
            Points,
            PX,
            GdiFontSize
        }

        [JsonProperty("Size")]
        private double _size;

        [JsonProperty("Unit")]
        private Units _unit;

        [JsonConstructor]
        private SerializableFontSize()
        {
        }

        public SerializableFontSize(double size, Units unit)
        {
            _size = size;
            _unit = unit;
        }

        public double Size => _size;

        public Units Unit => _unit;

        public float AsPixels => (float)(_unit == Units.PX ? _size : _size * PixelsPerPoint);

        public float AsPoints => (float)(_unit == Units.PX ? _size / PixelsPerPoint : _size);

        /// <summary>
        /// The text size of a control when nothing else is set: the 8.25 pt WinForms font of the
        /// legacy layout (0), else the 12 pixel WPF default.
        /// </summary>
        public static float DefaultFontSizeDIP(int layoutVersion = 1)
        {
            return layoutVersion == 0 ? (float)(8.25 * PixelsPerPoint) : 12f;
        }

        public bool Equals(SerializableFontSize other)
        {
            return !ReferenceEquals(other, null) && Math.Abs(AsPixels - other.AsPixels) < 0.001f;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableFontSize);
        }

        public override int GetHashCode()
        {
            return Math.Round(AsPixels, 3).GetHashCode();
        }

        public override string ToString()
        {
            return AsPoints.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }
}
