/*
 * Holds a colour as one packed 32-bit ARGB number, which is the only field written to JSON. Every
 * constructor ends in the uint one, so a colour from bytes, an int, a known name, another colour
 * or a drawing colour all reduce to that number. Channels, the drawing colour, equality, the hash
 * and the hex text are all read back from it.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// A colour stored in a tool document as one ARGB value, independent of WinForms and WPF.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class SerializableColor : IEquatable<SerializableColor>
    {
        /// <summary>
        /// Named colours, taking their values from the framework's table of the same names.
        /// </summary>
        public enum KnownColor
        {
            Black,
            White,
            Red,
            Yellow,
            LimeGreen,
            SteelBlue,
            LightSteelBlue
        }

        /// <summary>
        /// Alpha is 0, so this is fully transparent, with the colour bits white.
        /// </summary>
        public static readonly SerializableColor Transparent = new SerializableColor(0x00FFFFFF);

        [JsonProperty("Argb")]
        private uint _argb;

        /// <summary>
        /// 0xFF000000 is opaque black.
        /// </summary>
        public SerializableColor()
            : this(0xFF000000)
        {
        }

        public SerializableColor(uint argb)
        {
            _argb = argb;
        }

        /// <summary>
        /// The bits are reinterpreted, not converted, so a negative int such as System.Drawing's
        /// ToArgb result keeps its meaning; for example -16777216 becomes 0xFF000000.
        /// </summary>
        public SerializableColor(int argb)
            : this(unchecked((uint)argb))
        {
        }

        /// <summary>
        /// Alpha goes to the top byte and blue to the lowest, e.g. (255, 1, 2, 3) packs to
        /// 0xFF010203.
        /// </summary>
        public SerializableColor(byte a, byte r, byte g, byte b)
            : this((uint)(a << 24 | r << 16 | g << 8 | b))
        {
        }

        /// <summary>
        /// The enum member's text is looked up by name in System.Drawing, so each member name must
        /// match a framework colour name.
        /// </summary>
        public SerializableColor(KnownColor knownColor)
            : this(System.Drawing.Color.FromName(knownColor.ToString()).ToArgb())
        {
        }

        public SerializableColor(SerializableColor color)
            : this(color._argb)
        {
        }

        public SerializableColor(System.Drawing.Color color)
            : this(color.ToArgb())
        {
        }

        /// <summary>
        /// Each channel shifts its byte down and lets the byte cast drop the higher bits.
        /// </summary>
        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public uint Argb => _argb;

        public System.Drawing.Color DrawingColor => System.Drawing.Color.FromArgb(unchecked((int)_argb));

        /// <summary>
        /// Halfway to white, alpha kept.
        /// </summary>
        public SerializableColor LightVariant => new SerializableColor(A, (byte)((R + 255) / 2), (byte)((G + 255) / 2), (byte)((B + 255) / 2));

        /// <summary>
        /// Halfway to black, alpha kept.
        /// </summary>
        public SerializableColor DarkVariant => new SerializableColor(A, (byte)(R / 2), (byte)(G / 2), (byte)(B / 2));

        public bool Equals(SerializableColor other)
        {
            // A null argument is never equal; otherwise only the packed values are compared.
            return !ReferenceEquals(other, null) && _argb == other._argb;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableColor);
        }

        public override int GetHashCode()
        {
            return _argb.GetHashCode();
        }

        public override string ToString()
        {
            // This gives eight upper-case hex digits in ARGB order, e.g. "#FF010203".
            return "#" + _argb.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
