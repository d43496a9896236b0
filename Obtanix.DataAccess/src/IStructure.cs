using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>The field values of one record, e.g. one event of an event status list.</summary>
    public partial interface IStructure
    {
        TextValue[] Value { get; }
    }
}
