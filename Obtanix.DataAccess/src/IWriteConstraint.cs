using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>What values a parameter accepts; Minimum and Maximum are null where there is no bound.</summary>
    public partial interface IWriteConstraint
    {
        TextValue Minimum { get; }

        TextValue Maximum { get; }

        bool IsValid(TextValue value);
    }
}
