using System;
using System.Text;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A text held in a field of <see cref="ByteCount"/> bytes, which includes the terminating
    /// zero. SID files before schema 22 give the size without the terminator.
    /// </summary>
    [Serializable]
    public class StringDescriptor : DataTypeDescriptorBase, IBasicDataTypeDescriptor
    {
        public const int SidSchemaWithNullInMaxSize = 22;

        private readonly int _byteCount;
        [NonSerialized]
        private Encoding _encoding;
        private readonly string _encodingName;

        /// <param name="maximumCharacters">Text bytes, not counting the terminator.</param>
        public StringDescriptor(Encoding encoding, int maximumCharacters)
            : this(encoding, maximumCharacters == int.MaxValue ? int.MaxValue : maximumCharacters + 1, true)
        {
        }

        private StringDescriptor(Encoding encoding, int byteCountWithNull, bool unused)
        {
            _encoding = encoding ?? Encoding.ASCII;
            _encodingName = EncodingMap.GetName(_encoding);
            _byteCount = byteCountWithNull;
        }

        /// <summary>A string whose <paramref name="size"/> counts the terminating zero.</summary>
        public static StringDescriptor CreateWithNullInMaxSize(Encoding encoding, int size)
        {
            return new StringDescriptor(encoding, size, true);
        }

        /// <summary>Reads a String type element: MaximumSize and Encoding attributes.</summary>
        /// <param name="isSid">Kept for the callers; SID and specification files share the form.</param>
        /// <param name="schemaVersion">Before 22 MaximumSize does not count the terminator.</param>
        public StringDescriptor(XmlNode stringNode, bool isSid, int schemaVersion)
        {
            int maximumSize = 0;
            string encodingName = "ASCII";
            foreach (XmlAttribute attribute in stringNode.Attributes)
            {
                if (attribute.Name == "MaximumSize")
                    maximumSize = XmlConvert.ToInt32(attribute.Value);
                else if (attribute.Name == "Encoding")
                    encodingName = attribute.Value;
                else
                    System.Diagnostics.Trace.WriteLine("Unexpected attribute (" + attribute.Name + ") in String definition.", "SID Parser");
            }
            _encoding = EncodingMap.GetEncoding(encodingName);
            _encodingName = EncodingMap.GetName(_encoding);
            _byteCount = schemaVersion < SidSchemaWithNullInMaxSize ? maximumSize + 1 : maximumSize;
        }

        public Encoding Encoding => _encoding ?? (_encoding = EncodingMap.GetEncoding(_encodingName));

        /// <summary>The size as written before schema 22: text bytes without the terminator.</summary>
        public int PreSidSchema22MaxSize => _byteCount - 1;

        /// <summary>The most text bytes the field holds (the terminator not counted).</summary>
        public int MaxSize => _byteCount - 1;

        public string EncodingAsSidString() => _encodingName;

        public override int ByteCount => _byteCount;

        public override bool SupportsTextSearch => true;

        public override Type PrimitiveType => typeof(string);

        public override object PrimitiveSampleValue => string.Empty;

        public override RangeLimitDescriptor DefaultMinimumRangeLimit() => null;

        public override RangeLimitDescriptor DefaultMaximumRangeLimit() => null;

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) => false;

        /// <summary>True when the encoded text and its terminator fit the field.</summary>
        public override bool CanParse(TextValue inputValue)
        {
            if (inputValue == null) return false;
            var text = inputValue.AsString();
            if (text.IndexOf('\0') >= 0) return false;
            return _byteCount == int.MaxValue || Encoding.GetByteCount(text) + 1 <= _byteCount;
        }

        public override bool IsPartialInputValid(TextValue value) => CanParse(value);

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            CheckValue(value);
            return value.AsString();
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            CheckValue(value);
            if (_byteCount == int.MaxValue)
                dataStream.WriteString(value.AsString(), Encoding);
            else
                dataStream.WriteString(value.AsString(), _byteCount, Encoding);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            if (_byteCount == int.MaxValue)
                return new TextValue(dataStream.ReadString(Encoding));
            return new TextValue(dataStream.ReadString(_byteCount, Encoding));
        }

        protected override byte ServlinkTypeId => 0x50;

        public override string ToString() => "String" + PreSidSchema22MaxSize;

        public override bool Equals(object obj) => obj is StringDescriptor s && s._byteCount == _byteCount && s._encodingName == _encodingName;

        public override int GetHashCode() => _byteCount;
    }
}
