namespace Obtanix.DataAccess
{
    public partial interface IBasicParameter
    {
        /// <summary>
        /// Another parameter object over the same value, so that a user can poll it and handle
        /// its updates on its own.
        /// </summary>
        IBasicParameter Clone();
    }
}
