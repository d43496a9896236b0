using System;
using System.Globalization;
using System.IO;
using BKSystem.IO;

namespace Obtanix.Encryption
{
    /// <summary>
    /// Encoding information.
    /// </summary>
    public sealed class Encoding
    {
        /// <summary>
        /// The length of a character in an encoded string; that is,
        /// how many bits each character represents.
        /// </summary>
        private const int EncodingWordLength = 5;
        private const int SizeOfByte = 8;
        private const int ReadableSegmentLength = 5;

        /// <summary>
        /// A list of the bits that each character stands for.
        /// </summary>
        private static readonly char[] ByteEncoding = new char[] { 
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N',
			'P', 'Q', 'R', 'S', 'T', 'U', 'W', 'X', 'Y'
		};

        /// <summary>
        /// Encodes the specified data using the Base32 Encoding.
        /// </summary>
        /// <param name="data">The data to encode.</param>
        /// <returns>An encoded string.</returns>
        public static string Encode(byte[] data)
        {
            string result = "";
            BitStream s = new BitStream(new MemoryStream(data));

            // Because the length of the data stream might not be divisable by EncodingWordLength
            // we can have our padding_bits after the data stream!
            int padding_bits = EncodingWordLength - ((data.Length * SizeOfByte) % EncodingWordLength);
            // Worked example: 2 bytes are 16 bits, and 16 % 5 = 1, so 4 zero bits are added and
            // the 20 bits give 4 characters. A bit count already divisible by 5 still gets 5 zero
            // bits, which is one extra character.
            for (int i = 0; i < padding_bits; i++)
            {
                s.Write(false);
            }

            // Reset the position of the stream!
            s.Position = 0;

            byte value;
            // Each 5-bit read yields 0 to 31, so it always indexes inside the 32-entry
            // ByteEncoding table.
            while (s.Position < s.Length)
            {
                s.Read(out value, 0, EncodingWordLength);
                result += ByteEncoding[value].ToString();
            }

            // Lets make some space so that it's readable!
            for (int i = result.Length - 1 - (EncodingWordLength - 1); i > -1; i -= ReadableSegmentLength)
            {
                // Spaces go in every 5 characters counted from the end, so a shorter group comes
                // first: 7 characters become "xx xxxxx".
                result = result.Insert(i, " ");
            }

            return result;
        }

        /// <summary>
        /// Decodes the specified string.
        /// </summary>
        /// <param name="encodedString">The encoded string.</param>
        /// <returns>The decoded data.</returns>
        public static byte[] Decode(string encodedString)
        {
            // Clean up the string!
            encodedString = encodedString.ToUpper(CultureInfo.InvariantCulture);
            // Spaces and dashes are removed so that grouped or dashed input decodes like the bare
            // characters.
            encodedString = encodedString.Replace(" ", "");
            encodedString = encodedString.Replace("-", "");
            // The alphabet has no O or I, so they are read as the look-alike digits 0 and 1.
            encodedString = encodedString.Replace('O', '0');
            encodedString = encodedString.Replace('I', '1');

            BitStream s = new BitStream(encodedString.Length * EncodingWordLength);
            for (int i = 0; i < encodedString.Length; i++)
            {
                int index = Array.IndexOf(ByteEncoding, encodedString[i]);

                // Any character not in ByteEncoding, such as V or Z, is rejected.
                if (index == -1)
                {
                    throw new ArgumentException("Invalid encoded string.");
                }

                s.Write((byte)index, 0, EncodingWordLength);
            }

            // Lets create an array that has no padding.
            if ((encodedString.Length * EncodingWordLength) % SizeOfByte > 0)
            {
                // Only whole bytes are kept, which drops Encode's zero padding bits: 4 characters
                // are 20 bits, giving 2 bytes.
                byte[] value = new byte[(encodedString.Length * EncodingWordLength) / SizeOfByte];
                Array.Copy(s.ToByteArray(), value, value.Length);
                return value;
            }
            else
            {
                return s.ToByteArray();
            }
        }
    }
}
