namespace Obtanix.DataAccess
{
    public partial class BasicParameter
    {
        /// <summary>
        /// Shares this parameter's value cache, so the clone sees every value read for it.
        /// </summary>
        public IBasicParameter Clone()
        {
            return new BasicParameter(_cache, _descriptor, ParameterDocument, _writeConstraint);
        }
    }
}
