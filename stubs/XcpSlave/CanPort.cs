// Stand-in for the CAN interface of an XCP device (part of the XCP slave stand-in): puts the slave on a
// loopback CAN bus (stubs/LoopbackCan). A frame on the command identifier is one XCP packet; each
// answer goes out as one frame on the response identifier. Classic CAN carries 8 bytes a frame.
using System;
using LoopbackCan;
using Obtanix.Can;

namespace XcpSlave
{
    public sealed class CanPort : IDisposable
    {
        private readonly XcpSlave _slave;
        private readonly CanIdentifier _commandId;
        private readonly CanIdentifier _responseId;
        private readonly LoopbackBusPort _port;

        public CanPort(XcpSlave slave, LoopbackBus bus, CanIdentifier commandId, CanIdentifier responseId)
        {
            _slave = slave;
            _commandId = commandId;
            _responseId = responseId;
            _slave.MaximumCto = 8;
            _slave.MaximumDto = 8;
            _port = bus.Attach(Received);
        }

        private void Received(CanIdentifier identifier, byte[] data)
        {
            if (!identifier.Equals(_commandId))
                return;
            bool reset;
            foreach (var reply in _slave.Answer(data, out reset))
                _port.Send(_responseId, reply);
        }

        public void Dispose()
        {
            _port.Dispose();
        }
    }
}
