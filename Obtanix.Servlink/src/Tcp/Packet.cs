/*
 * Frames data for the ServLink stream as one type byte, a two-byte big-endian data length and the
 * data, then flushes. Connect packets carry two 16-bit buffer sizes; request packets carry caller
 * data.
 */
#region Using directives

using System.IO;

#endregion

namespace Obtanix.Servlink.Tcp
{
    public sealed class Packet
    {
        #region File scope data types

        /// <summary>
        /// Written as the first byte, so Connect is 0 and Request is 1.
        /// </summary>
        public enum TypeId
        {
            Connect,
            Request
        }

        #endregion


        #region File scope constants

        /// <summary>
        /// Equals the three header bytes WriteTo writes, so a packet with no data is exactly this
        /// long.
        /// </summary>
        public const int MinimumRequestPacketSize = 3;

        #endregion


        #region Class methods

        /// <summary>
        /// Each size is split big-endian into two bytes, so only values up to 65535 fit. Example:
        /// 4096 becomes 0x10 0x00.
        /// </summary>
        public static Packet CreateConnect( int inBufferSize, int outBufferSize )
        {
            byte[] serviceData = {(byte) (inBufferSize >> 8), (byte) (inBufferSize & 0xFF),
                                  (byte) (outBufferSize >> 8), (byte) (outBufferSize & 0xFF)};

            return new Packet( TypeId.Connect, serviceData );
        }

        public static Packet CreateMessage( byte[] serviceData )
        {
            return new Packet( TypeId.Request, serviceData );
        }

        #endregion


        #region Constructors

        private Packet( TypeId channelId, byte[] serviceData )
        {
            _channelId = channelId;
            _serviceData = serviceData;
        }

        #endregion


        #region Instance methods

        public void WriteTo( Stream outStream )
        {
            outStream.WriteByte( (byte) _channelId );
            WriteDataSize( outStream );
            outStream.Write( _serviceData, 0, _serviceData.Length );
            outStream.Flush();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Only the low 16 bits of the length are written.
        /// </summary>
        private void WriteDataSize( Stream outStream )
        {
            outStream.WriteByte( (byte) ((_serviceData.Length >> 8) & 0xFF) );
            outStream.WriteByte( (byte) ((_serviceData.Length >> 0) & 0xFF) );
        }

        #endregion


        #region Instance data

        private readonly TypeId _channelId;
        private readonly byte[] _serviceData;

        #endregion
    }
}
