using System;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// One XCP command: writes its request packet (PID first) and reads the arguments of the
    /// positive response that follow the PID. A command may be sent again after a time out, so
    /// writing the request clears what an earlier reply left.
    /// </summary>
    internal abstract class Command
    {
        /// <summary>Time a slave may take to answer an ordinary command.</summary>
        protected static readonly TimeSpan DefaultResponseTime = TimeSpan.FromMilliseconds(1000);

        protected Command(XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
        {
            ApplicationProtocolConfiguration = applicationProtocolConfiguration;
        }

        protected XcpApplicationProtocolConfiguration ApplicationProtocolConfiguration { get; }

        protected abstract byte Pid { get; }

        public void WriteRequestTo(DataStream request)
        {
            FinishedReading = false;
            request.WriteUInt8(Pid);
            WriteRequestArguments(request);
        }

        protected virtual void WriteRequestArguments(DataStream request)
        {
        }

        public void ReadReplyArguments(ITransportChannel transportChannel, DataStream reply)
        {
            FinishedReading = ReadReply(reply);
        }

        /// <summary>Returns true when the reply is complete.</summary>
        protected virtual bool ReadReply(DataStream reply)
        {
            return true;
        }

        public bool FinishedReading { get; private set; }

        public virtual TimeSpan MaxResponseTime => DefaultResponseTime;

        /// <summary>True for an error response that is this command's expected answer.</summary>
        public virtual bool CanHandleError(ErrorCode errorCode, DataStream errorInformation)
        {
            return false;
        }

        public virtual bool IsSynchronizing => false;

        /// <summary>Writes a 32-bit address in the request's byte order.</summary>
        protected static void WriteAddress(DataStream request, uint address)
        {
            request.WriteUInt8(0);            // address extension
            request.WriteUInt32(address);
        }

        protected static byte[] ReadRemainingBytes(DataStream reply, int maximumCount)
        {
            return reply.ReadBytes((int)Math.Min(reply.BytesRemaining, maximumCount));
        }
    }
}
