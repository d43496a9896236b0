using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One request/reply pair queued on a protocol connection: the connection writes the request,
    /// hands the reply back, and skips or drops the exchange once it is aborted.
    /// </summary>
    public partial interface IMessageExchange
    {
        bool DidSucceed { get; }

        bool Aborted { get; }

        bool IsFinished { get; }

        void Abort();

        void WriteRequestTo(DataStream dataStream);

        void ReadReplyFrom(DataStream dataStream);
    }
}
