namespace Obtanix.Encryption
{
    /// <summary>
    /// A cipher known by a one-character identifier ('R' for RC4, 'W' for Rijndael).
    /// </summary>
    public interface IEncryptionAlgorithm
    {
        char Identifier { get; }

        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] data);
    }
}
