// Stand-in for a CAN adapter channel (part of the loopback CAN adapter stand-in): a port on a loopback
// bus that raises the frames passing its receive filter, as a vendor channel does.
using System;
using Obtanix.Can;

namespace LoopbackCan
{
    internal sealed class LoopbackCanChannel : CanChannel
    {
        readonly LoopbackBusPort _port;
        readonly string _identifier;
        readonly bool _isFd;
        readonly ReceiveFilter _filter = new ReceiveFilter();

        public LoopbackCanChannel(LoopbackBus bus, string identifier, bool isFd, ICanApplicationProtocolFactory applicationProtocolFactory)
            : base(isFd ? 64 : 8, applicationProtocolFactory)
        {
            _identifier = identifier;
            _isFd = isFd;
            _port = bus.Attach(Received);
        }

        public override string Identifier
        {
            get { return _identifier; }
        }

        public override bool IsFD
        {
            get { return _isFd; }
        }

        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();
            if (data.Length > MaxCanPacketDataByteCount)
                throw new ArgumentException("A frame on " + _identifier + " carries at most " + MaxCanPacketDataByteCount + " bytes.");
            _port.Send(identifier, data);
        }

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {
            _filter.Allow(idPattern, mask, isExtended);
        }

        public override void Clear()
        {
            _port.Clear();
        }

        void Received(CanIdentifier identifier, byte[] data)
        {
            if (!IsDisposed && _filter.Admits(identifier))
                OnMessageReceived(new ReceivedFrameInfo(identifier, data, DateTime.Now));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _port.Dispose();
            base.Dispose(disposing);
        }
    }
}
