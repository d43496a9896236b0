using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Holds the last value read from (or written to) one basic parameter and performs the reads
    /// and writes in the protocol of its session. Protocols derive from BasicParameterValueCache.
    /// </summary>
    public partial interface IBasicParameterValueCache : IUpdateValue
    {
        new ISession Session { get; set; }

        TextValue TextValue { get; }

        bool IsValued { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsWriting { get; }

        IBasicParameterValueCache Clone();

        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);

        void AbortWriteRequest();

        void BeUnvalued();
    }
}
