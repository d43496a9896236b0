namespace Obtanix.DataAccess
{
    /// <summary>A basic parameter with an integer value, such as the base of bit fields.</summary>
    public partial interface INumericParameter : IBasicParameter
    {
        /// <summary>The value as an unsigned integer; throws while unvalued.</summary>
        ulong NumericValue { get; }
    }
}
