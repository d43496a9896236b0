/*
 * Wraps the platform's default symmetric block cipher in ECB mode with no padding. The algorithm
 * and both transforms are created lazily from the stored key on first use and then reused. Crypt
 * pushes the whole input through a CryptoStream in a single read and requires the output to be
 * exactly as long as the input.
 */
using System.IO;
using System.Security.Cryptography;

namespace Obtanix.Encryption
{
    public sealed class RijndaelEncryption : IEncryptionAlgorithm
    {
        public static readonly char IDENTIFIER = 'W';

        private readonly byte[] _key;

        private SymmetricAlgorithm _algorithm;
        private ICryptoTransform _encryptor;
        private ICryptoTransform _decryptor;

        public RijndaelEncryption(byte[] key)
        {
            _key = key;
        }

        private ICryptoTransform Encryptor
        {
            get
            {
                if (_encryptor == null)
                {
                    // ECB takes no initialization vector, so null is passed here. Every later
                    // Encrypt call reuses this cached transform.
                    _encryptor = Algorithm.CreateEncryptor(_key, null);
                }

                return _encryptor;
            }
        }

        private ICryptoTransform Decryptor
        {
            get
            {
                if (_decryptor == null)
                {
                    _decryptor = Algorithm.CreateDecryptor(_key, null);
                }

                return _decryptor;
            }
        }

        private SymmetricAlgorithm Algorithm
        {
            get
            {
                if (_algorithm == null)
                {
                    _algorithm = SymmetricAlgorithm.Create();
                    // With padding off, data given to Encrypt or Decrypt must be a whole number of
                    // cipher blocks, and the output keeps the input's length.
                    _algorithm.Padding = PaddingMode.None;
                    _algorithm.Mode = CipherMode.ECB;
                }
                return _algorithm;
            }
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
            return Crypt(data, Encryptor);
        }

        public byte[] Decrypt(byte[] data)
        {
            return Crypt(data, Decryptor);
        }

        private byte[] Crypt(byte[] data, ICryptoTransform transform)
        {
            MemoryStream s = new MemoryStream(data);
            CryptoStream stream = new CryptoStream(s, transform, CryptoStreamMode.Read);

            byte[] result = new byte[data.Length];
            int length = stream.Read(result, 0, data.Length);
            stream.Close();
            s.Close();

            // A single Read may return fewer bytes than requested, and any shortfall is treated as
            // an error instead of being retried.
            if (length != result.Length)
            {
                throw new CryptographicException("Invalid crypto stream length.");
            }

            return result;
        }
    }
}
