using Obtanix.Utility;

namespace Obtanix.Xcp
{
    /// <summary>
    /// Defines the methods all classes implementing <see cref="IReaderListener"/> must implement.
    /// </summary>
    internal interface IReaderListener
    {
        /// <summary>
        /// Only positive responses carry the transport channel they came in on.
        /// </summary>
        void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData);
        void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation);
        void AcceptEventPacket(EventCode eventCode, DataStream eventData);
        void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData);
        /// <summary>
        /// Reports a problem as text rather than as a protocol packet.
        /// </summary>
        void DiagnosticEventOccurred(string message);
    }
    }
