namespace Obtanix.SidBuilder.Specification.Legacy
{
    #region Enumerations
    /// <summary>
    /// Enumerates access types.
    /// </summary>
    public enum Access
    {
        /// <summary>
        /// Specifies an undefined access type.
        /// </summary>
        None,
        /// <summary>
        /// Specifies a read-only parameter.
        /// </summary>
        Read,
        /// <summary>
        /// Specifies a write-only parameter.
        /// </summary>
        Write,
        /// <summary>
        /// Specifies a read/write parameter.
        /// </summary>
        ReadWrite,
        /// <summary>
        /// Specifies a read-only parameter.
        /// </summary>
        ReadOnly
    }
    /// <summary>
    /// Enumerates value types.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Specifies an undefined value type.
        /// </summary>
        None,
        /// <summary>
        /// Specifies the type of a single-precision floating point number. 
        /// </summary>
        Real,
        /// <summary>
        /// Specifies the type of a signed 32-bit integer.
        /// </summary>
        Integer,
        /// <summary>
        /// Specifies the type of an enumeration.
        /// </summary>
        Enumeration,
        /// <summary>
        /// Specifies the type of a string of 16 characters in length or less (no terminating null).
        /// </summary>
        String,
        /// <summary>
        /// Specifies that the 8-bit vector is to be interpreted as a bit vector. 
        /// </summary>
        BitVector8,
        /// <summary>
        /// Specifies that the 16-bit vector is to be interpreted as a bit vector.
        /// </summary>
        BitVector16,
        /// <summary>
        /// Specifies that the 32-bit vector is to be interpreted as a bit vector.
        /// </summary>
        BitVector32
    }
    #endregion
}
