/*
 * Holds font attributes that never change after construction. Json.NET reads and writes the
 * private fields by their JsonProperty keys, so the saved names do not depend on the field names.
 * Equality compares all seven values. The hash uses only the family and the size.
 */
using System;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Fonts
{
    /// <summary>
    /// A font as saved with a tool: family, size, style flags and the GDI character set, free of
    /// any UI toolkit's font type.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class SerializableFont : IEquatable<SerializableFont>
    {
        [JsonProperty("FontSize")]
        private SerializableFontSize _fontSize;

        [JsonProperty("FontFamily")]
        private string _fontFamily;

        [JsonProperty("Italic")]
        private bool _italic;

        [JsonProperty("Strikethrough")]
        private bool _strikethrough;

        [JsonProperty("Bold")]
        private bool _bold;

        [JsonProperty("Underline")]
        private bool _underline;

        [JsonProperty("GdiCharSet")]
        private byte _gdiCharSet;

        /// <summary>
        /// Json.NET uses this private constructor to create the object, then fills the private
        /// fields from the matching JSON keys.
        /// </summary>
        [JsonConstructor]
        private SerializableFont()
        {
        }

        public SerializableFont(SerializableFontSize fontSize, string fontFamily, bool italic, bool strikethrough, bool bold, bool underline, byte gdiCharSet)
        {
            _fontSize = fontSize;
            _fontFamily = fontFamily;
            _italic = italic;
            _strikethrough = strikethrough;
            _bold = bold;
            _underline = underline;
            _gdiCharSet = gdiCharSet;
        }

        public SerializableFontSize FontSize => _fontSize;

        public string FontFamily => _fontFamily;

        public bool Italic => _italic;

        public bool Strikethrough => _strikethrough;

        public bool Bold => _bold;

        public bool Underline => _underline;

        public byte GdiCharSet => _gdiCharSet;

        public bool Equals(SerializableFont other)
        {
            // The static Equals handles a null size on either side before calling
            // SerializableFontSize.Equals. The family comparison with == is ordinal and
            // case-sensitive.
            return !ReferenceEquals(other, null) && Equals(_fontSize, other._fontSize) && _fontFamily == other._fontFamily
                   && _italic == other._italic && _strikethrough == other._strikethrough && _bold == other._bold
                   && _underline == other._underline && _gdiCharSet == other._gdiCharSet;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializableFont);
        }

        public override int GetHashCode()
        {
            // Style flags and the character set are left out of the hash, so fonts that differ
            // only in those share a hash but still compare unequal. A null family or size counts
            // as an empty string or 0.
            return (_fontFamily ?? string.Empty).GetHashCode() ^ (_fontSize?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            // The size prints in points, so a 12 px size shows as "Arial, 9pt" (12 / (96 / 72) =
            // 9).
            return string.Format("{0}, {1}pt", _fontFamily, _fontSize);
        }
    }
}
