using System;

namespace Obtanix.DataAccess
{
    /// <summary>Holds the value of one logic manager parameter and reads and writes it in its session's protocol.</summary>
    public partial interface ILogicManagerParameterValueCache : IUpdateValue
    {
        new ISession Session { get; set; }

        LogicManagerValue Value { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsWriting { get; }

        bool HasChanges { get; }

        event Action Changed;

        void ClearChanges();

        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority);

        void AbortWriteRequest();

        void BeUnvalued();
    }
}
