/*
 * Checks the Obtanix five-bit text encoding and the two IEncryptionAlgorithm implementations
 * against fixed expected outputs, then decodes or decrypts back to the input. Each algorithm also
 * exposes a one-character Identifier, which is checked alongside its cipher bytes.
 */
using System;
using System.Linq;
using System.Text;
using Obtanix.Encryption;
using Xunit;
using ObtanixEncoding = Obtanix.Encryption.Encoding;

namespace Obtanix.Encryption.Tests
{
    public class EncryptionTests
    {
        private static byte[] Hex(string hex)
        {
            // Reads the string two digits at a time, so "0a0b" gives { 0x0A, 0x0B }. An odd last
            // digit is ignored.
            return Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void EncodeWritesFiveBitGroupsMostSignificantFirstAndDecodeReadsThemBack()
        {
            // 0xFF 0x00 0x0F: 11111 11100 00000 00000 1111 + 1 padding bit -> Y U 0 0 X.
            byte[] data = { 0xFF, 0x00, 0x0F };
            string code = ObtanixEncoding.Encode(data);
            // Three bytes hold 24 bits, which need five characters plus one padding bit. A space
            // precedes every five-character group counted from the end, so exactly five characters
            // come out with a leading space.
            Assert.Equal(" YU00X", code);
            Assert.Equal(data, ObtanixEncoding.Decode(code));

            // Eleven bytes give 18 characters, grouped in fives from the end.
            byte[] longer = Enumerable.Range(1, 11).Select(i => (byte)(i * 23)).ToArray();
            string longCode = ObtanixEncoding.Encode(longer);
            // 88 bits need 18 characters, grouped as 3 + 5 + 5 + 5. The alphabet of 0–9 and A–Y
            // without I, O and V has 32 symbols, one for each five-bit value.
            Assert.Matches("^[0-9A-Y]{3}( [0-9A-Y]{5}){3}$", longCode);
            Assert.DoesNotMatch("[IOV]", longCode);
            Assert.Equal(longer, ObtanixEncoding.Decode(longCode));

            // Decode ignores case, spaces and dashes, and reads O as 0 and I as 1.
            Assert.Equal(ObtanixEncoding.Decode("10"), ObtanixEncoding.Decode("i-o"));
            // V lies outside the alphabet, so decoding rejects it with an ArgumentException.
            Assert.Throws<ArgumentException>(() => ObtanixEncoding.Decode("YV"));
        }

        [Fact]
        public void Rc4MatchesTheKnownKeystreamAndDecryptsBack()
        {
            IEncryptionAlgorithm rc4 = new RC4Encryption(System.Text.Encoding.ASCII.GetBytes("Key"));
            byte[] plain = System.Text.Encoding.ASCII.GetBytes("Plaintext");

            byte[] cipher = rc4.Encrypt(plain);

            Assert.Equal('R', rc4.Identifier);
            Assert.Equal(Hex("BBF316E8D940AF0AD3"), cipher);
            Assert.Equal(plain, rc4.Decrypt(cipher));
        }

        [Fact]
        public void RijndaelIsAesEcbWithoutPaddingAndDecryptsBack()
        {
            IEncryptionAlgorithm rijndael = new RijndaelEncryption(Hex("000102030405060708090a0b0c0d0e0f"));
            byte[] plain = Hex("00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff");

            // Both 16-byte blocks are equal, and because there is no padding the 32-byte input
            // gives a 32-byte output.
            byte[] cipher = rijndael.Encrypt(plain);

            // ECB: equal blocks give equal cipher blocks (FIPS-197 C.1 vector).
            Assert.Equal('W', rijndael.Identifier);
            Assert.Equal(Hex("69c4e0d86a7b0430d8cdb78070b4c55a69c4e0d86a7b0430d8cdb78070b4c55a"), cipher);
            Assert.Equal(plain, rijndael.Decrypt(cipher));
        }
    }
}
