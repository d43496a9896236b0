namespace Obtanix.ObjectFile
{
    /// <summary>
    /// How the bits of a basic data item are to be read.
    /// </summary>
    public enum DataTypeEncodings
    {
        Signed,
        Unsigned,
        Float
    }
}
