using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>Holds the value of one structure parameter (all its fields in one TextValue).</summary>
    public partial interface IStructureParameterValueCache : IUpdateValue
    {
        new ISession Session { get; set; }

        TextValue TextValue { get; }

        bool IsValued { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsWriting { get; }

        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority);

        void AbortWriteRequest();

        void BeUnvalued();
    }
}
