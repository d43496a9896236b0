/*
 * Opens a device through the Vci interface, then a message channel and a controller on one CAN
 * number, initializes the controller with a bit timing and starts it. A background thread then
 * reads messages, keeps data frames that pass the software receive filter and raises them through
 * the base class. Send and Receive pack and unpack the fixed-size VCI message buffer: identifier
 * as four bytes from offset 4, a flag and length byte at offset 10, data from offset 12. Dispose
 * stops the thread, waits for it, then closes controller, channel and device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Obtanix.Can.Ixxat
{
    /// <summary>
    /// A VCI message channel on one CAN controller, started at the network's bit rate (auto
    /// detection asks the controller to find the rate), with a thread that raises the received frames.
    /// </summary>
    internal sealed class IxxatCanChannel : CanChannel
    {
        // Bus timing registers (BTR0, BTR1) of the CiA bit rates.
        static readonly Dictionary<BaudRateMode, byte[]> BitTimings = new Dictionary<BaudRateMode, byte[]>
        {
            { BaudRateMode.Baud_1MBit, new byte[] { 0x00, 0x14 } }, { BaudRateMode.Baud_800KBit, new byte[] { 0x00, 0x16 } },
            { BaudRateMode.Baud_500KBit, new byte[] { 0x00, 0x1C } }, { BaudRateMode.Baud_250KBit, new byte[] { 0x01, 0x1C } },
            { BaudRateMode.Baud_125KBit, new byte[] { 0x03, 0x1C } }, { BaudRateMode.Baud_100KBit, new byte[] { 0x04, 0x1C } },
            { BaudRateMode.Baud_50KBit, new byte[] { 0x09, 0x1C } }, { BaudRateMode.Baud_20KBit, new byte[] { 0x18, 0x1C } },
            { BaudRateMode.Baud_10KBit, new byte[] { 0x31, 0x1C } },
        };

        /// <summary>
        /// Handles opened in the constructor; any left unopened stay IntPtr.Zero, which Close uses
        /// to skip them.
        /// </summary>
        readonly Vci _vci;
        readonly IntPtr _device;
        readonly IntPtr _control;
        readonly IntPtr _channel;
        readonly string _identifier;
        readonly ReceiveFilter _filter = new ReceiveFilter();
        readonly Thread _receiveThread;
        /// <summary>
        /// Set by Dispose; the receive thread checks it between reads.
        /// </summary>
        volatile bool _stopping;

        public IxxatCanChannel(Vci vci, long vciObjectId, uint canNumber, string identifier, BaudRateMode baudRate, ICanApplicationProtocolFactory applicationProtocolFactory)
            : base(8, applicationProtocolFactory)
        {
            _vci = vci;
            _identifier = identifier;
            // Outside the try, so a failure here closes nothing; after this Close can always close
            // the device.
            Vci.Check(vci.vciDeviceOpen(ref vciObjectId, out _device), "vciDeviceOpen");
            try
            {
                Vci.Check(vci.canChannelOpen(_device, canNumber, false, out _channel), "canChannelOpen");
                Vci.Check(vci.canChannelInitialize(_channel, 1024, 1, 128, 1), "canChannelInitialize");
                Vci.Check(vci.canChannelActivate(_channel, true), "canChannelActivate");
                Vci.Check(vci.canControlOpen(_device, canNumber, out _control), "canControlOpen");
                byte[] timing;
                if (baudRate == BaudRateMode.AutoDetection)
                {
                    var timings = BitTimings.Values.ToArray();
                    int index;
                    // The index returned picks from timings, the same array whose first and second
                    // bytes were passed, so the matching pair is used.
                    Vci.Check(vci.canControlDetectBitrate(_control, 500, (uint)timings.Length, timings.Select(t => t[0]).ToArray(), timings.Select(t => t[1]).ToArray(), out index),
                        "canControlDetectBitrate");
                    timing = timings[index];
                }
                else
                {
                    timing = BitTimings[baudRate];
                }
                Vci.Check(vci.canControlInitialize(_control, Vci.CAN_OPMODE_STANDARD | Vci.CAN_OPMODE_EXTENDED, timing[0], timing[1]), "canControlInitialize");
                // Called once for each identifier size, false then true; frames are narrowed to
                // the protocol's identifiers in Receive through _filter, not here.
                Vci.Check(vci.canControlSetAccFilter(_control, false, 0, 0), "canControlSetAccFilter");
                Vci.Check(vci.canControlSetAccFilter(_control, true, 0, 0), "canControlSetAccFilter");
                Vci.Check(vci.canControlStart(_control, true), "canControlStart");
            }
            catch
            {
                // Releases whatever was opened before the failing call, then rethrows to the
                // caller.
                Close();
                throw;
            }
            // Created only after the controller started, so a failed open never leaves a thread
            // running; being a background thread it does not keep the process alive.
            _receiveThread = new Thread(Receive) { IsBackground = true, Name = identifier };
            _receiveThread.Start();
        }

        public override string Identifier
        {
            get { return _identifier; }
        }

        public override void Send(CanIdentifier identifier, byte[] data)
        {
            CheckDisposed();
            var message = new byte[Vci.CanMessageSize];
            BitConverter.GetBytes(identifier.Value).CopyTo(message, 4);
            // Low bits hold the data length, 0x80 marks an extended identifier; an extended frame
            // with 3 data bytes gives 0x83.
            message[10] = (byte)(data.Length | (identifier.IsExtended ? 0x80 : 0));
            Array.Copy(data, 0, message, 12, data.Length);
            Vci.Check(_vci.canChannelSendMessage(_channel, 100, message), "canChannelSendMessage");
        }

        public override void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended)
        {
            _filter.Allow(idPattern, mask, isExtended);
        }

        public override void Clear()
        {
            var message = new byte[Vci.CanMessageSize];
            // Each read that returns 0 takes one message and discards it; the first non-zero
            // return ends the loop.
            while (_vci.canChannelReadMessage(_channel, 0, message) == 0)
            {
            }
        }

        void Receive()
        {
            var message = new byte[Vci.CanMessageSize];
            while (!_stopping)
            {
                // Time-outs and messages other than data frames (type 0) are skipped.
                if (_vci.canChannelReadMessage(_channel, 100, message) != 0 || message[8] != 0 || (message[10] & 0x40) != 0)
                    continue;
                // Mirrors Send: with byte 10 at 0x83 the identifier is extended.
                var identifier = new CanIdentifier((message[10] & 0x80) != 0, BitConverter.ToUInt32(message, 4));
                if (!_filter.Admits(identifier))
                    continue;
                // Length from the low four bits, capped at 8, the packet size given to the base
                // class; 0x83 gives 3 bytes.
                var data = new byte[Math.Min(message[10] & 0x0F, 8)];
                Array.Copy(message, 12, data, 0, data.Length);
                // Raised on this thread, so handlers run on it and delay the next read.
                OnMessageReceived(new ReceivedFrameInfo(identifier, data, DateTime.Now));
            }
        }

        void Close()
        {
            if (_control != IntPtr.Zero)
            {
                // The controller is stopped before its handle is closed.
                _vci.canControlStart(_control, false);
                _vci.canControlClose(_control);
            }
            if (_channel != IntPtr.Zero)
                _vci.canChannelClose(_channel);
            _vci.vciDeviceClose(_device);
        }

        protected override void Dispose(bool disposing)
        {
            // The loop sees this at its next check, after at most one read that waits 100.
            _stopping = true;
            // Joined only when disposing, so Close never frees handles the thread may still be
            // reading from.
            if (disposing && _receiveThread != null)
                _receiveThread.Join();
            Close();
            base.Dispose(disposing);
        }
    }
}
