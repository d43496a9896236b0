/*
 * Implements the RC4 stream cipher. Each Encrypt call rebuilds the 256-byte state from the key and
 * XORs the data with the generated keystream, so Decrypt runs the same operation.
 */
namespace Obtanix.Encryption
{
    public sealed class RC4Encryption : IEncryptionAlgorithm
    {
        public static readonly char IDENTIFIER = 'R';

        private readonly byte[] _key;

        public RC4Encryption(byte[] key)
        {
            _key = key;
        }

        public char Identifier
        {
            get
            {
                return IDENTIFIER;
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            int i;
            byte t;
            byte[] S = new byte[256];
            byte[] result = new byte[data.Length];

            // KSA
            for (i = 0; i < 256; i++)
            {
                S[i] = (byte)i;
            }

            byte j = 0;
            for (i = 0; i < 256; i++)
            {
                // Key bytes repeat cyclically, and the byte cast wraps j into 0–255 (for example,
                // 200 + 100 wraps to 44). An empty key makes the modulo throw.
                j = (byte)(j + S[i] + _key[i % _key.Length]);
                t = S[i];
                S[i] = S[j];
                S[j] = t;
            }

            // PRGA
            byte x, y;
            x = y = 0;
            for (i = 0; i < data.Length; i++)
            {
                x++;
                y = (byte)(y + S[x]);
                t = S[x];
                S[x] = S[y];
                S[y] = t;
                // The wrapped sum of the two swapped entries selects the keystream byte that is
                // XORed with the input byte.
                t = (byte)(S[x] + S[y]);
                result[i] = (byte)(data[i] ^ S[t]);
            }

            return result;
        }

        public byte[] Decrypt(byte[] data)
        {
            // Encryption and Decryption should be the same for this algorithm
            return Encrypt(data);
        }
    }
}
