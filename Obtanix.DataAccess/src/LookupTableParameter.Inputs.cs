using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public partial class LookupTableParameter
    {
        /// <summary>The parameters whose values index the table, one per index array (null where the SID names none).</summary>
        public ParameterName[] InputParameterNames => Descriptor.InputParameterNames;
    }
}
