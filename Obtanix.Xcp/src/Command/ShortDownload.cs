/*
 * Builds one SHORT_DOWNLOAD request that carries the count, a reserved byte, the address and the
 * data. No reply arguments are read.
 */
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Xcp.Command
{
    /// <summary>SHORT_DOWNLOAD (0xED): writes a few bytes at an address given in the request.</summary>
    internal sealed class ShortDownload : Command
    {
        /// <summary>
        /// PID, count, reserved byte, address extension and four address bytes.
        /// </summary>
        private const int HeaderLength = 8;
        private readonly byte[] _data;
        private readonly uint _address;

        public ShortDownload(byte[] data, uint address, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(applicationProtocolConfiguration)
        {
            _data = data;
            _address = address;
        }

        public static bool SupportsDataSize(int byteCount, int requestByteCountLimit)
        {
            // With a limit of 8 only an empty write fits; a limit of 16 allows up to 8 bytes.
            return byteCount <= requestByteCountLimit - HeaderLength;
        }

        protected override byte Pid => 0xED;

        protected override void WriteRequestArguments(DataStream request)
        {
            request.WriteUInt8((byte)_data.Length);
            request.WriteUInt8(0);
            WriteAddress(request, _address);
            request.Write(_data);
        }
    }
}
