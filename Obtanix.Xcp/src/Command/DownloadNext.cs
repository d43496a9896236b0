using Obtanix.Sid;

namespace Obtanix.Xcp.Command
{
    /// <summary>DOWNLOAD_NEXT (0xEF): the next part of a block that a DOWNLOAD began; the count is what remains.</summary>
    internal sealed class DownloadNext : Download
    {
        public DownloadNext(byte[] data, int remainingLength, uint address, XcpApplicationProtocolConfiguration applicationProtocolConfiguration)
            : base(data, remainingLength, address, applicationProtocolConfiguration)
        {
        }

        protected override byte Pid => 0xEF;
    }
}
