using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// DOWNLOAD (0xF0): writes bytes at the memory transfer address. In master block mode the
    /// count is that of the whole block, and DOWNLOAD_NEXT commands carry the rest; the slave
    /// answers the last one only.
    /// </summary>
    internal class Download : Command
    {
        private readonly byte[] _data;
        private readonly int _remainingLength;

        /// <param name="address">Where the bytes go; the slave takes it from the memory transfer address.</param>
        public Download(byte[] data, int remainingLength, uint address, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _data = data;
            _remainingLength = remainingLength;
            Address = address;
        }

        public uint Address { get; }

        /// <summary>Bytes one command carries after the PID and the count.</summary>
        public static int GetAvailableDataBytes(int requestByteCountLimit)
        {
            return requestByteCountLimit - 2;
        }

        protected override byte Pid => 0xF0;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8((byte)_remainingLength);
            request.Write(_data);
        }
    }
}
